/*
 * Declares a settable database schema name for context options.
 */
namespace Core.EntityFramework.Configuration;

public interface IDbContextOptions
{
    string Schema { get; set; }
}
