using Core.Api.Controllers.Query;
using Shared.Api.Extensions;
using System;
using System.ComponentModel.DataAnnotations;

namespace Shared.Api.Controllers.Query
{
    /// <summary>
    /// Adds paging and search to the Step and Event of ValidationParameters. Page and PageSize
    /// accept 1 to 1000 inclusive, and Page defaults to 1. SearchQuery and Filter have no
    /// validation attributes.
    /// </summary>
    public class PagedValidationParameters : ValidationParameters, IPagedParameters, ISearchParameters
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

        /// <summary>
        /// Matches the 'name' or 'aliases' properties.
        /// </summary>
        public string SearchQuery { get; set; }

        /// <summary>
        /// General search string.  This string can contain operators, for example:
        /// 'name=PaymentGateway and state=OK' or 'name=BizTalk and state=Critical and lastDataUpdate > 152074958307'.  
        /// Where = means equal to.
        /// </summary>
        public string Filter { get; set; }
    }
}
