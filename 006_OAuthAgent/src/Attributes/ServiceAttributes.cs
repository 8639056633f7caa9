using System;

namespace OAuthAgent
{
    /// <summary>
    /// Marks a client factory parameter with the API it calls (the named HTTP client).
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class ApiServiceAttribute(string name) : Attribute
    {
        public string Name { get; } = name;
    }

    /// <summary>
    /// Marks an options parameter that is read from the application's settings.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class AppOptionAttribute : Attribute
    {
    }
}
