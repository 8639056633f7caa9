/*
 * Takes a total item count and the requested paging constraints, and returns the constraints to
 * use.
 */
namespace Core.Paging;

public interface IPagingValidator
{
    PagingConstraints Validate(long totalCount, PagingConstraints constraints);
}
