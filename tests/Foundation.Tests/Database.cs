namespace Foundation.Tests;

/// <summary>
/// The PostgreSQL database that .ci/run creates on this machine.
/// </summary>
internal static class Database
{
    public static readonly string ConnectionString =
        Environment.GetEnvironmentVariable("MIDENO_TEST_DB")
        ?? "Host=localhost;Port=5432;Database=mideno_tests;Username=mideno;Password=mideno";
}
