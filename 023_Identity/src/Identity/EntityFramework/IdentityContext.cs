/*
 * Maps ASP.NET Core Identity users and roles, with string keys, onto renamed tables. It also adds
 * tables for a claim catalogue, settings, user preferences, and LDAP and SAML authentication
 * options. A provider comes either from the options passed in, or from OnConfiguring, which falls
 * back to PostgreSQL with the connection string named "IdentityContext". OnModelCreating runs the
 * Identity base mapping first and then overrides table names, relationships, keys, lengths and
 * defaults.
 */
using Extensions.EntityFramework.Configuration;
using Identity.EntityFramework.Entities;
using Setting = MideNo.Identity.EntityFramework.Entities.Setting;
using Identity.EntityFramework.Entities.Ldap;
using MideNo.Identity.EntityFramework.Entities.Saml;
using Identity.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Identity.EntityFramework
{
    public class IdentityContext : IdentityDbContext<User, Role, string>
    {
        /// <summary>
        /// Stays null when the options-only constructor is used, which turns off the
        /// connection-string fallback in OnConfiguring.
        /// </summary>
        private readonly IOptions<ConnectionStringsOptions>? _connectionStrings;

        /// <summary>
        /// Rejects a null connection-string source up front, so the fallback can rely on it being
        /// present.
        /// </summary>
        public IdentityContext(IOptions<ConnectionStringsOptions> connectionStrings, DbContextOptions<IdentityContext> options)
            : base(options)
        {
            _connectionStrings = connectionStrings ?? throw new ArgumentNullException(nameof(connectionStrings));
        }

        /// <summary>
        /// With this constructor the context gets its provider only from the supplied options.
        /// </summary>
        public IdentityContext(DbContextOptions<IdentityContext> options)
            : base(options)
        {
        }

        public DbSet<Claim> Claims => Set<Claim>();

        public DbSet<Setting> Settings => Set<Setting>();

        public DbSet<UserPreference> UserPreferences => Set<UserPreference>();

        public DbSet<LdapAuthenticationOptions> LdapAuthenticationOptions => Set<LdapAuthenticationOptions>();

        public DbSet<SamlAuthenticationOptions> SamlAuthenticationOptions => Set<SamlAuthenticationOptions>();

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Only use connection string if options were NOT already configured
            if (!optionsBuilder.IsConfigured && _connectionStrings != null)
            {
                // Value is read here, when the context is configured, not in the constructor.
                var options = _connectionStrings.Value;
                var connection = options.GetConnection("IdentityContext");
                // If no entry named "IdentityContext" exists, no provider is set here, so EF Core
                // has nothing to connect with unless the options supplied one.
                if (connection != null)
                {
                    optionsBuilder.UseNpgsql(connection.ConnectionString);
                }
            }

            base.OnConfiguring(optionsBuilder);
        }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            // Must run first so Identity's default mapping exists; the ToTable calls below then
            // replace its default table names.
            base.OnModelCreating(builder);

            builder.Entity<User>(x =>
            {
                x.ToTable("Users");
                // Deleting a user cascades to its claim, login and role-link rows; the collections
                // point to them only through UserId, with no navigation back.
                x.HasMany(p => p.Claims).WithOne().HasForeignKey(p => p.UserId).IsRequired().OnDelete(DeleteBehavior.Cascade);
                x.HasMany(p => p.Logins).WithOne().HasForeignKey(p => p.UserId).IsRequired().OnDelete(DeleteBehavior.Cascade);
                x.HasMany(p => p.Roles).WithOne().HasForeignKey(p => p.UserId).IsRequired().OnDelete(DeleteBehavior.Cascade);
            });
            builder.Entity<IdentityUserClaim<string>>(x => { x.ToTable("UserClaims"); });
            builder.Entity<IdentityUserLogin<string>>(x => { x.ToTable("UserLogins"); });
            builder.Entity<IdentityUserRole<string>>(x => { x.ToTable("UserRoles"); });
            builder.Entity<IdentityUserToken<string>>(x => { x.ToTable("UserTokens"); });

            builder.Entity<Role>(x =>
            {
                x.ToTable("Roles");
                // Deleting a role likewise removes its role claims and every user-role link that
                // points to it.
                x.HasMany(p => p.Claims).WithOne().HasForeignKey(p => p.RoleId).IsRequired().OnDelete(DeleteBehavior.Cascade);
                x.HasMany(p => p.Users).WithOne().HasForeignKey(p => p.RoleId).IsRequired().OnDelete(DeleteBehavior.Cascade);
            });
            builder.Entity<IdentityRoleClaim<string>>(x => { x.ToTable("RoleClaims"); });

            builder.Entity<Claim>(x =>
            {
                x.ToTable("Claims");
                x.HasKey(p => p.Id);
                x.Property(p => p.Type).IsRequired().HasMaxLength(200);
                x.Property(p => p.Value).HasMaxLength(200);
                x.Property(p => p.DisplayName).HasMaxLength(200);
                x.Property(p => p.Description).HasMaxLength(1000);
                // The alternate key makes each Type and Value pair unique and, as with any EF Core
                // key, requires both columns. For example, a second claim with the same Type and
                // Value is rejected.
                x.HasAlternateKey(p => new { p.Type, p.Value });
            });

            // Settings table
            builder.Entity<Setting>(x =>
            {
                // No ToTable here, so the table name comes from EF Core convention; the composite
                // key allows one row per Type and Name pair.
                x.HasKey(p => new { p.Type, p.Name });
            });

            builder.Entity<UserPreference>(x =>
            {
                x.ToTable("UserPreferences");
                // One value per user for each preference key.
                x.HasKey(p => new { p.UserId, p.Key });
            });

            // Ldap Authentication Options
            builder.Entity<LdapAuthenticationOptions>(x =>
            {
                x.ToTable("LdapAuthenticationOptions");
                // The LDAP options are mapped by convention apart from this key.
                x.HasKey(p => p.Id);
            });

            // Saml Authentication Options
            builder.Entity<SamlAuthenticationOptions>(entity =>
            {
                entity.ToTable("SamlAuthenticationOptions");
                
                entity.HasKey(e => e.Id);
                
                // Id is a string key limited to 128 characters and set by the caller, not by the
                // database.
                entity.Property(e => e.Id)
                    .HasMaxLength(128)
                    .IsRequired();
                
                entity.Property(e => e.DisplayName)
                    .HasMaxLength(200);
                
                entity.Property(e => e.EntityId)
                    .HasMaxLength(500);

                entity.Property(e => e.MetadataUrl)
                    .HasMaxLength(1000);
                
                entity.Property(e => e.AssertionConsumerServiceUrl)
                    .HasMaxLength(1000);
                
                entity.Property(e => e.SingleLogoutServiceUrl)
                    .HasMaxLength(1000);
                
                entity.Property(e => e.NameIdFormat)
                    .HasMaxLength(500);
                
                entity.Property(e => e.SigningCertificatePath)
                    .HasMaxLength(1000);
                
                entity.Property(e => e.EncryptionCertificatePath)
                    .HasMaxLength(1000);
                
                // The defaults from here down are column defaults that the database applies when
                // an insert leaves the column out.
                entity.Property(e => e.WantAssertionsSigned)
                    .HasDefaultValue(true);
                
                entity.Property(e => e.WantResponseSigned)
                    .HasDefaultValue(true);
                
                entity.Property(e => e.SignAuthenticationRequests)
                    .HasDefaultValue(false);
                
                entity.Property(e => e.AllowUnsolicitedAuthnResponse)
                    .HasDefaultValue(false);
                
                // 120 seconds, so timestamps up to two minutes off are accepted wherever this
                // setting is read.
                entity.Property(e => e.ClockSkewToleranceSeconds)
                    .HasDefaultValue(120);
                
                entity.Property(e => e.DisplaySamlErrors)
                    .HasDefaultValue(false);
                
                // Created is filled in by the database clock at insert.
                entity.Property(e => e.Created)
                    .HasDefaultValueSql("CURRENT_TIMESTAMP");
            });
        }
    }
}
