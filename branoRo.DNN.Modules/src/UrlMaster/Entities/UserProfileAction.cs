/*
 * Holds one per-portal, per-tab rule made of a parameter name list, a destination tab, a redirect
 * flag, an allow-other-parameters flag, extra parameters and a profile type. The base DBClass
 * receives "CompositeKey" as the name of the key property. That key joins the portal id and the
 * tab id as "portal:tab", and its setter splits such a string back into both ids. Every property
 * setter passes the old and new value to CheckIsDifferent before storing. Only the two key parts
 * pass true as the third argument. ParameterNames and OtherParametersAsPath are read-only views
 * derived from the stored strings.
 */
using System;
using System.Collections.Generic;
using branoRo.DNN.Modules.UrlMaster.DBClasses;

namespace branoRo.DNN.Modules.UrlMaster.Entities
{
    /// The value of this enumerated type controls whether a redirect applies to:
    /// 0    A Specific Tab only
    /// 2    all tabs

    [Serializable()]
    public class UserProfileAction : DBClass
    {
        /// <summary>
        /// GetPageUsageFromValue maps member names to these values. The numbering skips 1.
        /// </summary>
        public enum PageUsage : int 
        {NoTabs = -1, ThisTab = 0, AllTabs = 2 }

        private int _portalID;
        private int _destinationTabID;
        private string _parameterName;
        /// <summary>
        /// Starts as an empty string, so OtherParametersAsPath returns "" on a new object until a
        /// value is set. _profileType has no such default and starts null.
        /// </summary>
        private string _otherParameters = "";
        private bool _doRedirect;
        private bool _allowOtherParameters;
        private string _profileType;

        /// <summary>
        /// Creates an instance under a parent and marks it new and dirty. Every value field keeps
        /// its default until it is set through a property.
        /// </summary>
        public UserProfileAction(DBClasses.IParent parent)
            : base("CompositeKey", parent)
        {
            mIsDirty = true;
            mIsNew = true;
        }

        /// <summary>
        /// Creates an instance with no parent. It assigns the fields directly, so CheckIsDifferent
        /// is not called here. OtherParameters stays "" and ProfileType stays null.
        /// </summary>
        public UserProfileAction(Int32 portalId,
            string parameterName,
            Int32 destTabId,
            Boolean doRedirect,
            Boolean allowOtherParameters)
            : base("CompositeKey", null)
        {
            _portalID = portalId;
            _parameterName = parameterName;
            _destinationTabID = destTabId;
            _doRedirect = doRedirect;
            _allowOtherParameters = allowOtherParameters;
            mIsDirty = true;
            mIsNew = true;
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Any other string, including null, falls through to
        /// NoTabs; for example "allTabs" gives NoTabs.
        /// </summary>
        public static PageUsage GetPageUsageFromValue(string value)
        {
            PageUsage result = PageUsage.NoTabs;
            switch (value)
            {
                case "ThisTab":
                    result = PageUsage.ThisTab;
                    break;
                case "AllTabs":
                    result = PageUsage.AllTabs;
                    break;
            }
            return result;
        }


        public string CompositeKey
        {
            get
            {
                // For portal 0 and tab 56 the key is "0:56".
                return _portalID.ToString() + ":" + _destinationTabID.ToString();
            }
            set
            {
                // A null value, a value without a colon, or a value with non-integer parts is
                // ignored and leaves both ids unchanged. Extra segments are dropped; for example
                // "3:57:9" sets portal 3 and tab 57.
                if (value != null && value.Contains(":"))
                {
                    string[] values = value.Split(':');
                    if (values.GetUpperBound(0) > 0)
                    {
                        int iPortalID, iTabID;
                        // Both parts must parse before either field changes, so a half-valid key
                        // such as "3:x" changes nothing.
                        if (int.TryParse(values[0], out iPortalID) && int.TryParse(values[1], out iTabID))
                        {
                            base.CheckIsDifferent(_portalID, iPortalID, true);
                            base.CheckIsDifferent(_destinationTabID, iTabID, true);
                            _portalID = iPortalID;
                            _destinationTabID = iTabID;
                        }
                    }
                }
            }
        }



        public Int32 PortalId
        {
            get
            {
                return _portalID;
            }
            set
            {
                CheckIsDifferent(_portalID, value, true);
                _portalID = value;
            }
        }

        public Int32 DestinationTabId
        {
            get
            {
                return _destinationTabID;
            }
            set
            {
                CheckIsDifferent(_destinationTabID, value, true);
                _destinationTabID = value;
            }
        }

        public string ParameterName
        {
            get
            {
                return _parameterName;
            }
            set
            {
                CheckIsDifferent(_parameterName, value, false);
                _parameterName = value;
            }
        }

        public string[] ParameterNames
        {
            get
            {
                // "a|b" gives ["a","b"]. A name without a pipe gives a one-element array, and null
                // gives an array holding one null element.
                if (_parameterName != null && _parameterName.Contains("|"))
                {
                    return _parameterName.Split('|');
                }
                else { return new string[] { _parameterName }; }
            }
        }

        public Boolean DoRedirect
        {
            get
            {
                return _doRedirect;
            }
            set
            {
                CheckIsDifferent(_doRedirect, value, false);
                _doRedirect = value;
            }
        }

        public Boolean AllowOtherParameters
        {
            get
            {
                return _allowOtherParameters;
            }
            set
            {
                CheckIsDifferent(_allowOtherParameters, value, false);
                _allowOtherParameters = value;
            }
        }

        public string OtherParameters
        {
            get
            {
                return _otherParameters;
            }
            set
            {
                CheckIsDifferent(_otherParameters, value, false);
                _otherParameters = value;
            }
        }

        public string ProfileType
        {
            get
            {
                return _profileType;
            }
            set
            {
                CheckIsDifferent(_profileType, value, false);
                _profileType = value;
            }
        }

        public string OtherParametersAsPath
        {
            get
            {
                // A null value returns "". The "=" form is checked first. "a=1&b=2" splits on "&"
                // and then on "=" into a, 1, b, 2, which gives "a/1/b/2/". A string containing
                // both "=" and "/" takes the "=" branch.
                if (_otherParameters != null)
                {
                    List<string> value = new List<string>();
                    if (_otherParameters.Contains("="))
                    {
                        string[] pairs = _otherParameters.Split('&');
                        if (pairs.GetUpperBound(0) >= 0)
                        {
                            foreach (string pair in pairs)
                            {
                                string[] segments = pair.Split('=');
                                if (segments.GetUpperBound(0) >= 0)
                                {
                                    foreach (string segment in segments)
                                    {
                                        value.Add(segment);
                                    }
                                }
                            }
                        }
                    }
                    else if (_otherParameters.Contains("/"))
                    {
                        string[] pairs = _otherParameters.Split('/');
                        foreach (string pair in pairs)
                        {
                            value.Add(pair);
                        }
                    }
                    string result = String.Join("/", value.ToArray());
                    // An empty result is returned without a trailing slash. Any other result loses
                    // one leading slash and gains a trailing slash if it lacks one.
                    if (result != "")
                    {
                        if (result.StartsWith("/"))
                            result = result.Substring(1);
                        if (!result.EndsWith("/"))
                            result = result = result + "/";
                    }
                    return result;
                }
                return "";
            }
        }
    }
}
