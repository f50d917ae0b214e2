<%@ Page Language="C#" AutoEventWireup="false" Inherits="DotNetNuke.Framework.CDefault" %>
<%-- Stand-in for the DotNetNuke host: the page that shows a page's modules (see CDefault). --%>
<!DOCTYPE html>
<html>
<head runat="server"><title>DNN stand-in</title></head>
<body>
<form id="Form" runat="server">
<asp:ScriptManager ID="ScriptManager" runat="server" />
<div id="ContentPane" runat="server"></div>
</form>
</body>
</html>
