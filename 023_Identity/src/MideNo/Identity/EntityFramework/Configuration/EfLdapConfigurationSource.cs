/*
 * Supplies the LDAP configuration provider and watches an EF change tracker. Edits to LDAP server
 * rows, or to the AuthenticationMode, DisplayLdapErrors and DefaultAccess settings, are passed to
 * OnChanged. Build creates an EfLdapConfigurationProvider bound to this source and its context
 * options.
 */
using AuthenticationMode = Identity.Configuration.AuthenticationMode;
using Ldap = Identity.Configuration.LdapAuthenticationOptions;
using MideNo.Identity.EntityFramework.Entities;
using Identity.EntityFramework.Entities.Ldap;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.Configuration;
using Core.EntityFramework.Configuration;

namespace Identity.EntityFramework.Configuration;

public class EfLdapConfigurationSource(DbContextOptions<LdapContext> options)
    : EfConfigurationSource<LdapContext>(options)
{
    public override IConfigurationProvider Build(IConfigurationBuilder builder) =>
        new EfLdapConfigurationProvider(this);

    public override void AttachListeners(ChangeTracker tracker)
    {
        tracker.Tracked += OnEntityTracked;
        tracker.StateChanged += OnEntityStateChanged;
    }

    private void OnEntityTracked(object? sender, EntityTrackedEventArgs e)
    {
        // Only entities attached as new count here, meaning Added and not materialized by a query.
        // Modifications and deletions arrive through OnEntityStateChanged.
        if (e is not { FromQuery: false, Entry: { State: EntityState.Added } })
        {
            return;
        }

        // Settings are matched by Name alone, whatever their Type.
        if (e.Entry.Entity is LdapAuthenticationOptions || e.Entry.Entity is Setting { Name: nameof(AuthenticationMode) or nameof(Ldap.DisplayLdapErrors) or nameof(Ldap.DefaultAccess) })
        {
            OnChanged(e);
        }
    }

    private void OnEntityStateChanged(object? sender, EntityStateChangedEventArgs e)
    {
        // Transitions to Added, Unchanged or Detached are ignored here.
        if (e.NewState is not (EntityState.Modified or EntityState.Deleted))
        {
            return;
        }

        if (e.Entry.Entity is LdapAuthenticationOptions || e.Entry.Entity is Setting { Name: nameof(AuthenticationMode) or nameof(Ldap.DisplayLdapErrors) or nameof(Ldap.DefaultAccess) })
        {
            OnChanged(e);
        }
    }
}
