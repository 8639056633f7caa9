namespace Shared.Api.Controllers.Query
{
    /// <summary>
    /// PageSize is nullable so an omitted value can be told apart from a supplied one. Page is not
    /// nullable, so implementers give it a default.
    /// </summary>
    public interface IPagedParameters
    {
        ///<summary>  
        /// Defines how many items are returned per each page. Optional; default is 10.  
        /// use with 'Page' parameter
        ///</summary>
        int? PageSize { get; set; }

        ///<summary>  
        /// The page number for paged results. Optional; default is 1.  
        /// use with 'PageSize' parameter
        ///</summary>
        int Page { get; set; }
    }
}
