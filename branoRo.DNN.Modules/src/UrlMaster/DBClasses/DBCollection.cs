/*
 * Keeps an ordered list of entity items together with a table from each item's Key to its list
 * position, so an item can be reached by index or by key. Every change made through List runs the
 * CollectionBase hooks below. They reject duplicate keys, renumber positions from the changed
 * index onward, track dirty items, raise CountChange, and attach or detach this collection from
 * each item's key, delete and dirty events. Item events then flow back in: a key change moves the
 * table entry, and a dirty or delete mark records the item in the dirty table.
 */
using System;
using System.Data;
using System.Collections;

namespace branoRo.DNN.Modules.UrlMaster.DBClasses
{
	[Serializable]
	public abstract class DBCollection<T> : CollectionBase, IParent where T : DBClass
	{
		/// <summary>
		/// Maps each item's Key to its current position in the list; RefreshKeys keeps it in step
		/// after every change.
		/// </summary>
		private Hashtable mKeys;
		/// <summary>
		/// Key-to-position entries for items reported dirty, renumbered alongside mKeys; an entry
		/// can outlive the item's dirty state until DirtyItems filters it out.
		/// </summary>
		protected Hashtable mDirtyItemKeys;
		/// <summary>
		/// Full type name of T, used in exception messages.
		/// </summary>
		protected String  mChildClassName;
		/// <summary>
		/// Set when a dirty item is inserted or an item reports dirty; cleared only by Clear or the
		/// setter.
		/// </summary>
		protected bool mHasDirtyItems;
		protected IParent mParent;

		public DBCollection(IParent parent) 
		{
			mKeys = new System.Collections.Hashtable();
			mDirtyItemKeys = new System.Collections.Hashtable();
			mParent = parent;
			mChildClassName = typeof(T).ToString();
		}

		/// <summary>
		/// Raised after an insert, a removal or a clear completes, but not after a replacement or a
		/// sort.
		/// </summary>
		public event CountChangeEventHandler CountChange;

		public class CountEventArgs :  System.EventArgs 
		{
			public enum ChangeTypes 
			{
				CollectionIncreased,
				CollectionDecreased,
				CollectionCleared
			}
			private ChangeTypes mChangeType;
			private DBClass mItem;

			public ChangeTypes ChangeType
			{
				get
				{
					return mChangeType;
				}
				set
				{
					mChangeType = value;
				}
			}

			public DBClass Item
			{
				get
				{
					return mItem;
				}
				set
				{
					mItem = value;
				}
			}
			public CountEventArgs(ChangeTypes changetype)
			{
				mChangeType = changetype;
			}
			public CountEventArgs(ChangeTypes changetype, DBClass item)
			{
				mChangeType = changetype;
				mItem = item;
			}

		}
		
		public delegate void CountChangeEventHandler(object sender, CountEventArgs e);

		public event ItemMarkedForDeletionEventHandler ItemMarkedForDeletion;
		public delegate void ItemMarkedForDeletionEventHandler(object sender, System.EventArgs e);

		public event ItemsDirtyEventHandler ItemsDirty;
		public delegate void ItemsDirtyEventHandler(object sender, System.EventArgs e);

		#region Add / Insert items
		public void Add(T value)
		{
			// The cast throws InvalidCastException unless the item implements IParent; the parent
			// is set before the list receives the item.
			IParent dbclass = (IParent)value;
			dbclass.SetParent(this);
			this.List.Add(value);
		}

		public void AddRange(DBCollection<T> items)
		{
			foreach(T dChild in items)
			{
				Add(dChild);
			}
		}

		public void InsertRange(int index, DBCollection<T> items)
		{
			int i = index;
			foreach(T dChild in items)
			{
				// Advancing i keeps the source order, e.g. inserting [a,b] at 1 into [x,y] gives
				// [x,a,b,y].
				Insert(i, dChild);
				i++;
			}
		}

	
		public void Insert(int index, T value)
		{
			IParent dbclass = (IParent)value;
			dbclass.SetParent(this);
			this.List.Insert(index, value);
		}
		#endregion

		#region Remove items

		/// <summary>
		/// A key that is not in the collection removes nothing.
		/// </summary>
		public void Remove(string key)
		{
			if (mKeys.Contains(key))
			{
				int index = Convert.ToInt32(mKeys[key]);
				// RemoveAt runs OnRemoveComplete, which drops the key and renumbers the later
				// items.
				this.RemoveAt(index);
			}
		}

		#endregion

		#region Accessors

		public T this[int index]
		{
			get
			{
				// A read needs no hook, so it goes straight to InnerList.
				return (T) this.InnerList[index];
			}
			// Set through List, so OnSetComplete brings the key and dirty tables and the item's
			// handlers up to date.
			set
			{
				this.List[index] = value;
			}
		}

		public T this[string key]
		{
			get
			{
			
				// An unknown key throws IndexOutOfRangeException instead of returning null.
				if (this.mKeys.Contains(key))
				{
					
					int index = Convert.ToInt32(mKeys[key]);
					return (T) this[index];					
				}
				else
				{
					throw new System.IndexOutOfRangeException("Specified key does not relate to an instance of type (" +  this.mChildClassName + ") within the collection. Key (" + key + ")."); 
				}

			}
			set
			{
				if (this.mKeys.Contains(key))
				{
					int index = Convert.ToInt32(mKeys[key]);
					// Goes through the int indexer so that the replacement runs OnSetComplete.
					this[index] = value;					
				}
				else
				{
					throw new System.IndexOutOfRangeException("Specified key does not relate to an instance of type (" +  this.mChildClassName + ") within the collection. Key (" + key + ")."); 
				}
			}
	
		}

		public int IndexOf(string key)
		{
			return  Convert.ToInt32(this.mKeys[key]);
		}

		public int IndexOf(T value)
		{
			return  Convert.ToInt32(this.mKeys[((T)value).Key]);
		}

		public string KeyOf(int index)
		{
			return ((T)this.List[index]).Key;
		}

		public bool Contains(string key)
		{
			return this.mKeys.Contains(key);
		}

		public System.Collections.ICollection Keys
		{
			get
			{
				// Live key view of the hashtable, in hashtable order rather than list order.
				return this.mKeys.Keys;
			}
		}

		public System.Collections.ArrayList KeptItems
		{
			get
			{
				System.Collections.ArrayList keptItems = new System.Collections.ArrayList();
				// Builds a new list on each call; together with DeletedItems it holds every item
				// exactly once.
				foreach(T dbc in List)
				{
					if (!dbc.MarkedDelete)
					{
						keptItems.Add(dbc);
					}
				}
				return keptItems;
			}
		}

		public System.Collections.ArrayList DeletedItems
		{
			get
			{
				System.Collections.ArrayList deletedItems = new System.Collections.ArrayList();
				foreach(T dbc in List)
				{
					if (dbc.MarkedDelete)
					{
						deletedItems.Add(dbc);
					}
				}
				return deletedItems;
			}
		}

		public System.Collections.ArrayList DirtyItems
		{
			get
			{
				System.Collections.ArrayList dirtyItems = new System.Collections.ArrayList();
				// Returns only items that are still dirty; entries of items that have since turned
				// clean stay in the table but are skipped here.
				foreach(String key in this.mDirtyItemKeys.Keys)
				{
					DBClass dbc = (DBClass) this[key];

					if (dbc.IsDirty)
					{
						dirtyItems.Add((DBClass) this[key]);
					}
				}
				return dirtyItems;
			}
		}

		public bool HasDirtyItems
		{
			get
			{
				return this.mHasDirtyItems;
			}
			set
			{
				this.mHasDirtyItems = value;
			}
		}

		public void Sort()
		{
			// InnerList.Sort bypasses the hooks and uses the items' own comparison, so every
			// position is renumbered from 0 afterwards.
			this.InnerList.Sort();
			this.RefreshKeys(0);
		}
		#endregion

		#region IParent Members

		IParent IParent.Parent(int level)
		{
			// Level 0 is the direct parent; each extra level asks that parent for one level less,
			// so level 2 reaches the parent's grandparent if each parent recurses the same way.
			if (level > 0)
			{
				return this.mParent.Parent((level - 1));
			}
			else
			{
				return this.mParent;
			}
		}

		

		void IParent.SetParent(IParent parent)
		{
			this.mParent = parent;
		}

		object IParent.ObjectValue
		{
			get
			{
				return this;
			}
		}

		#endregion

		#region Inner list adjustment events

		protected override void OnInsert(int index, object value)
		{
			DBClass thisValue = ((DBClass)value);
			// Runs before the item enters the list, so a duplicate key throws
			// DuplicateKeyException and leaves both the list and the tables unchanged.
			if (mKeys.Contains(thisValue.Key))
			{
				throw new DuplicateKeyException(thisValue.KeyName, thisValue.Key, mChildClassName,thisValue); 
			}
		}

		protected override void OnInsertComplete(int index, object value)
		{
			DBClass thisValue = ((DBClass)value);
			base.OnInsertComplete(index, thisValue);
			// Adds the new key and shifts later positions up by one, e.g. inserting at 1 into
			// [a,b,c] moves b to 2 and c to 3.
			this.RefreshKeys(index);

			if (thisValue.IsDirty)
			{
				this.HasDirtyItems = true;
				// Removing before adding avoids Hashtable's ArgumentException when the key is
				// already present.
				mDirtyItemKeys.Remove(thisValue.Key);
				mDirtyItemKeys.Add(thisValue.Key, index);
			}
			if (this.CountChange != null)
			{
				this.CountChange(this, new CountEventArgs(CountEventArgs.ChangeTypes.CollectionIncreased, thisValue));
			}

			thisValue.KeyUpdated += new branoRo.DNN.Modules.UrlMaster.DBClasses.DBClass.KeyUpdatedEventHandler(ItemKeyUpdated);
			thisValue.ItemMarkedForDelete += new branoRo.DNN.Modules.UrlMaster.DBClasses.DBClass.ItemMarkedForDeleteEventHandler(ItemMarkedDelete);
			thisValue.ItemIsDirty += new branoRo.DNN.Modules.UrlMaster.DBClasses.DBClass.ItemIsDirtyEventHandler(ItemMarkedDirty);

			// Walks the whole list and throws if any item's table position differs from its real
			// position.
			IntegrityCheck();
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			DBClass thisValue = ((DBClass)value);
			base.OnRemoveComplete (index, value);
			// The removed key goes first, so RefreshKeys only renumbers the items that moved down,
			// e.g. removing index 1 of [a,b,c] maps c to 1.
			mKeys.Remove(thisValue.Key);
			mDirtyItemKeys.Remove(thisValue.Key);
			this.RefreshKeys(index);
			if (this.CountChange != null)
			{
				this.CountChange(this, new CountEventArgs(CountEventArgs.ChangeTypes.CollectionDecreased, (DBClass) value));
			}

			thisValue.KeyUpdated -= new branoRo.DNN.Modules.UrlMaster.DBClasses.DBClass.KeyUpdatedEventHandler(ItemKeyUpdated);
			thisValue.ItemMarkedForDelete -= new branoRo.DNN.Modules.UrlMaster.DBClasses.DBClass.ItemMarkedForDeleteEventHandler(ItemMarkedDelete);
			thisValue.ItemIsDirty -= new branoRo.DNN.Modules.UrlMaster.DBClasses.DBClass.ItemIsDirtyEventHandler(ItemMarkedDirty);

			IntegrityCheck();
		}

		protected override void OnClearComplete()
		{
			base.OnClearComplete();
			this.mKeys.Clear();
			this.mDirtyItemKeys.Clear();
			this.mHasDirtyItems = false;
			if (this.CountChange != null)
			{
				this.CountChange(this, new CountEventArgs(CountEventArgs.ChangeTypes.CollectionCleared));
			}

		}

		/// <summary>
		/// The replaced item leaves the key and dirty tables and loses its handlers; the new item
		/// gets them.
		/// </summary>
		protected override void OnSetComplete(int index, object oldValue, object newValue)
		{
			DBClass dbc = ((DBClass)newValue);
			DBClass old = ((DBClass)oldValue);
			base.OnSetComplete (index, oldValue, newValue);

			// The old key is dropped before RefreshKeys writes the new item's key at the same
			// index.
			mKeys.Remove(old.Key);
			mDirtyItemKeys.Remove(old.Key);
			old.KeyUpdated -= new branoRo.DNN.Modules.UrlMaster.DBClasses.DBClass.KeyUpdatedEventHandler(ItemKeyUpdated);
			old.ItemMarkedForDelete -= new branoRo.DNN.Modules.UrlMaster.DBClasses.DBClass.ItemMarkedForDeleteEventHandler(ItemMarkedDelete);
			old.ItemIsDirty -= new branoRo.DNN.Modules.UrlMaster.DBClasses.DBClass.ItemIsDirtyEventHandler(ItemMarkedDirty);
			dbc.KeyUpdated += new branoRo.DNN.Modules.UrlMaster.DBClasses.DBClass.KeyUpdatedEventHandler(ItemKeyUpdated);
			dbc.ItemMarkedForDelete += new branoRo.DNN.Modules.UrlMaster.DBClasses.DBClass.ItemMarkedForDeleteEventHandler(ItemMarkedDelete);
			dbc.ItemIsDirty += new branoRo.DNN.Modules.UrlMaster.DBClasses.DBClass.ItemIsDirtyEventHandler(ItemMarkedDirty);

			// The new item's dirty entry is rebuilt from its own state, so a clean replacement
			// carries no leftover entry.
			if (dbc.IsDirty)
			{
				mDirtyItemKeys.Remove(dbc.Key);
				mDirtyItemKeys.Add(dbc.Key, index);
			
			}
			else
			{
				mDirtyItemKeys.Remove(dbc.Key);
			}
			RefreshKeys(index);

		}

		#endregion

		#region DBClass Events

		public void ItemKeyUpdated(DBClass sender, DBClass.KeyUpdatedEventArgs e)
		{
			// The virtual hooks let a subclass act before and after the tables switch from the old
			// key to the new one.
			this.OnKeyUpdate(e.OldKey, e.NewKey);
			this.UpdateKey(e.OldKey, e.NewKey);
			this.OnKeyUpdateComplete(e.OldKey, e.NewKey);
		}

		public void ItemMarkedDelete(DBClass sender, System.EventArgs e)
		{
			if (this.ItemMarkedForDeletion != null)
			{
				this.ItemMarkedForDeletion(sender, e);
			}
			// A delete mark also counts as dirty, so the item shows up in DirtyItems.
			this.ItemMarkedDirty(sender, e);
		}

		public void ItemMarkedDirty(DBClass sender, System.EventArgs e)
		{
			DBClass dbc = sender;
			int index = Convert.ToInt32(mKeys[dbc.Key]);
			if (this.ItemsDirty != null)
			{
				this.ItemsDirty(sender, e);
			}
			this.mHasDirtyItems = true;

			// An item that is already recorded keeps its single entry, so repeated dirty events
			// add nothing.
			if (!mDirtyItemKeys.ContainsKey(dbc.Key))
			{
				mDirtyItemKeys.Add(dbc.Key, index);
			}
		}

		#endregion

		#region Virtual events

		/// <summary>
		/// Empty by default; called after UpdateKey has moved the table entries.
		/// </summary>
		protected virtual void OnKeyUpdateComplete(string oldKey, string newKey)
		{

		}

		/// <summary>
		/// Empty by default; called before the table entries move.
		/// </summary>
		protected virtual void OnKeyUpdate(string oldKey, string newKey)
		{

		}

		#endregion
		protected void UpdateKey(string oldKey, string newKey)
		{
			// Moves the position entry to the new key; Hashtable.Add throws ArgumentException if
			// newKey already maps to another item.
			int index = Convert.ToInt32(this.mKeys[oldKey]);
			mKeys.Remove(oldKey);
			mKeys.Add(newKey, index);
			
			if (mDirtyItemKeys.ContainsKey(oldKey))
			{
				mDirtyItemKeys.Remove(oldKey);
				mDirtyItemKeys.Add(newKey, index);

			}
		}

		#region Helper methods

		public virtual string[] ToArray(string propertyName)
		{
			// Produces one string per item, in list order, from the named property's value
			// converted by Convert.ToString.
			string[] arrItems = new string[this.List.Count];
			int i = 0;

			foreach(T dbc in this.List)
			{
			
				System.Reflection.PropertyInfo pty = dbc.GetPropertyInfo(propertyName);
				System.Object pData = pty.GetValue(dbc, null);
						
				
				arrItems[i] = Convert.ToString(pData);
				i++;
			}

			return arrItems;
	
		}
		#endregion



		private void RefreshKeys(int startingPoint)
		{
			// From startingPoint on, each key is removed and re-added with its current position,
			// and its dirty entry, if any, follows.
			for (int i = startingPoint; i <= this.InnerList.Count - 1; i++)
			{
				DBClass dbc =  (DBClass) this.List[i];
				mKeys.Remove(dbc.Key);
				mKeys.Add(dbc.Key, i);

				if (mDirtyItemKeys.Contains(dbc.Key))
				{
					mDirtyItemKeys.Remove(dbc.Key);
					mDirtyItemKeys.Add(dbc.Key, i);
				}
			}
			// A count mismatch between the table and the list triggers the full check.
			if (mKeys.Count != this.InnerList.Count)
			{
				this.IntegrityCheck();
			}

		}


		private void IntegrityCheck()
		{
			for (int i = 0; i <= this.List.Count - 1; i++)
			{
				DBClass dbc = (DBClass)this.List[i];
				string key = dbc.Key;
				int index = Convert.ToInt32(this.mKeys[key]);

				if (index != i)
				{
					throw new System.Exception("Inconsistency between hashtable and collection i=" + i + "; mKeys[" + dbc.Key + ") = " + this.mKeys[dbc.Key]);
				}
			}
		}

		#region Exceptions

		/// <summary>
		/// Carries the key name, the key value, T's type name and the rejected instance; Message is
		/// built from the first three.
		/// </summary>
		public class DuplicateKeyException : System.ApplicationException
		{
			protected string mKeyName;
			protected string mKeyValue;
			protected string mChildClassName;
			protected DBClass mDBClassChild;

			public DuplicateKeyException(string keyName, string keyValue, string childClassName, DBClass dbClassInstance)
			{
				mKeyName = keyName;
				mKeyValue = keyValue;
				mChildClassName = childClassName;
				mDBClassChild = dbClassInstance;
			}
			public override string Message
			{
				get
				{
					return "Duplicate Key found. Key Name = " + mKeyName + ", Key Value = " + mKeyValue + ", Instance of " + this.mChildClassName;
				}
			}
			public DBClass DBClassInstance
			{
				get
				{
					return this.mDBClassChild;
				}
			}

					
		}

		#endregion
	}
}
