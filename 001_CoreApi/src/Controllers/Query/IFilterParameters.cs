/*
 * Declares a Filter string for query parameter objects that accept filtering.
 */
namespace Core.Api.Controllers.Query
{
    public interface IFilterParameters
    {
        string Filter { get; set; }
    }
}
