using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.Configuration;
using MideNo.Identity.EntityFramework.Entities;
using Identity.EntityFramework.Entities.Ldap;
using Npgsql.EntityFrameworkCore.PostgreSQL;
using Core.EntityFramework.Configuration;

namespace Identity.EntityFramework
{
	/// <summary>
	///     Ldap configuration <see cref="DbContext" />
	/// </summary>
	public class LdapContext : DbContext
	{
		/// <summary>
		///     Injected options.
		/// </summary>
		private readonly DbContextOptions<LdapContext> _options;

		/// <summary>
		///     Ctor. Required to be able to inject context .
		/// </summary>
		/// <param name="configuration">
		///     <see cref="IConfiguration" />
		/// </param>
		/// <param name="configurationSources">
		///     Configuration sources. <see cref="IEfConfigurationSource{TDbContext}" />
		/// </param>
		/// <param name="options">
		///     <see cref="DbContextOptions{TContext}" /> Options needs to be here in order to be able to inject <see cref="LdapContext" />.
		/// </param>
		public LdapContext(IConfiguration configuration, IEnumerable<IEfConfigurationSource<LdapContext>> configurationSources,
			DbContextOptions<LdapContext> options) : this(options)
		{
			_configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
			_configurationSources = configurationSources ?? throw new ArgumentNullException(nameof(configurationSources));
			
			// Listeners are attached to this instance's ChangeTracker, so tracked changes reach
			// every source. The options-only constructor never attaches them.
			AttachConfigurationSources();
		}
		
		private readonly IConfiguration _configuration;
		private readonly IEnumerable<IEfConfigurationSource<LdapContext>> _configurationSources;

		/// <summary>
		///     Ctor.
		/// </summary>
		/// <param name="options">
		///     <see cref="DbContextOptions{TContext}" />
		/// </param>
		public LdapContext(DbContextOptions<LdapContext> options) : base(options) => _options = options;

		/// <summary>
		/// Relies on the sources set by the three-argument constructor.
		/// </summary>
		public void AttachConfigurationSources()
		{
			foreach (var configurationSource in _configurationSources)
			{
				configurationSource.AttachListeners(ChangeTracker);
			}
		}

		/// <summary>
		///     <see cref="DbSet{TEntity}" />
		/// </summary>
		public DbSet<LdapAuthenticationOptions> LdapAuthenticationOptions => Set<LdapAuthenticationOptions>();

		/// <summary>
		///     <see cref="DbSet{TEntity}" />
		/// </summary>
		public DbSet<Setting> Settings => Set<Setting>();

		/// <summary>
		///     <see cref="DbContext" />
		/// </summary>
		/// <param name="optionsBuilder">DB options builder</param>
		protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
		{
			// Falls back to a connection string only when the injected options set no provider.
			// The lookup uses the name "LdapContext".
			if (!optionsBuilder.IsConfigured && _options != null)
			{
				var connectionString = _configuration.GetConnectionString(nameof(LdapContext));

				// With no connection string found, the options are left as they are.
				if (connectionString != null)
				{
					optionsBuilder.UseNpgsql(connectionString);
				}
			}

			base.OnConfiguring(optionsBuilder);
		}

		/// <summary>
		/// </summary>
		/// <param name="builder"></param>
		protected override void OnModelCreating(ModelBuilder builder)
		{
			base.OnModelCreating(builder);

			// Composite key: a Name is unique only within its Type, so the same name may appear
			// under several types.
			builder.Entity<Setting>(x => { x.HasKey(p => new { p.Type, p.Name }); });

			builder.Entity<LdapAuthenticationOptions>(x =>
			{
				x.ToTable("LdapAuthenticationOptions");
				x.HasKey(p => p.Id);
			});
		}
	}
}
