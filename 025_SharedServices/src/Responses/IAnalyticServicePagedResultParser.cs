namespace Shared.Services.Responses;

/// <summary>
/// Builds the response paging block from the analytic service's paged info text and the caller's
/// page number and size.
/// </summary>
public interface IAnalyticServicePagedResultParser
{
    /// <summary>
    ///     Determines pagination info from the pagedInfo string and outputs
    ///     the other information passed to it
    /// 
    /// </summary>
    /// <param name="pagedInfo">The (out) pagination information from the APS Response </param>
    /// <param name="pageNumber"> The requested page number through the API</param>
    /// <param name="pageSize">The requested page size or 0 to determine the min page size from the pagedInfo text (the max) so that the number of pages is 1 (or 0 if itemCount is 0)""</param>
    /// <param name="itemCount"> The response from APS.. </param>
    /// <remarks>
    ///     When not passed a pageSize, try to ensure that APS threshold of 20K responses is not exceeded.  We do this by setting
    ///     the returned page size to ensure it contains the number of pages in the itemCount.  So for a 200K item request, we'll
    ///     return a pagesize of 200K and a pageCount of 1.
    ///
    ///     Conversely, the APS textPageSize may be an order of magnitude larger than what we pass to the api. e.g., passing
    ///     pageSize=500, textPageSize=278K results in only 2 batches of 500 being processed, and we lose any benefit of the API/APS
    ///     limiting the response..
    ///     
    /// </remarks>
    /// <returns>Information for the "paging" property of the response </returns>
    PagedInfo Parse(string pagedInfo, int pageNumber, int pageSize, int itemCount);

    /// <summary>
    /// Overload without an item count; the pageSize 0 sizing described above needs an item count.
    /// </summary>
    PagedInfo Parse(string pagedInfo, int pageNumber, int pageSize);
}
