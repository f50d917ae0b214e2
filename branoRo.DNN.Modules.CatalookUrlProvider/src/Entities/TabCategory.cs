/*
 * Holds tab-to-category pairs read from the store's tab category procedure. The two Hashtable
 * subclasses add no members of their own.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections;

namespace branoRo.DNN.Modules.CatalookUrlProvider.Entities
{
    class TabCategory
    {
        internal int TabId;
        internal int CategoryId;
        internal string CategoryType;
        /// <summary>
        /// Not set when rows are read, so it keeps its default of 0.
        /// </summary>
        internal int CategoryLevel;
    }

    class TabCategoryTable : Hashtable
    {
        public TabCategoryTable()
        {
        }
    }

    class CategoryTabTable : Hashtable
    {
        public CategoryTabTable()
        {
        }
    }
}
