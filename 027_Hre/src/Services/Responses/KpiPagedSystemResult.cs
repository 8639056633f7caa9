/*
 * One page of analytic rows plus total, page number and page size, which the service copies onto
 * the PagedList it builds.
 */
namespace Hre.Services.Responses
{
    using System.Collections.Generic;

    public class KpiPagedSystemResult<T>
    {
        public long Total { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public IList<T> Values { get; set; }
    }
}
