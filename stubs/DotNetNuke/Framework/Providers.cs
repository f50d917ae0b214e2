// Stand-in for the DotNetNuke host: provider configuration read from the sections of web.config's
// dotnetnuke group (data, friendlyUrl, moduleFriendlyUrl), each a <providers> list of <add> nodes.
namespace DotNetNuke.Framework.Providers
{
    using System.Collections;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.Xml;

    public class Provider
    {
        private readonly string _name;
        private readonly string _type;
        private readonly NameValueCollection _attributes = new NameValueCollection();

        public Provider(XmlAttributeCollection attributes)
        {
            _name = attributes["name"].Value;
            _type = attributes["type"].Value;
            foreach (XmlAttribute attribute in attributes)
            {
                if (attribute.Name != "name" && attribute.Name != "type")
                {
                    _attributes.Add(attribute.Name, attribute.Value);
                }
            }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Type
        {
            get { return _type; }
        }

        public NameValueCollection Attributes
        {
            get { return _attributes; }
        }
    }

    public class ProviderConfiguration
    {
        private readonly Hashtable _providers = new Hashtable();
        private string _defaultProvider;

        /// <summary>
        /// The section "dotnetnuke/{provider}" of web.config, or null when there is none.
        /// </summary>
        public static ProviderConfiguration GetProviderConfiguration(string strProvider)
        {
            return (ProviderConfiguration)ConfigurationManager.GetSection("dotnetnuke/" + strProvider);
        }

        internal void LoadValuesFromConfigurationXml(XmlNode node)
        {
            XmlAttribute defaultProvider = node.Attributes["defaultProvider"];
            _defaultProvider = defaultProvider == null ? null : defaultProvider.Value;
            XmlNode providers = node.SelectSingleNode("providers");
            if (providers == null)
            {
                return;
            }
            foreach (XmlNode child in providers.ChildNodes)
            {
                if (child.Name == "add")
                {
                    _providers[child.Attributes["name"].Value] = new Provider(child.Attributes);
                }
                else if (child.Name == "remove")
                {
                    _providers.Remove(child.Attributes["name"].Value);
                }
                else if (child.Name == "clear")
                {
                    _providers.Clear();
                }
            }
        }

        public string DefaultProvider
        {
            get { return _defaultProvider; }
        }

        public Hashtable Providers
        {
            get { return _providers; }
        }
    }

    public class ProviderConfigurationHandler : IConfigurationSectionHandler
    {
        public virtual object Create(object parent, object context, XmlNode node)
        {
            ProviderConfiguration config = new ProviderConfiguration();
            config.LoadValuesFromConfigurationXml(node);
            return config;
        }
    }
}
