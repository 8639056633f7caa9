/*
 * Entity Framework context with no entity types, used to create the database.
 */
using Microsoft.EntityFrameworkCore;

namespace Extensions.Hangfire;

public class HangfireContext : DbContext
{
    public HangfireContext(DbContextOptions<HangfireContext> options) : base(options)
    {
    }
}
