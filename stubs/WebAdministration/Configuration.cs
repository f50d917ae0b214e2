// Stand-in for IIS's Microsoft.Web.Administration (not served by any registry here): the
// configuration element, section and collection bases that ModulesSection builds on, holding
// their attributes and child elements in memory.
namespace Microsoft.Web.Administration
{
    using System;
    using System.Collections.Generic;

    public class ConfigurationElement
    {
        private readonly Dictionary<string, object> _attributes = new Dictionary<string, object>();
        private readonly Dictionary<Type, ConfigurationElement> _collections = new Dictionary<Type, ConfigurationElement>();

        /// <summary>
        /// An attribute's value, or null when it has not been set.
        /// </summary>
        public object this[string attributeName]
        {
            get
            {
                object value;
                return _attributes.TryGetValue(attributeName, out value) ? value : null;
            }
            set { _attributes[attributeName] = value; }
        }

        /// <summary>
        /// The child collection of the given type, made on first use and kept.
        /// </summary>
        public ConfigurationElement GetCollection(Type collectionType)
        {
            ConfigurationElement collection;
            if (!_collections.TryGetValue(collectionType, out collection))
            {
                collection = (ConfigurationElement)Activator.CreateInstance(collectionType);
                _collections.Add(collectionType, collection);
            }
            return collection;
        }
    }

    public class ConfigurationSection : ConfigurationElement
    {
    }

    public abstract class ConfigurationElementCollectionBase<T> : ConfigurationElement where T : ConfigurationElement
    {
        private readonly List<T> _items = new List<T>();

        public int Count
        {
            get { return _items.Count; }
        }

        public T this[int index]
        {
            get { return _items[index]; }
        }

        public T CreateElement()
        {
            return CreateNewElement("add");
        }

        public T Add(T element)
        {
            _items.Add(element);
            return element;
        }

        public void Remove(T element)
        {
            _items.Remove(element);
        }

        protected abstract T CreateNewElement(string elementTagName);
    }
}
