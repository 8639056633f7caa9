/*
 * Sort order, where Ascending is zero and so the default value.
 */
namespace Core.Sorting;

public enum SortDirection 
{
    Ascending,
    Descending
}
