using Core.Api.Controllers.Query;
using System;
using System.ComponentModel.DataAnnotations;

namespace Shared.Api.Controllers.Query
{
    /// <summary>
    /// Same paging limits as PagedParameters, 1 to 1000 each with Page defaulting to 1, but without
    /// Step or Event. SearchQuery and Filter have no validation attributes, so any string binds,
    /// and they are parsed wherever they are used.
    /// </summary>
    public class SystemGroupParameters : IPagedParameters, ISearchParameters, IFilterParameters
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
        /// Matches the 'name' property.
        /// </summary>
        public string SearchQuery { get; set; }

        /// <summary>
        /// General search string.  This string can contain operators, for example:
        /// 'name=PaymentGateway and state=OK' or 'name=BizTalk and state=Critical and lastDataUpdate > 152074958307'.  
        /// Where = means equal to. Multiple values in a field can be separated with the vertical pipe character ("|"),
        /// or you can specify more criteria for a field, (and/or) for shared API SystemGroupParameters are:
        /// Name, State, Kind.
        /// </summary>
        public string Filter { get; set; }
    }
}
