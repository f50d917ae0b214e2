// Stand-in for the DotNetNuke host: object creation by provider name and type name, and the page
// class (CDefault) that hosts the module controls.
namespace DotNetNuke.Framework
{
    using System;
    using System.Web.Compilation;
    using System.Web.UI;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.Entities.Portals;
    using DotNetNuke.Framework.Providers;

    public class Reflection
    {
        /// <summary>
        /// Creates "{namespace}.{default provider name}, {assembly}" for the provider type, as DNN
        /// names its provider implementations: the "data" type with the default provider
        /// "SqlDataProvider" gives "{namespace}.SqlDataProvider".
        /// </summary>
        public static object CreateObject(string objectProviderType, string objectNamespace, string objectAssemblyName)
        {
            ProviderConfiguration config = ProviderConfiguration.GetProviderConfiguration(objectProviderType);
            string typeName = objectNamespace + "." + config.DefaultProvider + ", " + objectAssemblyName;
            return Activator.CreateInstance(Type.GetType(typeName, true));
        }

        /// <summary>
        /// The type named by an assembly-qualified name or by a virtual path (a control or page),
        /// compiled as ASP.NET does.
        /// </summary>
        public static Type CreateType(string typeName)
        {
            Type type = Type.GetType(typeName, false, true);
            if (type == null)
            {
                type = BuildManager.GetType(typeName, false, true);
            }
            return type;
        }
    }

    /// <summary>
    /// The page that hosts the modules (Default.aspx): for "?tabid=N" it loads each module of the
    /// page with its view control, or for "&amp;mid=M&amp;ctl=KEY" module M with its control of
    /// that key (ModuleControls table), into the page's ContentPane. The form posts back to the
    /// url the page was requested under, friendly or not.
    /// </summary>
    public class CDefault : System.Web.UI.Page
    {
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Form.Action = Request.RawUrl;
            PortalSettings portalSettings = PortalController.GetCurrentPortalSettings();
            Control pane = FindControl("ContentPane");
            if (portalSettings == null || pane == null)
            {
                return;
            }
            Title = portalSettings.ActiveTab.Title ?? portalSettings.ActiveTab.TabName;
            int moduleId;
            bool oneModule = int.TryParse(Request.QueryString["mid"], out moduleId);
            ModuleController moduleController = new ModuleController();
            foreach (ModuleInfo module in moduleController.GetTabModules(portalSettings.ActiveTab.TabID))
            {
                if (oneModule && module.ModuleID != moduleId)
                {
                    continue;
                }
                string controlSrc = moduleController.GetModuleControlSrc(module.DesktopModuleID, oneModule ? Request.QueryString["ctl"] ?? "" : "");
                if (controlSrc == null)
                {
                    continue;
                }
                PortalModuleBase control = (PortalModuleBase)LoadControl("~/" + controlSrc);
                control.ID = "ctr" + module.ModuleID;
                control.ModuleConfiguration = module;
                pane.Controls.Add(control);
            }
        }
    }
}
