<%@ Control Language="C#" AutoEventWireup="false" Inherits="branoRo.DNN.Modules.UrlMaster.UI.Controls.PropertySource" %>
<span id="propertySource" runat="server"></span>
