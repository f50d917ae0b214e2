// Stand-in for the DotNetNuke host: error display and logging, resource strings, the event log,
// mail, and the base of the friendly url providers.
namespace DotNetNuke.Services.Exceptions
{
    using System;
    using System.Diagnostics;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public class Exceptions
    {
        /// <summary>
        /// Shows the error inside the module that failed and logs it.
        /// </summary>
        public static void ProcessModuleLoadException(Control ctrl, Exception exc)
        {
            LogException(exc);
            if (ctrl != null)
            {
                Label message = new Label();
                message.CssClass = "NormalRed";
                message.Text = "<pre>" + HttpUtility.HtmlEncode(exc.ToString()) + "</pre>";
                ctrl.Controls.Add(message);
            }
        }

        public static void LogException(Exception exc)
        {
            Trace.TraceError(exc.ToString());
            Console.Error.WriteLine(exc);
        }
    }
}

namespace DotNetNuke.Services.Localization
{
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Web.Hosting;
    using System.Xml;
    using DotNetNuke.Data;

    public class Locale
    {
        public string Code { get; set; }
        public string Text { get; set; }
        public string Fallback { get; set; }
    }

    public class LocaleCollection
    {
        private readonly List<Locale> _locales = new List<Locale>();

        public Locale[] AllValues
        {
            get { return _locales.ToArray(); }
        }

        internal void Add(Locale locale)
        {
            _locales.Add(locale);
        }
    }

    public class Localization
    {
        /// <summary>
        /// The value of the key in the resource file (a .resx, the extension may be left off), or
        /// null when the file or the key is missing, so that the caller's default shows. A key
        /// without a dot is read as "key.Text".
        /// </summary>
        public static string GetString(string name, string resourceFileRoot)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(resourceFileRoot))
            {
                return null;
            }
            string key = name.Contains(".") ? name : name + ".Text";
            string path = resourceFileRoot.EndsWith(".resx") ? resourceFileRoot : resourceFileRoot + ".resx";
            if (!path.StartsWith("~") && !path.StartsWith("/"))
            {
                path = "~/" + path;
            }
            string physicalPath = HostingEnvironment.MapPath(path);
            if (physicalPath == null || !File.Exists(physicalPath))
            {
                return null;
            }
            XmlDocument resx = new XmlDocument();
            resx.XmlResolver = null;
            resx.Load(physicalPath);
            foreach (XmlNode data in resx.SelectNodes("/root/data"))
            {
                if (data.Attributes["name"] != null && data.Attributes["name"].Value == key)
                {
                    XmlNode value = data.SelectSingleNode("value");
                    return value == null ? "" : value.InnerText;
                }
            }
            return null;
        }

        /// <summary>
        /// Shared resources are not part of the stand-in: always null, so the default shows.
        /// </summary>
        public static string GetString(string name)
        {
            return null;
        }

        /// <summary>
        /// The languages of the Languages table.
        /// </summary>
        public static LocaleCollection GetEnabledLocales()
        {
            LocaleCollection locales = new LocaleCollection();
            using (IDataReader reader = DataProvider.Instance().ExecuteSql("SELECT CultureCode, CultureName FROM Languages ORDER BY CultureCode"))
            {
                while (reader.Read())
                {
                    locales.Add(new Locale { Code = reader.GetString(0), Text = reader.GetString(1) });
                }
            }
            return locales;
        }
    }
}

namespace DotNetNuke.Services.Log.EventLog
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;

    public class LogInfo
    {
        private readonly List<KeyValuePair<string, string>> _properties = new List<KeyValuePair<string, string>>();

        public string LogTypeKey { get; set; }

        public void AddProperty(string propertyName, string propertyValue)
        {
            _properties.Add(new KeyValuePair<string, string>(propertyName, propertyValue));
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder(LogTypeKey);
            foreach (KeyValuePair<string, string> property in _properties)
            {
                text.Append("; " + property.Key + ": " + property.Value);
            }
            return text.ToString();
        }
    }

    /// <summary>
    /// Writes log entries to the trace listeners.
    /// </summary>
    public class EventLogController
    {
        public void AddLog(LogInfo logInfo)
        {
            Trace.TraceInformation(logInfo.ToString());
        }
    }
}

namespace DotNetNuke.Services.Mail
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.Net.Mail;
    using DotNetNuke.Common;

    public class Mail
    {
        /// <summary>
        /// Writes the message to the pickup folder that the site's appSettings name
        /// ("MailPickupDirectory", under the site; App_Data/Mail when not set). Returns "" when it
        /// was written, else the error.
        /// </summary>
        public static string SendMail(string mailFrom, string mailTo, string cc, string subject, string body, string attachment, string bodyType, string smtpServer, string smtpAuthentication, string smtpUsername, string smtpPassword)
        {
            try
            {
                string folder = Path.Combine(Globals.ApplicationMapPath, ConfigurationManager.AppSettings["MailPickupDirectory"] ?? "App_Data/Mail");
                Directory.CreateDirectory(folder);
                using (MailMessage message = new MailMessage(mailFrom, mailTo, subject, body))
                {
                    if (!string.IsNullOrEmpty(cc))
                    {
                        message.CC.Add(cc);
                    }
                    message.IsBodyHtml = string.Equals(bodyType, "HTML", StringComparison.OrdinalIgnoreCase);
                    SmtpClient client = new SmtpClient();
                    client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                    client.PickupDirectoryLocation = folder;
                    client.Send(message);
                }
                return "";
            }
            catch (Exception exc)
            {
                return exc.Message;
            }
        }
    }
}

namespace DotNetNuke.Services.Url.FriendlyUrl
{
    using DotNetNuke.Entities.Portals;
    using DotNetNuke.Entities.Tabs;
    using DotNetNuke.Framework.Providers;

    /// <summary>
    /// Base of the friendly url providers named in web.config's friendlyUrl section.
    /// </summary>
    public abstract class FriendlyUrlProvider
    {
        /// <summary>
        /// The default provider of the friendlyUrl section, or null when there is none or its type
        /// cannot be loaded.
        /// </summary>
        public static FriendlyUrlProvider Instance()
        {
            ProviderConfiguration config = ProviderConfiguration.GetProviderConfiguration("friendlyUrl");
            if (config == null || config.DefaultProvider == null || !config.Providers.ContainsKey(config.DefaultProvider))
            {
                return null;
            }
            System.Type type = System.Type.GetType(((Provider)config.Providers[config.DefaultProvider]).Type, false);
            return type == null ? null : (FriendlyUrlProvider)System.Activator.CreateInstance(type);
        }

        public abstract string FriendlyUrl(TabInfo tab, string path);
        public abstract string FriendlyUrl(TabInfo tab, string path, string pageName);
        public abstract string FriendlyUrl(TabInfo tab, string path, string pageName, PortalSettings settings);
        public abstract string FriendlyUrl(TabInfo tab, string path, string pageName, string portalAlias);
    }
}
