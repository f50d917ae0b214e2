/*
 * Reads store URL data for a portal from SQL Server stored procedures and turns each result row
 * into URL or tab-category entity objects. The static constructor of DataProvider creates one
 * SqlDataProvider, and Instance hands back that same object. The SqlDataProvider constructor reads
 * the connection string, database owner and object qualifier from the configured "data" provider.
 * Each query method builds a qualified procedure name, passes its parameters, reads rows through a
 * SqlDataReader, maps each row and then closes the reader. For URL rows, GetItemColumns first
 * decides which fragment column each item type reads according to the options, and FillFriendlyUrl
 * applies that choice to every row, falling back to UrlFragment1 when the chosen column is empty.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Data.SqlClient;

using Microsoft.ApplicationBlocks.Data;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Common.Utilities;

using branoRo.DNN.Modules.CatalookUrlProvider.Entities;

namespace branoRo.DNN.Modules.CatalookUrlProvider.Data
{
    abstract class DataProvider
    {
        /// <summary>
        /// Set once by the static constructor and shared by every caller of Instance.
        /// </summary>
        private static DataProvider objProvider;


        /// <summary>
        /// Runs before the first use of any static member, so Instance returns an already built
        /// SqlDataProvider. A configuration error thrown here surfaces as a type initialization
        /// failure.
        /// </summary>
        static DataProvider()
        {
            CreateProvider();
        }

        private static void CreateProvider()
        {
            objProvider = new SqlDataProvider();
        }

        public static DataProvider Instance()
        {
            return objProvider;
        }

        internal abstract void GetCatalookItemsForPortal(int portalId, CatalookUrlOptions clOptions, out FriendlyUrlInfoCol urls);

        internal abstract FriendlyUrlInfo GetItemUrl(int itemId, string itemType, int portalId, CatalookUrlOptions clOptions);

        internal abstract void GetCategoriesForTabs(int portalId, CatalookUrlOptions clOptions, out List<TabCategory> tabCategories);

    }

    class SqlDataProvider : DataProvider
    {
        #region Private Members
        /// <summary>
        /// Always the last prefix before the procedure name. It comes after the owner and the
        /// object qualifier (see GetFullyQualifiedName).
        /// </summary>
        private const string ModuleQualifier = "cat_";
        /// <summary>
        /// Appended to the object qualifier in every case, even when no object qualifier is
        /// configured.
        /// </summary>
        private const string OwnerQualifier = "ifty_";
        private const string ProviderType = "data";

        private string _connectionString;
        private string _providerPath;
        private string _objectQualifier;
        private string _databaseOwner;
        /// <summary>
        /// Initialized before the constructor body runs, so the constructor can already read the
        /// default provider's attributes from it.
        /// </summary>
        private ProviderConfiguration _providerConfiguration = ProviderConfiguration.GetProviderConfiguration(ProviderType);

        #endregion

        #region Constructors

        internal SqlDataProvider()
        {
            // The default provider's attributes supply the fallback connection string, the object
            // qualifier and the database owner.
            Provider objProvider = ((Provider)(_providerConfiguration.Providers[_providerConfiguration.DefaultProvider]));

            //Read the configuration specific information for this provider
            _connectionString = Config.GetConnectionString();

            //If above line didn't return anything then try the connection string specified in 
            //the configuration for this provider
            if (_connectionString.Length == 0)
            {
                // Used only when the application-wide connection string comes back empty.
                _connectionString = objProvider.Attributes["connectionString"];
            }

            _providerPath = objProvider.Attributes["providerPath"];
            _objectQualifier = objProvider.Attributes["objectQualifier"];

            //If objectQualifier has been specified in web.config, then always add a "_" separator to it.
            if (_objectQualifier != null && _objectQualifier != "" && !_objectQualifier.EndsWith("_"))
            {
                // A separator is added only to a non-empty qualifier that lacks one, so an empty
                // qualifier does not get a stray leading underscore.
                _objectQualifier += "_";
            }
            else if (_objectQualifier == null)
            {
                _objectQualifier = "";
            }
            // With no configured qualifier the result is just "ifty_". With "dnn" it becomes
            // "dnn_ifty_".
            _objectQualifier += SqlDataProvider.OwnerQualifier;

            _databaseOwner = objProvider.Attributes["databaseOwner"];
            // Turns "dbo" into "dbo." so the owner can be concatenated straight onto the object
            // name. An empty owner stays empty.
            if (_databaseOwner != "" && !_databaseOwner.EndsWith("."))
            {
                _databaseOwner += ".";
            }
        }

        #endregion

        #region Properties

        public string ConnectionString
        {
            get { return _connectionString; }
        }

        public string ProviderPath
        {
            get { return _providerPath; }
        }

        public string ObjectQualifier
        {
            get { return _objectQualifier; }
        }

        public string DatabaseOwner
        {
            get { return _databaseOwner; }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Example: owner "dbo" and qualifier "dnn" give "dbo." + "dnn_ifty_" + "cat_" +
        /// "GetStoreUrls" = "dbo.dnn_ifty_cat_GetStoreUrls".
        /// </summary>
        private string GetFullyQualifiedName(string name)
        {
            return DatabaseOwner + ObjectQualifier + ModuleQualifier + name;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Produces one FriendlyUrlInfo per row returned by GetStoreUrls. The collection is created
        /// before the query runs, so a portal with no rows yields an empty collection rather than
        /// null.
        /// </summary>
        internal override void GetCatalookItemsForPortal(int portalId, CatalookUrlOptions clOptions, out FriendlyUrlInfoCol urls)
        {
            urls = new FriendlyUrlInfoCol();

            string sprocName = GetFullyQualifiedName("GetStoreUrls");

            SqlParameter[] arParams = new SqlParameter[4];
            arParams[0] = new SqlParameter("@portalId", portalId);
            arParams[1] = new SqlParameter("@startingProductId", clOptions.StartingProductId);
            arParams[2] = new SqlParameter("@useMetaTitles", clOptions.UseProductMetaTitles);
            arParams[3] = new SqlParameter("@primaryCultureCode", clOptions.PrimaryCultureCode);

            // The reader is closed explicitly after the loop below.
            SqlDataReader rdr = SqlHelper.ExecuteReader(ConnectionString, CommandType.StoredProcedure, sprocName, arParams);

            string productFragmentName = "";
            string categoryFragmentName = "";
            string advCatFragmentName = "";
            // Column choice depends only on the options, so it is worked out once and reused for
            // every row.
            GetItemColumns(clOptions, out productFragmentName, out categoryFragmentName, out advCatFragmentName);

            while (rdr.Read())
            {
                FriendlyUrlInfo url = new FriendlyUrlInfo();
                FillFriendlyUrl(url, rdr, productFragmentName, categoryFragmentName, advCatFragmentName);

                urls.Add(url);
            }
            rdr.Close();
            rdr.Dispose();

        }

        /// <summary>
        /// Reads only the first row of GetStoreUrl, and any further rows are ignored. Returns null
        /// when the procedure returns no row.
        /// </summary>
        internal override FriendlyUrlInfo GetItemUrl(int itemId, string itemType, int portalId, CatalookUrlOptions clOptions)
        {
            FriendlyUrlInfo url = null;

            string sprocName = GetFullyQualifiedName("GetStoreUrl");

            SqlParameter[] arParams = new SqlParameter[5];
            arParams[0] = new SqlParameter("@itemId", itemId);
            arParams[1] = new SqlParameter("@itemType", itemType);
            arParams[2] = new SqlParameter("@portalId", portalId);
            arParams[3] = new SqlParameter("@startingProductId", clOptions.StartingProductId);
            arParams[4] = new SqlParameter("@primaryCultureCode", clOptions.PrimaryCultureCode);

            SqlDataReader rdr = SqlHelper.ExecuteReader(ConnectionString, CommandType.StoredProcedure, sprocName, arParams);

            if (rdr.Read())
            {
                string productFragmentName = "";
                string categoryFragmentName = "";
                string advCatFragmentName = "";
                // Computed only when a row exists, since the column names are needed only for
                // mapping it.
                GetItemColumns(clOptions, out productFragmentName, out categoryFragmentName, out advCatFragmentName);

                url = new FriendlyUrlInfo();
                FillFriendlyUrl(url, rdr, productFragmentName, categoryFragmentName, advCatFragmentName);
            }
            rdr.Close();
            rdr.Dispose();

            return url;
        }

        /// <summary>
        /// Every row becomes a TabCategory whose CategoryType is fixed to "Advanced", built from
        /// the TabId and AdvCatId columns. CategoryLevel is left at its default of 0. The list is
        /// empty, not null, when no rows come back.
        /// </summary>
        internal override void GetCategoriesForTabs(int portalID, CatalookUrlOptions clOptions, out List<TabCategory> tabCategories)
        {
            tabCategories = new List<TabCategory>();
            string sprocName = GetFullyQualifiedName("GetStoreTabCategories");

            SqlParameter[] arParams = new SqlParameter[1];
            arParams[0] = new SqlParameter("@portalId", portalID);

            SqlDataReader rdr = SqlHelper.ExecuteReader(ConnectionString, CommandType.StoredProcedure, sprocName, arParams);
            while (rdr.Read())
            {
                int tabId = (int)rdr["TabId"];
                int categoryId = (int)rdr["AdvCatId"];

                TabCategory tc = new TabCategory();
                tc.TabId = tabId;
                tc.CategoryId = categoryId;
                tc.CategoryType = "Advanced";
                tabCategories.Add(tc);
            }
            rdr.Close();
            rdr.Dispose();
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Maps each URL source option to a fragment column: UrlFragment1 for normal, UrlFragment2
        /// for Description and UrlFragment3 for MetaTitle. When clOptions is null, all three item
        /// types read UrlFragment1.
        /// </summary>
        private void GetItemColumns(CatalookUrlOptions clOptions, out string productFragmentName, out string categoryFragmentName, out string advCatFragmentName)
        {
            const string FragmentColumnNormal = "UrlFragment1";
            const string FragmentColumnDesc = "UrlFragment2";
            const string FragmentColumnMetaT = "UrlFragment3";

            // These defaults stand when clOptions is null, because the switches below are then
            // skipped.
            productFragmentName = FragmentColumnNormal;
            categoryFragmentName = FragmentColumnNormal;
            advCatFragmentName = FragmentColumnNormal;

            if (clOptions != null)
            {
                switch (clOptions.ProductUrlSource)
                {
                    case UrlSource.MetaTitle:
                        productFragmentName = FragmentColumnMetaT;
                        break;
                    case UrlSource.Description:
                        productFragmentName = FragmentColumnDesc;
                        break;
                    default:
                        productFragmentName = FragmentColumnNormal;
                        break;
                }

                switch (clOptions.CategoryUrlSource)
                {
                    // Categories have no meta-title column here. Both Description and MetaTitle
                    // read UrlFragment2, unlike products and advanced categories.
                    case UrlSource.Description:
                    case UrlSource.MetaTitle:
                        categoryFragmentName = FragmentColumnDesc;
                        break;
                    default:
                        categoryFragmentName = FragmentColumnNormal;
                        break;
                }

                switch (clOptions.AdvCatUrlSource)
                {
                    case UrlSource.MetaTitle:
                        advCatFragmentName = FragmentColumnMetaT;
                        break;
                    case UrlSource.Description:
                        advCatFragmentName = FragmentColumnDesc;
                        break;
                    default:
                        advCatFragmentName = FragmentColumnNormal;
                        break;
                }

            }
        }

        /// <summary>
        /// Copies one reader row into url. Because url is freshly constructed, a null ItemId leaves
        /// itemId at 0, while a null ParentId is stored as -1. A null ItemType becomes "", so the
        /// later ToLower calls never see null.
        /// </summary>
        private void FillFriendlyUrl(FriendlyUrlInfo url, SqlDataReader rdr, string productFragmentName, string categoryFragmentName, string advCatFragmentName)
        {
            if (!Convert.IsDBNull(rdr["ItemId"]))
            {
                url.itemId = (int)rdr["ItemId"];
            }

            if (!Convert.IsDBNull(rdr["ParentId"]))
            {
                url.parentId = (int)rdr["ParentId"];
            }
            else
            {
                url.parentId = -1;
            }

            string itemType = "";
            if (!Convert.IsDBNull(rdr["ItemType"]))
            {
                itemType = ((string)rdr["ItemType"]);
            }
            url.itemType = itemType;
            // UrlNum is cast directly, so the procedure is expected to return a non-null integer
            // here.
            url.urlNum = (int)rdr["UrlNum"];
            url.cultureCode = GetSafeString(rdr, "CultureCode");

            // Matching is case-insensitive, so "Product" and "product" take the same branch. Any
            // other type, including "", leaves urlFragment unset.
            switch (itemType.ToLower())
            {
                case "product":
                    string urlFragment = GetSafeString(rdr, productFragmentName);
                    // An empty or null chosen column falls back to UrlFragment1. Example: a
                    // product set to use MetaTitle with no UrlFragment3 value gets its
                    // UrlFragment1 text instead.
                    if (urlFragment == "")
                    {
                        urlFragment = GetSafeString(rdr, "UrlFragment1");
                    }
                    url.urlFragment = urlFragment;
                    break;

                case "category":
                    urlFragment = GetSafeString(rdr, categoryFragmentName);
                    if (urlFragment == "")
                    {
                        urlFragment = GetSafeString(rdr, "UrlFragment1");
                    }
                    url.urlFragment = urlFragment;
                    break;

                case "advcategory":
                    urlFragment = GetSafeString(rdr, advCatFragmentName);
                    if (urlFragment == "")
                    {
                        urlFragment = GetSafeString(rdr, "UrlFragment1");
                    }
                    url.urlFragment = urlFragment;
                    break;
            }
        }

        /// <summary>
        /// Returns "" for a null or empty column name or for a DBNull value. Otherwise it returns
        /// the column cast to string.
        /// </summary>
        private string GetSafeString(SqlDataReader rdr, string colName)
        {
            string safeString = "";

            if (colName != null && colName != "")
            {
                if (!Convert.IsDBNull(rdr[colName]))
                {
                    safeString = (string)rdr[colName];
                }
            }

            return safeString;
        }
        #endregion
    }
}
