/*
 * Holds one store URL row and derives a lookup key and a type prefix from it. GetPrefix maps the
 * item type case-insensitively to "p", "c" or "ac", and to "" for any other type. GetItemKey joins
 * that prefix, the item id, a hyphen and the culture code. FriendlyUrlInfoCol is a list of these
 * entries.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;

namespace branoRo.DNN.Modules.CatalookUrlProvider.Entities
{
    class FriendlyUrlInfo
    {
        public int itemId;
        public int parentId;
        public string itemType;
        public string urlFragment;
        public DateTime urlDate;
        public int urlNum;
        public string cultureCode;

        internal string FUrlPrefix
        {
            get { return GetPrefix(itemType); }
        }

        /// <summary>
        /// The type is lowercased first, so itemType must not be null. The data layer stores ""
        /// instead of null, and "" maps to the empty prefix.
        /// </summary>
        internal static string GetPrefix(string itemType)
        {
            string combinedPrefix = "";

            switch (itemType.ToLower())
            {
                case "product":
                    combinedPrefix = "p";
                    break;

                case "category":
                    combinedPrefix = "c";
                    break;

                case "advcategory":
                    combinedPrefix = "ac";
                    break;
            }

            return combinedPrefix;

        }

        /// <summary>
        /// Example: product 42 with culture "en-US" gives "p42-en-US". An empty culture code gives
        /// "p42-", so the same item in different cultures gets different keys.
        /// </summary>
        internal static string GetItemKey(int itemId, string itemType, string cultureCode)
        {
            string prefix = GetPrefix(itemType);

            string urlKey = prefix + itemId.ToString()
                + "-" + cultureCode;

            return urlKey;
        }

        internal string FUrlKey
        {
            get { return GetItemKey(itemId, itemType, cultureCode); }
        }
    }

    class FriendlyUrlInfoCol : List<FriendlyUrlInfo>
    {
        public FriendlyUrlInfoCol()
        {
        }
    }
}
