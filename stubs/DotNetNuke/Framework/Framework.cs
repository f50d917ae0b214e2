// Stand-in for the DotNetNuke host: object creation by provider name and type name, and the page
// class (CDefault) that hosts the module controls.
namespace DotNetNuke.Framework
{
    using System;
    using System.Web.Compilation;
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
    /// The page that hosts the modules (Default.aspx).
    /// </summary>
    public class CDefault : System.Web.UI.Page
    {
    }
}
