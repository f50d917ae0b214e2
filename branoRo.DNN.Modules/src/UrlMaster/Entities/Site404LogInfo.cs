/*
 * Holds one logged 404 request as a DBClass entity keyed by the Guid property Site404Id. Each
 * tracked setter hands the old and new value to CheckIsDifferent before storing the field, so a
 * real change outside loading marks the object dirty and, for Site404Id alone, also raises
 * KeyUpdated.
 */
using System;

namespace branoRo.DNN.Modules.UrlMaster.Entities {
    #region Site404LogInfo class

    ///<summary>
    /// Business entity for Site404LogInfo
    ///</summary>
    [Serializable()]
    public class Site404LogInfo : DBClasses.DBClass {

        #region Data
        private string _tabName;
        private string _httpAlias;
        private Guid _site404Id;
        private DateTime _requestDateTime;
        private int _sequenceNum;
        private int _portalId;
        private int _portalAliasId;
        private string _referer;
        private string _url;
        private string _originalUrl;
        private string _userAgent;
        private string _hostAddress;
        private string _hostName;
        private int _tabId;
        #endregion

        #region Constructors
        /// <summary>
        /// TabName and HttpAlias are plain field access, so changing them never marks the object
        /// dirty or raises any event.
        /// </summary>
        public string TabName {
            get { return _tabName; }
            set { _tabName = value; }
        }


        public string HttpAlias {
            get { return _httpAlias; }
            set { _httpAlias = value; }
        }

        /// <summary>
        /// Initializes a new instance of the Site404LogInfo class.
        /// </summary>
        public Site404LogInfo(branoRo.DNN.Modules.UrlMaster.DBClasses.IParent parent)
            : base("Site404Id", parent) {
            // The flags are set on the fields, not through IsNew or IsDirty, so ItemIsDirty is not
            // raised while constructing, which is before any handler could be attached anyway.
            mIsDirty = true;
            mIsNew = true;
        }
        #endregion

        #region Public Properties

        public Guid Site404Id {
            get { return _site404Id; }
            set {
                // Passing true routes a differing value through KeyIsDifferent, which refreshes
                // the string key and raises KeyUpdated. The boxed Guids are compared with Equals,
                // so setting the same Guid again is no change. While IsLoading is true nothing is
                // marked and no event fires, but the field is still stored on the next line.
                CheckIsDifferent((ValueType)_site404Id, value, true);
                _site404Id = value;
            }
        }

        public DateTime RequestDateTime {
            get { return _requestDateTime; }
            set {
                // Casting the old field to ValueType selects the ValueType overload of
                // CheckIsDifferent, and the new DateTime is boxed to match; the int properties
                // below use the same pattern.
                CheckIsDifferent((ValueType)_requestDateTime, value, false);
                _requestDateTime = value;
            }
        }

        public int SequenceNum {
            get { return _sequenceNum; }
            set {
                CheckIsDifferent((ValueType)_sequenceNum, value, false);
                _sequenceNum = value;
            }
        }

        public int PortalId {
            get { return _portalId; }
            set {
                CheckIsDifferent((ValueType)_portalId, value, false);
                _portalId = value;
            }
        }

        public int PortalAliasId {
            get { return _portalAliasId; }
            set {
                CheckIsDifferent((ValueType)_portalAliasId, value, false);
                _portalAliasId = value;
            }
        }

        public string Referer {
            get { return _referer; }
            set {
                // Strings use the object overload, which compares by value and treats two nulls as
                // equal; going from null to an empty string still counts as a change and marks the
                // object dirty.
                CheckIsDifferent(_referer, value, false);
                _referer = value;
            }
        }

        public string Url {
            get { return _url; }
            set {
                CheckIsDifferent(_url, value, false);
                _url = value;
            }
        }

        public string OriginalUrl {
            get { return _originalUrl; }
            set {
                CheckIsDifferent(_originalUrl, value, false);
                _originalUrl = value;
            }
        }

        public string UserAgent {
            get { return _userAgent; }
            set {
                CheckIsDifferent(_userAgent, value, false);
                _userAgent = value;
            }
        }

        public string HostAddress {
            get { return _hostAddress; }
            set {
                CheckIsDifferent(_hostAddress, value, false);
                _hostAddress = value;
            }
        }

        public string HostName {
            get { return _hostName; }
            set {
                CheckIsDifferent(_hostName, value, false);
                _hostName = value;
            }
        }

        public int TabId {
            get { return _tabId; }
            set {
                CheckIsDifferent((ValueType)_tabId, value, false);
                _tabId = value;
            }
        }
        #endregion
    }

    #endregion

}
