/*
 * Holds one redirect entry for a tab as a database entity keyed on "SeqNum" under a parent. Most
 * setters pass the old and new values to the inherited CheckIsDifferent before storing the new
 * value.
 */
using System;

namespace branoRo.DNN.Modules.UrlMaster.Entities
{
	#region '	Classes	'
	[Serializable]
	public class TabRedirectInfo : DBClasses.DBClass
	{
		#region '	Member Varaibles	'
		private int _tabId;
		private int _seqNum;
		private string _url;
		private string _httpStatus;
		private int _redirectTabId;
		private bool _fixedUrl;
		private string _cultureCode;
		private int _portalAliasId;

		private int _portalAliasUsage;
		#endregion

		#region '	Constructor	'
		public TabRedirectInfo (DBClasses.IParent parent) : base("SeqNum", parent)
		{
			// A newly built entry starts flagged both dirty and new.
			mIsDirty = true;
			mIsNew = true;
			_portalAliasUsage = 0;
		}

		#endregion

		#region '	Public Properties	'

		public int TabId
		{
			get { return _tabId; }
			set
			{
				CheckIsDifferent(_tabId, value);
				_tabId = value;
			}
		}

		public int SeqNum
		{
			get { return _seqNum; }
			set
			{
				// if seqnum is ever changed ensure that subentities are also updated to new ID.
				CheckIsDifferent(_seqNum, value, true);
				_seqNum = value;

			}
		}

		public string Url
		{
			get { return _url; }
			set
			{
				// A null URL is stored as an empty string.
				if (value == null)
				{
					value = "";
				}
				CheckIsDifferent(_url, value);
				_url = value;
			}
		}

		public string HttpStatus
		{
			get { return _httpStatus; }
			set
			{
				CheckIsDifferent(_httpStatus, value);
				_httpStatus = value;
			}
		}

		public int RedirectTabId
		{
			get { return _redirectTabId; }
			set
			{
				CheckIsDifferent(_redirectTabId, value);
				_redirectTabId = value;
			}
		}

		public bool FixedUrl
		{
			get { return _fixedUrl; }
			set
			{
				// Unlike most setters, this one and CultureCode's skip CheckIsDifferent.
				_fixedUrl = value;
			}
		}

		public string CultureCode
		{
			get { return _cultureCode; }
			set { _cultureCode = value; }
		}
		
		public int PortalAliasId
		{
			get { return _portalAliasId; }
			set
			{
				CheckIsDifferent(_portalAliasId, value);
				_portalAliasId = value;
			}
		}

		public PortalAliasUsageTypes PortalAliasUsage
		{
			get
			{
				return ((PortalAliasUsageTypes)_portalAliasUsage); 
			}
			set
			{
				// The enum is kept as its int value. The getter casts it back, so the
				// constructor's 0 reads as whichever member equals 0.
				int iVal = (int)value;
				CheckIsDifferent(_portalAliasUsage, iVal);
				_portalAliasUsage = iVal;
			}
		}
		
		#endregion
	}
	#endregion
}
