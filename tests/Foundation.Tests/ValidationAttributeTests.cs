/*
 * Validates small model classes carrying the library's data-annotation attributes through
 * Validator.TryValidateObject and compares the error messages produced. Failures validates every
 * property and returns the messages in order. ValueRules also passes a service provider with
 * SanitizeOptions, which the Sanitize check depends on. Each test pairs a model that passes with
 * models that break each rule.
 */
using System.ComponentModel.DataAnnotations;
using Core.Attributes;
using Core.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using MaxLengthAttribute = Core.Attributes.MaxLengthAttribute;
using MinLengthAttribute = Core.Attributes.MinLengthAttribute;

namespace Foundation.Tests;

public class ValidationAttributeTests
{
    private static string[] Failures(object model, IServiceProvider services = null)
    {
        var results = new List<ValidationResult>();
        // The final true validates all attributes rather than only Required ones; without it most
        // rules here would be skipped.
        Validator.TryValidateObject(model, new ValidationContext(model, services, null), results, true);
        return results.Select(x => x.ErrorMessage).ToArray();
    }

    private class Range
    {
        [GreaterThan(nameof(Start))] public long? End { get; set; }
        [GreaterThanEqualTo(nameof(Start))] public long? Until { get; set; }
        public long? Start { get; set; }
    }

    [Fact]
    public void ComparisonRules()
    {
        // End 6 above Start 5 passes the strict rule and Until 5 equal to Start 5 passes the
        // inclusive one; End 5 and Until 4 then fail both.
        Assert.Empty(Failures(new Range { Start = 5, End = 6, Until = 5 }));
        Assert.Equal(["'End' is not greater than 'Start'.", "'Until' is not greater than or equal to 'Start'."],
            Failures(new Range { Start = 5, End = 5, Until = 4 }));
        // Without the other value there is nothing to compare with.
        Assert.Equal(2, Failures(new Range { End = 1, Until = 1 }).Length);
    }

    private class Request
    {
        [NotEmpty] public string Name { get; set; } = "x";
        [RequiredUnlessPropertySet(nameof(Group))] public string System { get; set; }
        public string Group { get; set; }
        [NotWith(nameof(Group))] public string Filter { get; set; }
        [NotSupported] public int Legacy { get; set; }
    }

    [Fact]
    public void PresenceRules()
    {
        Assert.Empty(Failures(new Request { System = "s" }));
        Assert.Empty(Failures(new Request { Group = "g" }));
        // Name defaults to x, so only cases that clear it trip NotEmpty; with Group and System
        // both unset, System is reported as required.
        Assert.Equal(["The field Name is invalid.", "Property is required unless 'Group' is specified."],
            Failures(new Request { Name = "" }));
        // Filter together with Group breaks NotWith, and Legacy set to 1 breaks NotSupported,
        // while the earlier cases show 0 passes; System is not required here because Group is set.
        Assert.Equal(["Property Filter cannot be combined with properties [Group].", "Property Legacy is not supported."],
            Failures(new Request { Group = "g", Filter = "f", Legacy = 1 }));
    }

    private class Lists
    {
        /// <summary>
        /// The defaults satisfy every rule, so each case changes only the values it means to break.
        /// </summary>
        [MinLength(2), MaxLength(3)] public List<int> Items { get; set; } = [1, 2];
        [ItemsNotNull] public string[] Names { get; set; } = ["a"];
        [MaxLength(3)] public string Code { get; set; } = "abc";
    }

    [Fact]
    public void LengthRules()
    {
        Assert.Empty(Failures(new Lists()));
        // One item is below MinLength 2, and a blank string fails ItemsNotNull just as a null
        // would.
        Assert.Equal(["The field Items must have a minimum length of '2'.", "The field Names is invalid."],
            Failures(new Lists { Items = [1], Names = ["a", " "] }));
        // The same MaxLength limit yields one message for a list and another for a string.
        Assert.Equal(["The field Items must have a maximum length of '3'.",
                "The field Code must be a string or array type with a maximum length of '3'."],
            Failures(new Lists { Items = [1, 2, 3, 4], Code = "abcd" }));
    }

    private enum Color { Red, Green }

    private class Choice
    {
        /// <summary>
        /// The defaults pass, and the cast value 7 is not a Color member.
        /// </summary>
        [IsDefined(typeof(Color))] public Color? Color { get; set; } = ValidationAttributeTests.Color.Red;
        [ValidValues("day", "week", MultipleValues = true)] public string Periods { get; set; }
        [ValidValues(5, 10)] public int Size { get; set; } = 5;
        [Sanitize] public string Comment { get; set; }
    }

    [Fact]
    public void ValueRules()
    {
        var services = new ServiceCollection().AddLogging().Configure<SanitizeOptions>(_ => { }).BuildServiceProvider();
        // 'Day,week' passes, so with MultipleValues each comma-separated part is matched and case
        // is ignored; in 'day,year' the second part fails.
        Assert.Empty(Failures(new Choice { Periods = "Day,week", Comment = "selected items" }, services));
        // Size 6 is outside the allowed 5 and 10, and the script tag is refused by Sanitize
        // because options are registered.
        Assert.Equal(["The field Color must be one of the following values: Red, Green.", "The field Periods is invalid.",
                "The field Size is invalid.", "Provided input is not valid."],
            Failures(new Choice { Color = (Color)7, Periods = "day,year", Size = 6, Comment = "<script>" }, services));
        // Without sanitizing options every text passes.
        Assert.Empty(Failures(new Choice { Comment = "<script>" }));
    }
}
