using System;

namespace branoRo.DNN.Modules.UrlMaster.Entities
{
    /// <summary>
    /// One page of a list: the page asked for and its size; the data provider fills the totals.
    /// </summary>
    [Serializable()]
    public class PagingInfo
    {
        public PagingInfo(int pageNumber, int pageSize)
        {
            PageNumber = pageNumber;
            PageSize = pageSize;
        }

        public int PageNumber { get; private set; }
        public int PageSize { get; private set; }
        public int TotalRows { get; set; }

        public int TotalPages
        {
            get { return PageSize <= 0 ? 1 : (TotalRows + PageSize - 1) / PageSize; }
        }
    }
}
