/*
 * Plain data holder for one tag's id, text and slug, plus a list of them.
 */
using System;
using System.Collections.Generic;

namespace branoRo.DNN.Modules.BlogFriendlyUrlProvider.Entities
{
	internal class TagInfo
	{
		public Int32 TagId;
		public string Tag;
		public string Slug;
	}

	internal class TagInfoCol : List<TagInfo>
	{
	}
}
