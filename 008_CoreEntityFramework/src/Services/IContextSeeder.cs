/*
 * Seeds data given the database's most recently recorded version.
 */
using System;
using System.Threading.Tasks;

namespace Core.EntityFramework.Services;

public interface IContextSeeder
{
    Task SeedDataAsync(Version currentVersion);
}
