/*
 * A list of module URL providers that also keeps two lookup indexes, one by tab id and one by
 * portal id, built from each provider's TabIds and PortalIds. The hiding Add, Insert, Remove and
 * RemoveAt change the list and then call IndexTabs so the indexes follow it. The Find methods read
 * only the indexes, and Timestamp records when the collection was created.
 */
using System;
using System.Collections.Generic;

namespace branoRo.DNN.Modules.UrlMaster
{
	[Serializable()]
	public class ModuleFriendlyUrlProviderCol:List<ModuleFriendlyUrlProvider>
	{
		/// <summary>
		/// Maps a tab id to the providers that list it; a key stays, possibly with an empty list,
		/// after its providers are removed.
		/// </summary>
		Dictionary<int, List<ModuleFriendlyUrlProvider>> _tabSpecificProviders;
		Dictionary<int, List<ModuleFriendlyUrlProvider>> _portalSpecificProviders;
		DateTime _timestamp;

		public ModuleFriendlyUrlProviderCol()
			: base()
		{
			_tabSpecificProviders = new Dictionary<int, List<ModuleFriendlyUrlProvider>>();
			_portalSpecificProviders = new Dictionary<int, List<ModuleFriendlyUrlProvider>>();
			_timestamp = DateTime.Now;
		}

		public DateTime Timestamp
		{
			get { return _timestamp; }
		}

		/// <summary>
		/// Returns the indexed list itself, not a copy, so changing it changes the index; an
		/// unknown id gives a new empty list.
		/// </summary>
		public List<ModuleFriendlyUrlProvider> FindByTabId(int tabId)
		{
			List<ModuleFriendlyUrlProvider> results = new List<ModuleFriendlyUrlProvider>();
			if (_tabSpecificProviders.ContainsKey(tabId))
			{
				results = _tabSpecificProviders[tabId];
			}

			return results;
		}
		public List<ModuleFriendlyUrlProvider> FindByPortalId(int portalId)
		{
			List<ModuleFriendlyUrlProvider> results = new List<ModuleFriendlyUrlProvider>();
			if (_portalSpecificProviders.ContainsKey(portalId))
			{
				results = _portalSpecificProviders[portalId];
			}

			return results;
		}


		/// <summary>
		/// These members hide rather than override List methods, so calls made through a
		/// List&lt;ModuleFriendlyUrlProvider&gt; reference, or AddRange and similar, leave the
		/// indexes unchanged.
		/// </summary>
		public new void Add(ModuleFriendlyUrlProvider provider)
		{
			base.Add(provider);

			IndexTabs(provider,true);
		}

		public new void Insert(int index, ModuleFriendlyUrlProvider provider)
		{
			base.Insert(index, provider);
			IndexTabs(provider,true);
		}

		public new void Remove(ModuleFriendlyUrlProvider provider)
		{
			base.Remove(provider);
			IndexTabs(provider,false);
		}

		public new void RemoveAt(int index)
		{
			// The provider is read first because after removal the index no longer points at it.
			ModuleFriendlyUrlProvider removedProvider = base[index];
			IndexTabs(removedProvider,false);
			base.RemoveAt(index);
		}

		public void Dispose()
		{
			_tabSpecificProviders = null;
		}

		/// <summary>
		/// When adding, a provider goes under each of its ids at most once, so adding it twice
		/// still leaves one entry per id; when removing, ids with no key are skipped.
		/// </summary>
		private void IndexTabs(ModuleFriendlyUrlProvider item, bool adding)
		{
			foreach (int tabId in item.TabIds)
			{
				if (_tabSpecificProviders.ContainsKey(tabId))
				{
					List<ModuleFriendlyUrlProvider> providers = _tabSpecificProviders[tabId];
					if (adding)
					{
						if (!providers.Contains(item))
						{
							providers.Add(item);
						}
					}
					else
					{
						if (providers.Contains(item))
						{
							providers.Remove(item);
						}
					}
				}
				else if (adding)
				{
					List<ModuleFriendlyUrlProvider> providers = new List<ModuleFriendlyUrlProvider>();
					providers.Add(item);
					_tabSpecificProviders.Add(tabId, providers);
				}
			}
			foreach (int portalId in item.PortalIds)
			{
				if (_portalSpecificProviders.ContainsKey(portalId))
				{
					List<ModuleFriendlyUrlProvider> providers = _portalSpecificProviders[portalId];
					if (adding)
					{
						if (!providers.Contains(item))
						{
							providers.Add(item);
						}
					}
					else
					{
						if (providers.Contains(item))
						{
							providers.Remove(item);
						}
					}
				}
				else if (adding)
				{
					List<ModuleFriendlyUrlProvider> providers = new List<ModuleFriendlyUrlProvider>();
					providers.Add(item);
					_portalSpecificProviders.Add(portalId, providers);
				}
			}
		}
	}
}
