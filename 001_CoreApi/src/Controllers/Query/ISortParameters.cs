/*
 * Declares a Sort string for query parameter objects that accept sorting.
 */
namespace Core.Api.Controllers.Query
{
    public interface ISortParameters
    {
        string Sort { get; set; }
    }
}
