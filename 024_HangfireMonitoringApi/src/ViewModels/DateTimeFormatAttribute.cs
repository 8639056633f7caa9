using System;

namespace Hangfire.Monitoring.Api.ViewModels
{
    /// <summary>
    /// Marks a time given as milliseconds since the Unix epoch.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DateTimeFormatAttribute : Attribute
    {
    }
}
