/*
 * Plain data holder for a category and a list type; its Slug or CatId becomes the URL.
 */
using System.Collections.Generic;

namespace branoRo.DNN.Modules.BlogFriendlyUrlProvider.Entities {
    internal class CategoryInfo {
        public int CatId;
        public string Category;
        public string Slug;
        public int ParentId;
    }
    internal class CategoryInfoCol : List<CategoryInfo> {

    }
}
