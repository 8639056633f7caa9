/*
 * Extends the Entity Framework Core Identity role store over `IdentityContext` with a query that
 * combines an optional filter, optional ordering and caller-chosen includes. Claims are always
 * eager-loaded on that query. Lookups by id and by normalized name also load claims and users. The
 * all-roles listing returns untracked roles with claims only.
 */
using System.Linq.Expressions;
using Identity.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace Identity.EntityFramework.Stores;

public class RoleStore : RoleStore<Role>, Identity.Stores.IRoleStore<Role>
{
    public RoleStore(IdentityContext context, IdentityErrorDescriber? describer = null)
        : base(context, describer)
    {

    }

    public Task<IList<Role>> FindAsync(Expression<Func<Role, bool>>? filter = null,
        Expression<Func<Role, object>>? orderBy = null, params Expression<Func<Role, object>>[] includes)
    {
        // Calls the overload below with a default token, so this query cannot be cancelled.
        return FindAsync(default, filter, orderBy, includes);
    }

    public async Task<IList<Role>> FindAsync(CancellationToken cancellationToken, Expression<Func<Role, bool>>? filter = null,
        Expression<Func<Role, object>>? orderBy = null, params Expression<Func<Role, object>>[] includes)
    {
        // Claims are added to every query. `Union` compares expressions by reference, so a
        // caller's own `x => x.Claims` stays in the list as a second `Include` of the same
        // navigation.
        var eagerLoads = new[] { (Expression<Func<Role, object>>)(x => x.Claims) };

        cancellationToken.ThrowIfCancellationRequested();

        ThrowIfDisposed();
        IQueryable<Role> result = Roles;
        if (filter != null)
            result = result.Where(filter);

        // Chains one `Include` per expression onto the filtered query. For example, includes of `{
        // x => x.Users }` yield `Roles.Where(filter).Include(Users).Include(Claims)`.
        result = includes
            .Union(eagerLoads)
            .Aggregate(result, (current, includeProperty) => current.Include(includeProperty));

        // Without `orderBy` no ordering is applied, so the row order is whatever the database
        // returns.
        return orderBy != null ? 
            await result.OrderBy(orderBy).ToListAsync(cancellationToken) : 
            await result.ToListAsync(cancellationToken);
    }
    public override Task<Role> FindByIdAsync(string id, CancellationToken cancellationToken = new CancellationToken())
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();
        // Roles come back tracked, with their claims and users, so that a later update of the same
        // role in this context (a role created earlier, a claim added) changes that one instance.
        // The result is null when no id matches.
        return Roles.Include(x => x.Claims).Include(x => x.Users)
            .FirstOrDefaultAsync(x => x.Id == id, cancellationToken);
    }

    public override Task<Role> FindByNameAsync(string normalizedName, CancellationToken cancellationToken = new CancellationToken())
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();
        // Same loading and tracking as `FindByIdAsync`, but matched on `NormalizedName`. The
        // caller must pass the already-normalized name, and the result is null when nothing
        // matches.
        return Roles.Include(x => x.Claims).Include(x => x.Users)
            .FirstOrDefaultAsync(x => x.NormalizedName == normalizedName, cancellationToken);
    }

    public async Task<IList<Role>> GetAllRolesAsync(
        CancellationToken cancellationToken = new CancellationToken())
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();
        // Roles come back untracked and without users. Edits to them are not saved by this context
        // unless they are attached first.
        return await Roles.AsNoTracking().Include(x => x.Claims).ToListAsync(cancellationToken);
    }
}
