/*
 * Plain data holder for a blog and a list type; the name fields feed blog URL paths.
 */
using System.Collections.Generic;

namespace branoRo.DNN.Modules.BlogFriendlyUrlProvider.Entities {
    internal class BlogInfo {
        public int BlogId;
        public string Title;
        public string Username;
        public string DisplayName;
    }
    internal class BlogInfoCol : List<BlogInfo> {

    }
}
