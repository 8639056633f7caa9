using Core.Api.Controllers.Query;
using System;
using System.ComponentModel.DataAnnotations;

namespace Shared.Api.Controllers.Query
{
    /// <summary>
    /// Paging limits are wider here than in the other parameter types: PageSize 1 to 20000, Page 1
    /// to 10000, with Page defaulting to 1. Active is a plain bool, so an omitted value binds as
    /// false and cannot be told from an explicit false. Groups, SearchQuery and Filter have no
    /// validation attributes.
    /// </summary>
    public class SystemParameters : IPagedParameters, ISearchParameters, IFilterParameters
    {
        /// <summary>  
        /// Defines how many items are returned per each page. Optional; default is 10.  
        /// use with 'Page' parameter
        /// </summary>
        [Range(1, 20000)]
        public int? PageSize { get; set; }

        /// <summary>  
        /// The page number for paged results. Optional; default is 1.  
        /// use with 'PageSize' parameter
        /// </summary>
        [Range(1, 10000)]
        public  int Page { set; get; } = 1;

        /// <summary>
        /// Matches the 'name' or 'aliases' properties.
        /// </summary>
        public string SearchQuery { get; set; }

        /// <summary>
        /// General search string.  This string can contain operators, for example:
        /// 'name=PaymentGateway and state=OK' or 'name=BizTalk and state=Critical and lastDataUpdate > 152074958307'.  
        /// Where = means equal to. Multiple values in a field can be separated with the vertical pipe character ("|"),
        /// or you can specify more criteria for a field, (and/or) for shared API SystemParameters are:
        /// Name, Aliases, Groups, State, Kind, and LastDataUpdate and HealthScore.
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// Name of groups that systems must belong to in order to be included. Multiple values can be separated with the comma character ("")
        /// </summary>
        public string Groups { get; set; }

        /// <summary>
        /// Specifies whether to retrieve only active systems or not.
        /// </summary>
        public bool Active { get; set; }
    }
}
