/*
 * A serializable holder for five URL-building options, with Clone to copy them into a new
 * instance.
 */
using System;

namespace branoRo.DNN.Modules.UrlMaster
{
	
	[Serializable()]
	public class FriendlyUrlOptions
	{
		public string PunctuationReplacement;
		public string SpaceEncoding;
		public int MaxUrlPathLength;
		public bool ConvertDiacriticChars;
		public string PageExtension;

		/// <summary>
		/// Copies field by field, so the returned instance can be changed without touching this
		/// one.
		/// </summary>
		public FriendlyUrlOptions Clone()
		{
			FriendlyUrlOptions newOptions = new FriendlyUrlOptions();
			newOptions.PunctuationReplacement = PunctuationReplacement;
			newOptions.SpaceEncoding = SpaceEncoding;
			newOptions.MaxUrlPathLength = MaxUrlPathLength;
			newOptions.ConvertDiacriticChars = ConvertDiacriticChars;
			newOptions.PageExtension = PageExtension;

			return newOptions;
		}
	}
}
