// Stand-in for the DotNetNuke host: the data cache (over the ASP.NET cache), the connection
// string and the date picker link.
namespace DotNetNuke.Common.Utilities
{
    using System;
    using System.Web;
    using System.Web.Caching;
    using System.Web.UI.WebControls;
    using DotNetNuke.Framework.Providers;

    public class DataCache
    {
        private static Cache Cache
        {
            get { return HttpRuntime.Cache; }
        }

        public static object GetCache(string cacheKey)
        {
            return Cache[cacheKey];
        }

        /// <summary>
        /// The cached value, or the type's default when nothing of that type is cached.
        /// </summary>
        public static T GetCache<T>(string cacheKey)
        {
            object value = Cache[cacheKey];
            return value is T ? (T)value : default(T);
        }

        public static void SetCache(string cacheKey, object objObject)
        {
            Cache.Insert(cacheKey, objObject);
        }

        public static void SetCache(string cacheKey, object objObject, DateTime absoluteExpiration)
        {
            Cache.Insert(cacheKey, objObject, null, absoluteExpiration, Cache.NoSlidingExpiration);
        }

        public static void SetCache(string cacheKey, object objObject, TimeSpan slidingExpiration)
        {
            Cache.Insert(cacheKey, objObject, null, Cache.NoAbsoluteExpiration, slidingExpiration);
        }

        public static void RemoveCache(string cacheKey)
        {
            Cache.Remove(cacheKey);
        }
    }

    public class Config
    {
        /// <summary>
        /// The connection string that the default data provider names (connectionStringName).
        /// </summary>
        public static string GetConnectionString()
        {
            ProviderConfiguration config = ProviderConfiguration.GetProviderConfiguration("data");
            Provider provider = (Provider)config.Providers[config.DefaultProvider];
            return System.Configuration.ConfigurationManager.ConnectionStrings[provider.Attributes["connectionStringName"]].ConnectionString;
        }
    }

    public class Calendar
    {
        /// <summary>
        /// A script link that asks the browser for a date (yyyy-mm-dd) and puts it into the field.
        /// </summary>
        public static string InvokePopupCal(TextBox field)
        {
            return "javascript:var d=prompt('yyyy-mm-dd',document.getElementById('" + field.ClientID + "').value);if(d!=null){document.getElementById('" + field.ClientID + "').value=d;}";
        }
    }
}
