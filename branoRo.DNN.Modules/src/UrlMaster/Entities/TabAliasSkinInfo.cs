/*
 * Holds a record that pairs a tab id and a portal alias id with a skin source string and creation
 * and modification stamps, plus a collection of these records that can be searched by HTTP alias.
 * Each data property setter calls CheckIsDifferent on the base class before it stores the value.
 * HttpAlias is a view value that is set without that call. A record's identity is the CompositeKey
 * string built from the two ids, and the base constructor receives the name of that property.
 */
namespace branoRo.DNN.Modules.UrlMaster.Entities
{
    using System;
    using branoRo.DNN.Modules.UrlMaster.DBClasses;

    [Serializable]
    public class TabAliasSkinInfo : DBClass
    {
        #region Constructors

        /// <summary>
        /// A new record starts flagged as new and dirty, with both timestamps set to the local
        /// current time.
        /// </summary>
        public TabAliasSkinInfo(IParent parent)
            : base("CompositeKey", parent)
        {
            mIsDirty = true;
            mIsNew = true;
            mLastModifiedOnDate = DateTime.Now;
            mCreatedOnDate = DateTime.Now;
        }

        #endregion

        #region Data Properties

        private int mTabId;
        public int TabId
        {
            get { return mTabId; }
            set
            {
                // The two key fields pass true as the third argument of CheckIsDifferent, while
                // every other data property passes false.
                CheckIsDifferent(mTabId, value, true);
                mTabId = value;
            }
        }


        private int mPortalAliasId;
        public int PortalAliasId
        {
            get { return mPortalAliasId; }
            set
            {
                CheckIsDifferent(mPortalAliasId, value, true);
                mPortalAliasId = value;
            }
        }


        public string CompositeKey
        {
            get
            {
                // Returns an empty string while either id is still zero; otherwise the prefix goes
                // before each id, so TabId 5 and PortalAliasId 3 give prefix + "5" + prefix + "3".
                return (mTabId == 0 || mPortalAliasId == 0) ? "" : mKeyPrefixValue + mTabId + mKeyPrefixValue + mPortalAliasId;
            }
        }


        private string mSkinSrc;
        public string SkinSrc
        {
            get { return mSkinSrc; }
            set
            {
                CheckIsDifferent(mSkinSrc, value, false);
                mSkinSrc = value;
            }
        }


        private int mCreatedByUserId;
        public int CreatedByUserId
        {
            get { return mCreatedByUserId; }
            set
            {
                CheckIsDifferent(mCreatedByUserId, value, false);
                mCreatedByUserId = value;
            }
        }


        private DateTime mCreatedOnDate;
        public DateTime CreatedOnDate
        {
            get { return mCreatedOnDate; }
            set
            {
                CheckIsDifferent(mCreatedOnDate, value, false);
                mCreatedOnDate = value;
            }
        }


        private int mLastModifiedByUserId;
        public int LastModifiedByUserId
        {
            get { return mLastModifiedByUserId; }
            set
            {
                CheckIsDifferent(mLastModifiedByUserId, value, false);
                mLastModifiedByUserId = value;
            }
        }


        private DateTime mLastModifiedOnDate;
        public DateTime LastModifiedOnDate
        {
            get { return mLastModifiedOnDate; }
            set
            {
                CheckIsDifferent(mLastModifiedOnDate, value, false);
                mLastModifiedOnDate = value;
            }
        }

        #endregion

        #region View Properties

        private string mHttpAlias;
        public string HttpAlias
        {
            get { return mHttpAlias; }
            // Unlike the data properties, this setter does not call CheckIsDifferent.
            set { mHttpAlias = value; }
        }

        #endregion
    }


    [Serializable]
    public class TabAliasSkinInfoCol : DBCollection<TabAliasSkinInfo>
    {
        #region Constructors

        public TabAliasSkinInfoCol()
            : base(null)
        {
        }

        public TabAliasSkinInfoCol(IParent parent)
            : base(parent)
        {
        }

        #endregion

        public bool ContainsAlias(string httpAlias)
        {
            foreach (TabAliasSkinInfo tai in this)
            {
                // The comparison ignores case, and a null argument matches an item whose HttpAlias
                // is also null.
                if (string.Compare(httpAlias, tai.HttpAlias, true) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Scans the items in order and returns the first whose HttpAlias matches the argument
        /// ignoring case, or null when none does.
        /// </summary>
        public TabAliasSkinInfo FindByHttpAlias(string httpAlias)
        {
            foreach (TabAliasSkinInfo item in this)
            {
                if (string.Compare(httpAlias, item.HttpAlias, true) == 0)
                    return item;
            }
            return null;
        }
    }
}
