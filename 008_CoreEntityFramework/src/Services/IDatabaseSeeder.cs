/*
 * Exposes the registered seeders and a call that populates the database.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Core.EntityFramework.Services;

public interface IDatabaseSeeder
{
    IEnumerable<IContextSeeder> Seeders { get; }

    Task PopulateDatabaseAsync();
}
