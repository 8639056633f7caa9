/*
 * Checks the filtering, sorting and paging helpers together on an in-memory list, the argument
 * checks of their constructors, and how a Result carries one or several failure exceptions.
 * AgeFilter supplies a fixed predicate through IFilteringConstraints; the query is filtered and
 * ordered, the paging validator adjusts the requested page to the row count, and PagedList wraps
 * the sliced rows with the totals.
 */
using System.Linq.Expressions;
using Core;
using Core.Exceptions;
using Core.Extensions;
using Core.Filtering;
using Core.Paging;
using Core.Sorting;
using Xunit;

namespace Foundation.Tests;

public class ConstraintsTests
{
    private record Person(string Name, int Age);

    private class AgeFilter(int minimum) : IFilteringConstraints
    {
        /// <summary>
        /// The Person predicate is cast through object to the generic type, so the cast succeeds
        /// only when T is Person.
        /// </summary>
        public Expression<Func<T, bool>> Compile<T>() =>
            (Expression<Func<T, bool>>)(object)(Expression<Func<Person, bool>>)(x => x.Age >= minimum);

        public void And<T>(Expression<Func<T, bool>> expression) => throw new NotSupportedException();

        public void Or<T>(Expression<Func<T, bool>> expression) => throw new NotSupportedException();
    }

    private static readonly Person[] People =
    [
        new("Ann", 30), new("Bob", 25), new("Cid", 30), new("Dee", 41), new("Eve", 19)
    ];

    [Fact]
    public void FilterSortAndPageAQuery()
    {
        // '-Age, Name' sorts by age descending and then by name: the filter at 20 drops the
        // 19-year-old, leaving ages 41, 30, 30 and 25, and the two aged 30 are ordered by name.
        var query = People.AsQueryable()
            .Where(new AgeFilter(20))
            .OrderBy(new SortingConstraints("-Age, Name"));

        // Page 5 of size 3 over 4 rows is out of range; the validator is expected to return the
        // last page, 2, so Skip(3).Take(3) yields only the fourth row.
        var paging = new DefaultPagingValidator().Validate(query.Count(), new PagingConstraints(5, 3));
        var page = new PagedList<Person>(
            query.Skip((paging.PageNumber - 1) * paging.PageSize).Take(paging.PageSize), query.Count(), paging);

        // Four people pass the filter; page 5 of size 3 is moved back to the last page.
        Assert.Equal(["Bob"], page.Select(x => x.Name));
        Assert.Equal((2, 2, 4L), (page.Page, page.TotalPages, page.Total));
        Assert.False(page.HasNextPage);
        Assert.Equal(["Dee", "Ann", "Cid", "Bob"], query.Select(x => x.Name));
    }

    [Fact]
    public void ConstraintErrors()
    {
        Assert.Throws<ArgumentOutOfRangeException>(() => new PagingConstraints(0));
        Assert.Throws<ArgumentOutOfRangeException>(() => new PagingConstraints(1, 0));
        Assert.Throws<ArgumentNullException>(() => new SortingConstraints(""));
        Assert.Throws<ArgumentException>(() => People.AsQueryable().OrderBy(new SortingConstraints("Height")).ToList());
        // PagedList is expected to refuse a total of 2 when it is given all five people with
        // default paging.
        Assert.Throws<ArgumentOutOfRangeException>(() => new PagedList<Person>(People, 2, new PagingConstraints()));
    }

    [Fact]
    public void ResultsCarryTheirFailures()
    {
        var notFound = Result.Failure(new NotFoundException("gone"));
        Assert.True(notFound.IsNotFoundFailure());
        Assert.False(notFound.IsAlreadyExistsFailure());
        Assert.Equal("gone", Assert.Throws<NotFoundException>(notFound.ThrowOnFailure).Message);

        var both = Result.Failure(new NotFoundException("a"), new AlreadyExistsException("b"));
        // With two failures, Exception returns an AggregateException rather than either one, and
        // ToString lists the messages in the order given.
        Assert.IsType<AggregateException>(both.Exception());
        Assert.Equal("Failed : a, b", both.ToString());

        Assert.Null(Result.Success.Exception());
        // A failure created without exceptions still reports one with a fixed message.
        Assert.Equal("Unknown failure.", Result.Failure().Exception()!.Message);
    }
}
