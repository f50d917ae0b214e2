/*
 * Plain data holder for one blog entry and a list of them; Title and AddedDate feed entry URLs.
 */
using System;
using System.Collections.Generic;

namespace branoRo.DNN.Modules.BlogFriendlyUrlProvider.Entities {
    internal class BlogEntryInfo {
        public int BlogId;
        public int ItemId;
        public string Title;
        public DateTime AddedDate;
    }
    internal class BlogEntryInfoCol : List<BlogEntryInfo> {

    }
}
