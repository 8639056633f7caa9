/*
 * Rejects a string, or any string item of a collection, when one of the regex patterns in
 * SanitizeOptions.RegexMask matches it. The overload that takes a ValidationContext loads options
 * and a logger from the service provider under a lock, then lets the base class call
 * IsValid(object). The matches found are kept in _matches so FormatErrorMessage can log them.
 * Options, logger and matches are instance state shared by these calls.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using Core.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace Core.Attributes;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public class SanitizeAttribute : ValidationAttribute
{

    private ILogger<SanitizeAttribute> _logger = NullLogger<SanitizeAttribute>.Instance;
    private List<Match>? _matches;
    private SanitizeOptions? _options;
    private readonly object _sync = new();

    public override bool RequiresValidationContext => true;

    protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
    {
        lock (_sync)
        {
            // If IOptionsSnapshot is not registered, _options is null, and IsValid(object) then
            // accepts every value.
            _options = validationContext.GetService<IOptionsSnapshot<SanitizeOptions>>()?.Value;
            _logger = validationContext.GetService<ILogger<SanitizeAttribute>>() ?? NullLogger<SanitizeAttribute>.Instance;
            return base.IsValid(value, validationContext);
        }
    }

    public override bool IsValid(object? value)
    {

        // Validation passes when there is no value, no options, or Sanitize is false.
        if (value == null || _options is not { Sanitize: true })
        {
            return true;
        }

        if (value is string str)
        {

            _matches = ValidateString(str);
            
            return !_matches.Any();
        }

        if (value is IEnumerable enumerable)
        {
            
            // Reset on each call. Only string items are checked; other items are ignored.
            _matches = [];

            foreach (var item in enumerable)
            {
                if (item is string txt)
                {
                    var matches = ValidateString(txt);
                    
                    if (matches.Any())
                    {
                        _matches.AddRange(matches);
                    }

                }
            }

            return !_matches.Any();
        }

        // Values that are neither strings nor collections always pass.
        return true;
    }

    private List<Match> ValidateString(string value)
    {

        // A ConcurrentBag is used because the Parallel.ForEach workers add to it from several
        // threads.
        ConcurrentBag<MatchCollection> resultMatches = [];

        Parallel.ForEach(_options!.RegexMask, (x) =>
        {
            try
            {
                // A malformed pattern throws here and is only logged. If every pattern is
                // malformed, the input passes.
                var regex = new Regex(x, RegexOptions.IgnoreCase);
                var matches = regex.Matches(value);
                if (matches.Any())
                {
                    resultMatches.Add(matches);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Invalid regex '{regex}'.  Skipping....", x);
            }
        });

        // Matches at the same index are counted once. For example, patterns "<script" and "<" both
        // matching at index 0 give one entry, and which one is kept depends on bag order.
        return resultMatches.SelectMany(x => x).DistinctBy(x => x.Index).ToList();
    }

    public override string FormatErrorMessage(string name)
    {
        if (_matches != null && _matches.Any())
        {
            _logger.LogTrace("The field {name} contains invalid input: {value}.", name, string.Join(", ", _matches.Select(x => x.Value)));
        }

        // The caller only sees this generic text. The matched input appears only in the trace log.
        return "Provided input is not valid.";
    }

}
