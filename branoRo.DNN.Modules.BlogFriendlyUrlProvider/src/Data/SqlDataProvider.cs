/*
 * Reads blog data for a friendly-URL provider from SQL Server stored procedures and turns the
 * result rows into the module's entity objects. The constructor reads the default "data"
 * provider's settings, and every query method builds its procedure name through
 * GetFullyQualifiedName from the owner and qualifier set there. The constructor must therefore
 * finish before any query runs. Each query opens a reader with SqlHelper, maps columns into new
 * objects and closes the reader before returning.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Microsoft.ApplicationBlocks.Data;
using DotNetNuke.Framework.Providers;
using System.Web;
using DotNetNuke.Common.Utilities;
using branoRo.DNN.Modules.BlogFriendlyUrlProvider.Entities;

namespace branoRo.DNN.Modules.BlogFriendlyUrlProvider.Data
{
    /// <summary>
    /// Connection string, owner and qualifier are read once per instance and stay fixed after
    /// construction.
    /// </summary>
    internal class SqlDataProvider : DataProvider
    {
        #region Constructors

        internal SqlDataProvider()
        {
            // Read the configuration specific information for this provider
            Provider objProvider = ((Provider)(_providerConfiguration.Providers[_providerConfiguration.DefaultProvider]));

            // Read the attributes for this provider
            _connectionString = Config.GetConnectionString();
            // The site-wide connection string takes priority, and the provider's own
            // connectionString attribute is used only when that one is empty.
            if (_connectionString.Length == 0)
            {
                _connectionString = objProvider.Attributes["connectionString"];
            }

            _providerPath = objProvider.Attributes["providerPath"];
            _objectQualifier = objProvider.Attributes["objectQualifier"];

            if (_objectQualifier == null) _objectQualifier = "";
            // A non-empty qualifier gets a trailing underscore so that it stays separate from the
            // fixed suffix added next; "dnn" becomes "dnn_" and then "dnn_ifty_", and an empty one
            // becomes just "ifty_".
            if ((_objectQualifier != "" && _objectQualifier.EndsWith("_") == false))
            {
                _objectQualifier += "_";
            }
            _objectQualifier += "ifty_";

            _databaseOwner = objProvider.Attributes["databaseOwner"];

            // The owner gets a trailing dot so it can be put straight in front of the procedure
            // name, for example "dbo" becomes "dbo.".
            if (_databaseOwner != "" && _databaseOwner.EndsWith(".") == false)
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


        private const string ProviderType = "data";
        // moduleQualifier is used to avoid Stored Procedure name conflicts with database objects
        private const string ModuleQualifier = "bmp_";

        private string _connectionString;
        private string _providerPath;
        private string _objectQualifier;
        private string _databaseOwner;

        private ProviderConfiguration _providerConfiguration =
            ProviderConfiguration.GetProviderConfiguration(ProviderType);


        /// <summary>
        /// Joins owner, qualifier, module prefix and name in that order; with owner "dbo" and an
        /// empty qualifier, "GetBlogEntry" becomes "dbo.ifty_bmp_GetBlogEntry".
        /// </summary>
        private string GetFullyQualifiedName(string name)
        {
            return DatabaseOwner + ObjectQualifier + ModuleQualifier + name;
        }

        /// <summary>
        /// Reads up to five result sets in a fixed order: entries, blogs, categories, tags, then a
        /// one-row flag. The procedure must return them in that order, because columns are matched
        /// to each set by position in the stream.
        /// </summary>
        internal override void GetBlogEntriesForTab(int tabId, string cultureCode, int startingItemId,
            out BlogEntryInfoCol entries, out BlogInfoCol blogs, out CategoryInfoCol cats, out TagInfoCol tags, 
            out bool isBlog6)
        {
            // All outputs are set first, so the caller gets empty collections and false even when
            // the procedure returns fewer result sets.
            isBlog6 = false;
            blogs = new BlogInfoCol();
            entries = new BlogEntryInfoCol();
            cats = new CategoryInfoCol();
            tags = new TagInfoCol();

            string strProcName = GetFullyQualifiedName("GetBlogEntriesForTab");

            SqlParameter[] arParams = new SqlParameter[3];

            arParams[0] = new SqlParameter("@TabId", tabId);
            arParams[1] = new SqlParameter("@Locale", cultureCode);
            arParams[2] = new SqlParameter("@startingItemId", startingItemId);

            SqlDataReader dr = SqlHelper.ExecuteReader(_connectionString,
                 CommandType.StoredProcedure, strProcName, arParams);

            while (dr.Read())
            {
                BlogEntryInfo entry = new BlogEntryInfo();

                // A NULL id leaves the entry's id unset, while a NULL title becomes "" and a NULL
                // date becomes DateTime.MinValue.
                if (Convert.IsDBNull(dr["BlogId"]) == false) entry.BlogId = (int)dr["BlogId"];

                if (Convert.IsDBNull(dr["ItemId"]) == false) entry.ItemId = (int)dr["ItemId"];

                if (Convert.IsDBNull(dr["Title"]) == false) entry.Title = (string)dr["Title"];
                else entry.Title = "";

                if (Convert.IsDBNull(dr["AddedDate"]) == false) entry.AddedDate = (DateTime)dr["AddedDate"];
                else entry.AddedDate = DateTime.MinValue;

                entries.Add(entry);
            }

            // If a result set is missing, NextResult returns false here and at every later step,
            // so all the sets after it are skipped.
            if (dr.NextResult())
            {
                while (dr.Read())
                {
                    BlogInfo blog = new BlogInfo();

                    if (Convert.IsDBNull(dr["BlogId"]) == false) blog.BlogId = (int)dr["BlogId"];

                    if (Convert.IsDBNull(dr["Title"]) == false) blog.Title = (string)dr["Title"];
                    else blog.Title = "";

                    if (Convert.IsDBNull(dr["DisplayName"]) == false) blog.DisplayName = (string)dr["DisplayName"];
                    else blog.DisplayName = "";

                    if (Convert.IsDBNull(dr["Username"]) == false) blog.Username = (string)dr["Username"];
                    else blog.Username = "";

                    blogs.Add(blog);
                }
            }

            if (dr.NextResult())
            {
                while (dr.Read())
                {
                    CategoryInfo cat = new CategoryInfo();

                    // For categories and tags, a NULL column leaves that property unset instead of
                    // replacing it with "".
                    if (Convert.IsDBNull(dr["CatId"]) == false) cat.CatId = (int)dr["CatId"];

                    if (Convert.IsDBNull(dr["Category"]) == false) cat.Category = (string)dr["Category"];

                    if (Convert.IsDBNull(dr["Slug"]) == false) cat.Slug = (string)dr["Slug"];

                    if (Convert.IsDBNull(dr["ParentId"]) == false) cat.ParentId = (int)dr["ParentId"];

                    cats.Add(cat);
                }
            }

            if (dr.NextResult())
            {
                while (dr.Read())
                {
                    TagInfo tag = new TagInfo();

                    if (Convert.IsDBNull(dr["TagId"]) == false) tag.TagId = (int)dr["TagId"];

                    if (Convert.IsDBNull(dr["Tag"]) == false) tag.Tag = (string)dr["Tag"];

                    if (Convert.IsDBNull(dr["Slug"]) == false) tag.Slug = (string)dr["Slug"];

                    tags.Add(tag);
                }
            }

            if (dr.NextResult())
            {
                // Only the first row of the last set is read.
                if (dr.Read())
                {
                    if (Convert.IsDBNull(dr["IsBlog6"]) == false)
                    {
                        // Only the value 1 gives true. Any other number gives false, and a NULL or
                        // missing row keeps the earlier false.
                        if ((int)dr["IsBlog6"] == 1) isBlog6 = true;
                        else isBlog6 = false;
                    }
                }
            }

            dr.Close();
            dr.Dispose();
        }

        /// <summary>
        /// Returns the portal's blogs keyed by BlogId, read from one result set.
        /// </summary>
        internal override Dictionary<int, BlogInfo> GetBlogsForPortal(int portalId)
        {
            string strProcName = GetFullyQualifiedName("GetBlogsForPortal");
            SqlParameter[] arParams = new SqlParameter[]
			{
				new SqlParameter("@portalId", portalId)

			};

            SqlDataReader dr = SqlHelper.ExecuteReader(_connectionString,
                 CommandType.StoredProcedure, strProcName, arParams);

            Dictionary<int, BlogInfo> dict = new Dictionary<int, BlogInfo>();

            while (dr.Read())
            {
                // As in the tab query, a NULL name, title or user name becomes "".
                int blogId = (int)dr["BlogId"];
                string blogName = "";
                if (Convert.IsDBNull(dr["DisplayName"]) == false) blogName = (string)dr["DisplayName"];
                string title = "";
                if (Convert.IsDBNull(dr["Title"]) == false) title = (string)dr["Title"];
                string username = "";
                if (Convert.IsDBNull(dr["username"]) == false) username = (string)dr["username"];

                BlogInfo bi = new BlogInfo();
                bi.BlogId = blogId;
                bi.DisplayName = blogName;
                bi.Title = title;
                bi.Username = username;

                // Negative ids are dropped, and if the same id comes back more than once, the
                // first row is kept and later ones are ignored.
                if (blogId > -1 && !dict.ContainsKey(blogId)) dict.Add(blogId, bi);
            }

            dr.Close();
            dr.Dispose();

            return dict;
        }

        /// <summary>
        /// Returns the single entry for the item and locale, mapped from the first row only.
        /// </summary>
        internal override BlogEntryInfo GetBlogEntry(int itemId, string locale)
        {
            string strProcName = GetFullyQualifiedName("GetBlogEntry");
            SqlParameter[] arParams = new SqlParameter[]
			{
				new SqlParameter("@itemId", itemId),
                new SqlParameter("@locale", locale)
			};

            SqlDataReader dr = SqlHelper.ExecuteReader(_connectionString,
                 CommandType.StoredProcedure, strProcName, arParams);
            // When no row comes back, the new, empty object is returned, so the caller gets an
            // object rather than null.
            BlogEntryInfo bi = new BlogEntryInfo();
            if (dr.Read())
            {
                int blogId = (int)dr["BlogId"];
                string title = (string)dr["Title"];                
                DateTime addedDate = (DateTime)dr["AddedDate"];
                // ItemId is taken from the argument rather than from the result row.
                bi.ItemId = itemId;
                bi.BlogId = blogId;
                bi.Title = title;
                bi.AddedDate = addedDate;
            }

            dr.Close();
            dr.Dispose();

            return bi;
        }
    }
}
