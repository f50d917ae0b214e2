/*
 * Gives typed access to the IIS system.webServer/modules configuration section through
 * Microsoft.Web.Administration. The section exposes its two boolean attributes and its module
 * list. Each list entry wraps the name, type and preCondition attributes of one element, and the
 * collection adds, finds and removes entries by name.
 */
namespace branoRo.DNN.Modules.UrlMaster.Entities
{
	using System;
	using Microsoft.Web.Administration;

	public class ModulesSection : ConfigurationSection
	{
		/// <summary>
		/// Configuration path of the section this class maps.
		/// </summary>
		public static string SectionName = "system.webServer/modules";
        public ModulesSection()
        {
        }

        public bool RunAllManagedModulesForAllRequests {
            get {
                // Attribute values are read and written through the base indexer by their
                // configuration names.
                return (bool)this["runAllManagedModulesForAllRequests"];
            }
            set {
                this["runAllManagedModulesForAllRequests"] = value;
            }
        }

        public bool RunManagedModulesForWebDavRequests {
            get {
                return (bool)this["runManagedModulesForWebDavRequests"];
            }
            set {
                this["runManagedModulesForWebDavRequests"] = value;
            }
        }

        public ModulesCollection Modules {
            get {
                // GetCollection builds the typed collection over the section's child elements.
                return (ModulesCollection)GetCollection(typeof(ModulesCollection));
            }
        }

    }

    // Modules/Add
    public class ModulesCollectionElement : ConfigurationElement

	{
		
        public ModulesCollectionElement()
        {
        }

		public string Name 
		{
			get 
			{
				return (string)this["name"];
			}

			set 
			{
				this["name"] = value;
			}
		}

		public string Type
		{
			get 
			{
				return (string)this["type"];
			}
			
			set 
			{
				this["type"] = value;
			}
		}	

		public string PreCondition
		{
			get 
			{
				return (string)this["preCondition"];
			}
			
			set 
			{
				this["preCondition"] = value;
			}
		}	

        
	}

	// Modules
    public class ModulesCollection : ConfigurationElementCollectionBase<ModulesCollectionElement>
    {
		
        public ModulesCollection()
        {
        }
 
        public ModulesCollectionElement this[string name]
        {
            get {
                // Searches linearly and returns the first element with a matching name, or null
                // when none matches.
                for (int i = 0; i < this.Count; i++) {
                    ModulesCollectionElement element = this[i];
                    if (element.Name == name) {
                        return element;
                    }
                }
                return null;
            }
        }

        public ModulesCollectionElement Add(string name, string type, string preCondition)
        {
            // The element is filled before it is added, and the element returned by the base Add
            // is handed back.
            ModulesCollectionElement element = this.CreateElement();
            element.Name = name;
            element.Type = type;
			element.PreCondition = preCondition;

            return this.Add(element);
        }

        protected override ModulesCollectionElement CreateNewElement(string elementTagName)
        {
            // Every child tag maps to the same element type.
            return new ModulesCollectionElement();
        }

        public void Remove(string name)
        {
            this.Remove(this[name]);
        }



    }

}
