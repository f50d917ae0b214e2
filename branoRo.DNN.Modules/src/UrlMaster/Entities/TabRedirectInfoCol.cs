using System;

namespace branoRo.DNN.Modules.UrlMaster.Entities
{
	#region '	Classes	'
	[Serializable]
	public class TabRedirectInfoCol : DBClasses.DBCollection<TabRedirectInfo>
	{
		#region '	Constructor	'
		public TabRedirectInfoCol () : base(null)
		{
		}

		public TabRedirectInfoCol (DBClasses.IParent parent) : base(parent)
		{
		}
		#endregion

		#region '		Private Functions		'

		/// <summary>
		/// Returns one past the highest sequence number for positive, or one below the lowest for
		/// negative, skipping zero. With 1, 2 and 5 present, positive gives 6.
		/// </summary>
		public int GetNextAvailableSeqNum(bool positive)
		{
			// Starting at 1 or -1 means an empty list yields 1 or -1.
			int iNum = positive ? 1 : -1;
			foreach (TabRedirectInfo trInfo in this)
			{
				if (positive)
				{
					if (trInfo.SeqNum >= iNum)
					{
						iNum = trInfo.SeqNum + 1;
						// ensure that sequence does not reach from positive to negative and include zero
						if (iNum == 0) { iNum++; }
					}
				}
				else
				{
					if (trInfo.SeqNum <= iNum)
					{
						iNum = trInfo.SeqNum - 1;
						// ensure that sequence does not reach from negative to positive and include zero
						if (iNum == 0) { iNum--; }
					}
				}
			}
			return iNum;
		}

		protected override void OnInsert(int index, object value)
		{
			TabRedirectInfo trInfo = ((TabRedirectInfo)value);
			// only correct sequence number if key violation will occur
			if (this.Contains(trInfo.Key))
			{
				trInfo.SeqNum = GetNextAvailableSeqNum(true);
			}
			base.OnInsert(index, value);
		}

		protected override void OnInsertComplete(int index, object value)
		{
			// Base completion runs first, then the TabId is copied from an owning TabInfoEx.
			base.OnInsertComplete(index, value);
			if (value.GetType() ==  typeof(TabRedirectInfo))
			{
				// this object is a sub entity of the store object.
				DBClasses.IParent thisParent = this;
				if (thisParent.Parent(0) != null && thisParent.Parent(0).GetType() == typeof(TabInfoEx))
				{
					int iTabId = ((TabInfoEx)thisParent.Parent(0)).TabID;
					// A parent TabID of zero or less leaves the entry's TabId unchanged.
					if (iTabId > 0)
					{
						((TabRedirectInfo)value).TabId = iTabId;
					}
				}
			}
		}
		#endregion


		#region	'		Internal functions		'
		/// <summary>
		/// Returns the first entry for the alias, or null; an id of zero never matches.
		/// </summary>
		internal TabRedirectInfo FindByAliasId(int portalAliasId)
		{
			TabRedirectInfo returnInfo = null;
			foreach (TabRedirectInfo trInfo in this)
			{
				if (trInfo.PortalAliasId == portalAliasId && portalAliasId != 0)
				{
					returnInfo = trInfo;
					break;
				}
			}
			return returnInfo;
		}
		#endregion

	}
	#endregion

}
