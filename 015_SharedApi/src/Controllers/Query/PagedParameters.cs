using Shared.Api.Extensions;
using System;
using System.ComponentModel.DataAnnotations;

namespace Shared.Api.Controllers.Query
{
    /// <summary>
    /// Both bounds are inclusive, so PageSize and Page each accept 1 to 1000. Page defaults to 1,
    /// and a null PageSize is left to the consumer.
    /// </summary>
    public class PagedParameters : IPagedParameters
    {

        /// <summary>  
        /// Defines how many items are returned per each page. Optional; default is 10.  
        /// use with 'Page' parameter
        /// </summary>
        [Range(1, 1000)]
        public int? PageSize { get; set; }

        /// <summary>  
        /// The page number for paged results. Optional; default is 1.  
        /// use with 'PageSize' parameter
        /// </summary>
        [Range(1, 1000)]
        public int Page { set; get; } = 1;
    }
}
