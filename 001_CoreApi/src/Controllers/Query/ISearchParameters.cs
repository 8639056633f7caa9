/*
 * Declares a SearchQuery string for query parameter objects that accept searching.
 */
namespace Core.Api.Controllers.Query
{
    public interface ISearchParameters
    {
        string SearchQuery { get; set; }
    }
}
