using System;
using System.Data;
using System.Reflection;
using System.Web;

namespace branoRo.DNN.Modules.UrlMaster.DBClasses {
    [Serializable()]
    public abstract class DBClass : IParent {
        #region Constructors
        /// <summary>
        /// The key prefix defaults to "k". SetKeyValue prepends it to non-zero integer keys.
        /// </summary>
        public DBClass(string keyPropertyName, IParent parent) {
            this.mKeyPropertyName = keyPropertyName;
            this.mKeyPrefixValue = "k";
            this.mParent = parent;
        }
        public DBClass(string keyPropertyName, string keyPrefixValue, IParent parent) {
            this.mKeyPropertyName = keyPropertyName;
            this.mKeyPrefixValue = keyPrefixValue;
            this.mParent = parent;
        }

        #endregion

        #region IParent Members

        /// <summary>
        /// A level of 0 returns the direct parent. Each higher level climbs one more step. A null
        /// is returned as soon as a link is missing.
        /// </summary>
        IParent IParent.Parent(int level) {
            if (this.mParent == null) return null;
            if (level > 0)
                return this.mParent.Parent(level - 1);
            else
                return this.mParent;
        }
        void IParent.SetParent(IParent parent) {
            this.mParent = parent;
        }
        object IParent.ObjectValue {
            get {
                return this;
            }
        }

        #endregion

        #region Variables & Delegates
        /// <summary>
        /// Updated key event argument containing property for storing the old, new, and raw (unconverted) key value.
        /// </summary>
        public class KeyUpdatedEventArgs : System.EventArgs {

            /// <summary>
            /// Constructor for the KeyUpdatedEventArgs class
            /// </summary>
            /// <param name="oldKey">Old/original key value of the updated event</param>
            /// <param name="newKey">New key value of the updated event</param>
            /// <param name="rawKey">Raw, unmodified key value of the updated event</param>
            /// <param name="keyType">Data type of the key being updated</param>
            public KeyUpdatedEventArgs(string oldKey, string newKey, object rawKey, Type keyType) {
                this.mOldKey = oldKey;
                this.mNewKey = newKey;
                this.mKeyType = keyType;
                this.mRawKey = rawKey;
            }

            private string mOldKey;
            /// <summary>
            /// Old/original key value of the updated event
            /// </summary>
            public string OldKey { get { return this.mOldKey; } }

            private string mNewKey;

            /// <summary>
            /// New key value of the updated event
            /// </summary>
            public string NewKey { get { return this.mNewKey; } }

            private object mRawKey;

            /// <summary>
            /// Raw, unmodified key value of the updated event
            /// </summary>
            public object RawKey { get { return this.mRawKey; } }

            private System.Type mKeyType;

            /// <summary>
            /// Data type of the key being updated
            /// </summary>
            public System.Type KeyType { get { return this.mKeyType; } }
        }
        /// <summary>
        /// Key updated event handler (delegate)
        /// </summary>
        /// <param name="sender">DBClass object firing the event</param>
        /// <param name="e">Arguments for the event</param>
        public delegate void KeyUpdatedEventHandler(DBClass sender, KeyUpdatedEventArgs e);

        /// <summary>
        /// Event fired when key is updated in a DBClass object
        /// </summary>
        public event KeyUpdatedEventHandler KeyUpdated;

        /// <summary>
        /// Value indicating if new object
        /// </summary>
        protected bool mIsNew;

        /// <summary>
        /// Value indicating if the object is dirty (has been changed)
        /// </summary>
        protected bool mIsDirty;

        /// <summary>
        /// Value indicating if loading object. Prevents overset of IsDirty.
        /// </summary>
        protected bool mIsLoading;

        /// <summary>
        /// Name of key property in class
        /// </summary>
        protected string mKeyPropertyName;

        /// <summary>
        /// Delegate for ItemMarkedForDelete
        /// </summary>
        /// <param name="sender">DBClass object marked for deletion</param>
        /// <param name="e">Event arguments</param>
        public delegate void ItemMarkedForDeleteEventHandler(DBClass sender, System.EventArgs e);

        /// <summary>
        /// Event fired when item has been marked for deletion
        /// </summary>
        public event ItemMarkedForDeleteEventHandler ItemMarkedForDelete;

        /// <summary>
        /// Value indicating if marked for deletion
        /// </summary>
        protected bool mMarkedDelete;

        /// <summary>
        /// Value storing key prefix
        /// </summary>
        protected string mKeyPrefixValue;

        /// <summary>
        /// Delegate for ItemIsDirty
        /// </summary>
        /// <param name="sender">DBClass object dirty</param>
        /// <param name="e">Event arguments</param>
        public delegate void ItemIsDirtyEventHandler(DBClass sender, System.EventArgs e);

        /// <summary>
        /// Event fired when item is dirty (changed)
        /// </summary>
        public event ItemIsDirtyEventHandler ItemIsDirty;

        /// <summary>
        /// DBClass object's parent object (if applicable)
        /// </summary>
        protected IParent mParent;

        #endregion
        #region Properties
        /// <summary>
        /// Gets or sets the Key Value of the DBClass Object
        /// </summary>
        /// <value>String representation of the key value</value>
        /// <remarks>Uses mKeyPropertyName (set in constructor) to reflect the actual key property name and retrieve its value</remarks>
        public virtual string Key {
            // Reading the key reads the property named in the constructor by reflection and
            // refreshes mKey through SetKeyValue. A new object with an empty key therefore gets a
            // fresh Guid string on first read, and keeps it afterwards.
            get {
                object rawVal;

                PropertyInfo pi = GetPropertyInfo(mKeyPropertyName);
                rawVal = pi.GetValue(this, null);
                SetKeyValue(rawVal);
                return mKey;

            }
            // Writes the key into the key property as that property's type: a Guid is parsed, and
            // another type (an int) is converted from the key without its prefix, as SetKeyValue
            // writes it.
            set {
                mKey = value;
                PropertyInfo pi = GetPropertyInfo(mKeyPropertyName);
                object rawVal = value;
                if (pi.PropertyType == typeof(Guid))
                    rawVal = new Guid(value);
                else if (pi.PropertyType != typeof(string))
                    rawVal = Convert.ChangeType(StripKeyPrefix(value), pi.PropertyType);
                pi.SetValue(this, rawVal, null);
            }
        }

        /// <summary>
        /// String containing the key value
        /// </summary>
        protected string mKey = "";

        /// <summary>
        /// Removes the prefix value from the key value (passed in) that was stored in the database.
        /// </summary>
        /// <param name="key">Key Value String</param>
        /// <returns>String value that represents the Key Value</returns>
        public string StripKeyPrefix(string key) {
            // Drops as many leading characters as the prefix has, without checking that they are
            // the prefix. Throws if the key is shorter than the prefix.
            return key.Substring(this.mKeyPrefixValue.Length);
        }

        #endregion

        #region Get/Set Methods
        /// <summary>
        /// Gets/Sets the IsNew property. 
        /// </summary>
        /// <value>bool value</value>
        /// <remarks>Value indicating if new object</remarks>
        public bool IsNew {

            // If setting IsNew to true, set IsDirty to true (cannot be otherwise)

            get {
                return mIsNew;
            }
            // Setting true also sets IsDirty, which raises ItemIsDirty. Setting false leaves
            // IsDirty alone.
            set {
                this.mIsNew = value;
                if (mIsNew)
                    this.IsDirty = true;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if the object is dirty (has been changed).
        /// </summary>
        /// <value>bool value</value>
        /// <remarks>Value indicating if the object has been changed</remarks>
        public bool IsDirty {
            // Set IsDirty value fires ItemIsDirty if implemented

            get {
                return this.mIsDirty;
            }
            // ItemIsDirty is raised on every set to true, even when the object is already dirty,
            // and before mIsDirty changes.
            set {
                if (value && ItemIsDirty != null) this.ItemIsDirty(this, null);
                mIsDirty = value;
            }
        }

        /// <summary>
        /// Gets or sets the IsLoading property. 
        /// </summary>
        /// <value>bool value</value>
        /// <remarks>Value indicating if the object is loading or not. While loading, changes do not mark the object as dirty</remarks>
        public bool IsLoading {
            get {
                return this.mIsLoading;
            }
            set {
                mIsLoading = value;
            }
        }


        internal string KeyName {
            get {
                return mKeyPropertyName;
            }
        }

        /// <summary>
        /// Gets or sets the value indicating if the object has been marked for deletion
        /// </summary>
        /// <value>bool value</value>
        /// <remarks>Value indicating if the object has been marked for deletion</remarks>

        public bool MarkedDelete {
            // Set MarkedDelete fires both IsDirty and ItemMarkedForDelete events if implemented

            get {
                return this.mMarkedDelete;
            }

            // Unlike IsDirty, this raises ItemIsDirty only on the clean-to-dirty change, then
            // raises ItemMarkedForDelete. Setting false clears the flag but leaves the object
            // dirty.
            set {
                this.mMarkedDelete = value;
                if (this.mMarkedDelete) {
                    if (this.ItemIsDirty != null && !this.mIsDirty)
                        this.ItemIsDirty(this, null);
                    this.mIsDirty = true;
                    if (this.ItemMarkedForDelete != null) {
                        this.ItemMarkedForDelete(this, null);
                    }
                }
            }
        }


        #endregion

        #region Exceptions
        /// <summary>
        /// Exception thrown if the key property name cannot be located in the class
        /// </summary>
        public class KeyPropertyNotFoundException : System.ApplicationException {

            private string mMessage;

            /// <summary>
            /// Constructor of the KeyPropertyNotFoundException class
            /// </summary>
            /// <param name="className">Name of the class sent</param>
            /// <param name="keyPropertyName">Name of the key property that is not found</param>
            public KeyPropertyNotFoundException(string className, string keyPropertyName) {
                // The message is stored here because Message is overridden to return it; the base
                // message is never set.
                this.mMessage = "Key Property (" + keyPropertyName + ") was not found in class (" + className + ").";


            }
            /// <summary>
            /// Constructor of the KeyPropertyNotFoundException class
            /// </summary>
            /// <param name="className">Name of the class sent</param>
            /// <param name="keyPropertyName">Name of the key property that is not found</param>
            /// <param name="inner">Inner exception (if occurs)</param>
            public KeyPropertyNotFoundException(string className, string keyPropertyName, System.Exception inner) {
                // The inner exception is not passed to the base, so InnerException stays null.
                this.mMessage = "Key Property (" + keyPropertyName + ") was not found in class (" + className + ").";
            }

            /// <summary>
            /// Gets the message for the exception
            /// </summary>
            public override string Message {
                get {
                    return this.mMessage;
                }
            }

        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Check if value is different
        /// </summary>
        /// <param name="oldValue">Old value as object</param>
        /// <param name="newValue">New value to check against</param>
        /// <param name="isKeyProperty">Value indicating if the valyue is for the key property (triggering the KeyUpdated event)</param>
        /// <returns>True if the new value is different from the old value</returns>
        /// <seealso cref="KeyUpdatedEventHandler">KeyUpdatedEventHandler</seealso>
        /// <seealso cref="KeyUpdatedEventArgs">KeyUpdatedEventArgs</seealso>
        protected bool CheckIsDifferent(ValueType oldValue, ValueType newValue, bool isKeyProperty = false) {
            // Equals on the boxed values compares by value, so 5 against 5 is no change. While
            // loading, a difference is ignored and false is returned.
            if (!newValue.Equals(oldValue)) {
                if (!mIsLoading) {
                    this.IsDirty = true;
                    if (isKeyProperty)
                        KeyIsDifferent(newValue);
                    return true;
                }

            }
            return false;
        }
        /// <summary>
        /// Check if objects are different
        /// </summary>
        /// <param name="oldValue">Old value of the property</param>
        /// <param name="newValue">New value of the property</param>
        /// <param name="isKeyProperty">Value indicating if the valyue is for the key property (triggering the KeyUpdated event)</param>
        /// <returns>True if new object is different from the old.</returns>
        protected bool CheckIsDifferent(object oldValue, object newValue, bool isKeyProperty = false) {
            // Compared by value, so two equal strings held in separate instances are no change.
            if (!object.Equals(oldValue, newValue)) {
                if (!mIsLoading) {
                    this.IsDirty = true;
                    if (isKeyProperty)
                        KeyIsDifferent(newValue);
                    return true;
                }

            }
            return false;
        }
        /// <summary>
        /// Fired whenever the key property is changed
        /// </summary>
        /// <param name="newValue">New value</param>
        protected virtual void KeyIsDifferent(object newValue) {
            // Store old value of Key prior to updating

            string oldValue = this.mKey;
            this.SetKeyValue(newValue);
            if (oldValue != this.mKey)
                if (this.KeyUpdated != null) {

                    // Retrieve PropertyInfo for Key property in order to send the type in the KeyUpdatedEventArgs

                    PropertyInfo pi = GetPropertyInfo(mKeyPropertyName);
                    KeyUpdated(this, new KeyUpdatedEventArgs(oldValue, mKey, newValue, pi.PropertyType));
                }
        }


        /// <summary>
        /// Sets the key value
        /// </summary>
        /// <param name="rawKeyVal">Raw key value from the property</param>
        private void SetKeyValue(object rawKeyVal) {
            bool isNull = false;
            int intVal = 0;
            // Check for empty escape clause

            if (rawKeyVal == null)
                isNull = true;
            else {

                // Check for zero or null value

                if (System.Int32.TryParse(rawKeyVal.ToString(), out intVal)) {
                    if (intVal == 0)
                        isNull = true;
                    else {
                        // Otherwise concatenate to return the full Key value

                        this.mKey = mKeyPrefixValue + rawKeyVal.ToString();
                    }
                } else {
                    if (Convert.ToString(rawKeyVal).Length == 0)
                        isNull = true;
                    else
                        this.mKey = rawKeyVal.ToString();
                }

            }
            // If the object is new and the key value is empty, generate a new Guid value for the key value

            if (mIsNew & isNull) {
                if (mKey.Length == 0) {
                    this.mKey = System.Guid.NewGuid().ToString();
                }
            } else if (isNull)
                this.mKey = "";


        }

        /// <summary>
        /// Get PropertyInfo for a property name
        /// </summary>
        /// <param name="propertyName">Name of the property to retrieve info for</param>
        /// <returns>PropertyInfo object</returns>
        internal PropertyInfo GetPropertyInfo(string propertyName) {
            // The NullReferenceException catch wraps failures from the reflection lookup in
            // KeyPropertyNotFoundException. A missing property is reported the same way.
            PropertyInfo pi;

            try {
                pi = this.GetType().GetProperty(propertyName);
                if (pi == null) {
                    throw new DBClass.KeyPropertyNotFoundException(this.GetType().ToString(), propertyName);
                }
            } catch (NullReferenceException exc) {
                throw new DBClass.KeyPropertyNotFoundException(this.GetType().ToString(), propertyName, exc);
            }
            return pi;
        }

        /// <summary>
        /// Compares the object's key with the key of another DBClass object
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>Result of comparing this object's key with the key of obj</returns>
        public virtual int CompareTo(object obj) {
            // Null sorts before this object. A non-DBClass argument throws InvalidCastException.
            // Keys compare as strings under the current culture, so "k10" sorts before "k9".
            if (obj == null)
                return 1;
            DBClass dobj = (DBClass)obj;
            return this.Key.CompareTo(dobj.Key);
        }

        #endregion
    }
}
