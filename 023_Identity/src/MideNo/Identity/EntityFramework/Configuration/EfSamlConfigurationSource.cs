/*
 * Supplies the SAML configuration provider and subscribes to an EF change tracker. Changes to SAML
 * options rows, or to the AuthenticationMode and SamlDefaultAccess settings, are passed to
 * OnChanged.
 */
using AuthenticationMode = Identity.Configuration.AuthenticationMode;
using MideNo.Identity.EntityFramework.Entities;
using MideNo.Identity.EntityFramework.Entities.Saml;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.Configuration;
using Core.EntityFramework.Configuration;

namespace Identity.EntityFramework.Configuration;

public class EfSamlConfigurationSource(DbContextOptions<IdentityContext> options)
    : EfConfigurationSource<IdentityContext>(options)
{
    public override IConfigurationProvider Build(IConfigurationBuilder builder) =>
        new EfSamlConfigurationProvider(this);

    public override void AttachListeners(ChangeTracker tracker)
    {
        tracker.Tracked += OnEntityTracked;
        tracker.StateChanged += OnEntityStateChanged;
    }

    private void OnEntityTracked(object? sender, EntityTrackedEventArgs e)
    {
        // Only newly attached Added entities that did not come from a query are considered.
        // Updates and removals are handled by OnEntityStateChanged.
        if (e is not { FromQuery: false, Entry: { State: EntityState.Added } })
        {
            return;
        }

        // The Setting match checks Name only, not Type.
        if (e.Entry.Entity is SamlAuthenticationOptions || e.Entry.Entity is Setting { Name: nameof(AuthenticationMode) or "SamlDefaultAccess" })
        {
            OnChanged(e);
        }
    }

    private void OnEntityStateChanged(object? sender, EntityStateChangedEventArgs e)
    {
        // Only Modified and Deleted transitions matter here.
        if (e.NewState is not (EntityState.Modified or EntityState.Deleted))
        {
            return;
        }

        if (e.Entry.Entity is SamlAuthenticationOptions || e.Entry.Entity is Setting { Name: nameof(AuthenticationMode) or "SamlDefaultAccess" })
        {
            OnChanged(e);
        }
    }
}
