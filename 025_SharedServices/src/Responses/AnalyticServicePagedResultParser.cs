using System;
using System.Globalization;
using Microsoft.Extensions.Logging;

namespace Shared.Services.Responses
{
    /// <summary>
    /// Builds PagedInfo from a colon-separated paging string: page number, then total pages, then
    /// the size of the last page. Parts that are missing or cannot be parsed count as zero.
    /// </summary>
    public class AnalyticServicePagedResultParser : IAnalyticServicePagedResultParser
    {
        private readonly ILogger<AnalyticServicePagedResultParser> _logger;

        public AnalyticServicePagedResultParser(ILogger<AnalyticServicePagedResultParser> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public PagedInfo Parse(string pagedInfo, int pageNumber, int pageSize)
        {
            return this.Parse(pagedInfo, pageNumber, pageSize, null);
        }

        /// <summary>
        /// A null itemCount means the caller gave none, and only then is the item-count cap
        /// skipped.
        /// </summary>
        private PagedInfo Parse(string pagedInfo, int pageNumber, int pageSize, int? itemCount)
        {
            _logger.LogTrace($"Parsing info '{pagedInfo}' with expected page number '{pageNumber}' and page size '{pageSize}'.");
            
            if (string.IsNullOrEmpty(pagedInfo))
                throw new ArgumentNullException(nameof(pagedInfo));

            // Empty entries are kept, so "::5" yields three parts and 5 is read as the last page
            // size.
            var parts = pagedInfo.Split(new[] { ':' }, StringSplitOptions.None);
            if (!int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedPageNumber))
            {
                // Do not throw exception here.  Not all paged results provide the page number.
                _logger.LogDebug($"Unable to parse page number '{parts[0]}'.");
            }

            var totalPages = 0;
            if (parts.Length > 1)
            {
                // If the service does not return total pages, that is ok.
                if (!int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out totalPages))
                {
                    _logger.LogDebug($"Unable to parse total pages '{parts[1]}'.");
                }
            }
            else
            {
                _logger.LogDebug("No total pages found.");
            }

            var lastPageSize = 0;
            if (parts.Length > 2)
            {
                // If the service has a last full page size, that is OK to be missing.
                if (!int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out lastPageSize))
                {
                    _logger.LogDebug($"Unable to parse last page size '{parts[2]}'.");
                }
            }
            else
            {
                _logger.LogDebug("No last page size found.");
            }

            // A page size of 0 asks for one page that holds every item the caller received, or for
            // none when it received no items.
            if (pageSize == 0 && itemCount != null)
                pageSize = itemCount.Value;

            // Example: page size 20 and 5 total pages gives 100. With no total pages it falls back
            // to the requested page times the page size, so page 3 of size 20 gives 60.
            var total = pageSize * totalPages;
            var result = new PagedInfo
            {
                PageNumber = parsedPageNumber == 0 ? pageNumber : parsedPageNumber,
                PageSize = pageSize,
                Total = total > 0 ? total : pageNumber * pageSize
            };
            
            // A short last page trims the total: 5 pages of 20 with 7 on the last gives 4 * 20 + 7
            // = 87.
            if (totalPages > 0 && lastPageSize > 0 && lastPageSize < pageSize)
            {
                _logger.LogTrace("Last page size is not a full page. Recalculating total size.");
                result.Total = ((totalPages - 1) * pageSize) + lastPageSize;
            }
            // Use the item count if provided and this is the first page and there is no total page count and the
            // calculated total size is greater than item count.
            else if (itemCount != null && totalPages == 0 && parsedPageNumber == 0 && result.Total > itemCount)
            {
                _logger.LogDebug($"Using item count '{itemCount.Value}' for total count.");
                result.Total = itemCount.Value;
            }

            return result;
        }
        

        public PagedInfo Parse(string pagedInfo, int pageNumber, int pageSize, int itemCount)
        {
            return this.Parse(pagedInfo, pageNumber, pageSize, (int?)itemCount);
        }
    }
}
