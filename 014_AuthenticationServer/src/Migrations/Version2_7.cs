/*
 * Adds the LdapAuthenticationOptions table to the PostgreSQL schema used by IdentityContext, and
 * removes it again on rollback. EF Core finds the class through its attributes, runs Up when the
 * database moves forward past this migration, and runs Down when it moves back before it.
 * BuildTargetModel supplies the whole model as it stands once this step is applied, covering the
 * identity, settings and preference tables as well as the new one. In that model every
 * relationship is required and cascades, so deleting a user also deletes its claims, logins, role
 * links, tokens and preferences, and deleting a role deletes its claims and role links. Up and
 * Down name the same table, so renaming it in one needs the same rename in the other.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using Identity.EntityFramework;

namespace AuthenticationServer.Migrations
{
    /// <summary>
    /// DbContext binds the migration to IdentityContext, so it is applied only for that context.
    /// The Migration id is the value EF records in its history table once Up succeeds, and
    /// migrations run in the order of these ids, which begin with a digit prefix. If the id changes
    /// after deployment, EF sees an unapplied migration and runs Up again. That fails, because the
    /// table already exists.
    /// </summary>
    [DbContext(typeof(IdentityContext))]
    [Migration("20200210211408_Version2_7")]
    public class Version2_7
      : Migration
    {
        /// <summary>
        /// Id is text with no value generation, so every insert must supply its own key. The
        /// primary key is the only constraint, so rows may share the same Order or Host. Host and
        /// BaseDn are required (as the entity says); BindDn, Password and SearchFilter accept null.
        /// Order, Port, Type and the three flags do not accept null, and EF Core writes the CLR default (0 or false) when the entity leaves them unset.
        /// Type is a short and maps to smallint.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder) =>
            migrationBuilder.CreateTable(
                name: "LdapAuthenticationOptions",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    Order = table.Column<int>(type: "integer", nullable: false),
                    Host = table.Column<string>(type: "text", nullable: false),
                    Port = table.Column<int>(type: "integer", nullable: false),
                    UseTls = table.Column<bool>(type: "boolean", nullable: false),
                    UseSsl = table.Column<bool>(type: "boolean", nullable: false),
                    FollowReferrals = table.Column<bool>(type: "boolean", nullable: false),
                    SearchFilter = table.Column<string>(type: "text", nullable: true),
                    BindDn = table.Column<string>(type: "text", nullable: true),
                    BaseDn = table.Column<string>(type: "text", nullable: false),
                    Password = table.Column<string>(type: "text", nullable: true),
                    Type = table.Column<short>(type: "smallint", nullable: false)
                },
                constraints: table =>
                {
                    // The text Id is the key on its own, and this migration adds no index or
                    // unique constraint on any other column. Finding rows by Order or Host
                    // therefore has no index from this step to use. The constraint name is 28
                    // characters long, which is under the 63-character identifier limit recorded
                    // in the model annotations, so PostgreSQL keeps it unchanged.
                    table.PrimaryKey("PK_LdapAuthenticationOptions", x => x.Id);
                });

        /// <summary>
        /// Reverses Up by dropping the whole table. The primary key constraint goes with it, and
        /// every stored LDAP option row is lost, because nothing copies the data out first. Running
        /// Down on a database where Up never ran fails, since there is no table to drop. Any later
        /// migration that refers to this table has to be rolled back before this one.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder) => migrationBuilder.DropTable(name: "LdapAuthenticationOptions");

        /// <summary>
        /// Describes the model after this migration and emits no SQL of its own; only Up and Down
        /// change the database. SerialColumn generation applies only to integer keys marked
        /// ValueGeneratedOnAdd, which here are Claims, RoleClaims and UserClaims. String keys,
        /// including LdapAuthenticationOptions.Id, Users.Id and Roles.Id, get no generation.
        /// Settings, UserPreferences, UserLogins, UserRoles and UserTokens use composite keys.
        /// Claims has an alternate key on Type plus Value. The indexes on NormalizedUserName and
        /// NormalizedName are unique, but EmailIndex is not, so two users may share a normalized
        /// email but not a normalized user name.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder) => modelBuilder.HasAnnotation(annotation: "Npgsql:ValueGenerationStrategy", value: Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.SerialColumn).HasAnnotation(annotation: "ProductVersion", value: "3.1.1").HasAnnotation(annotation: "Relational:MaxIdentifierLength", value: 63).Entity("Identity.EntityFramework.Entities.Ldap.LdapAuthenticationOptions", (b) => { b.Property<string>("Id").HasColumnType(typeName: "text"); b.Property<string>("BindDn").HasColumnType(typeName: "text"); b.Property<bool>("FollowReferrals").HasColumnType(typeName: "boolean"); b.Property<string>("BaseDn").IsRequired().HasColumnType(typeName: "text"); b.Property<string>("Host").HasColumnType(typeName: "text"); b.Property<int>("Order").HasColumnType(typeName: "integer"); b.Property<string>("Password").HasColumnType(typeName: "text"); b.Property<int>("Port").HasColumnType(typeName: "integer"); b.Property<string>("SearchFilter").HasColumnType(typeName: "text"); b.Property<short>("Type").HasColumnType(typeName: "smallint"); b.Property<bool>("UseSsl").HasColumnType(typeName: "boolean"); b.Property<bool>("UseTls").HasColumnType(typeName: "boolean"); b.HasKey("Id"); b.ToTable(name: "LdapAuthenticationOptions"); }).Entity("Identity.EntityFramework.Entities.Setting", (b) => { b.Property<int>("Type").HasColumnType(typeName: "integer"); b.Property<string>("Name").HasColumnType(typeName: "text"); b.Property<string>("Value").HasColumnType(typeName: "text"); b.HasKey("Type", "Name"); b.ToTable(name: "Settings"); }).Entity("Identity.EntityFramework.Entities.UserPreference", (b) => { b.Property<string>("UserId").HasColumnType(typeName: "text"); b.Property<string>("Key").HasColumnType(typeName: "text"); b.Property<string>("Value").HasColumnType(typeName: "text"); b.HasKey("UserId", "Key"); b.ToTable(name: "UserPreferences"); }).Entity("Identity.Models.Claim", (b) => { b.Property<int>("Id").ValueGeneratedOnAdd().HasColumnType(typeName: "integer").HasAnnotation(annotation: "Npgsql:ValueGenerationStrategy", value: Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.SerialColumn); b.Property<string>("Description").HasMaxLength(maxLength: 1000).HasColumnType(typeName: "character varying(1000)"); b.Property<string>("DisplayName").HasMaxLength(maxLength: 200).HasColumnType(typeName: "character varying(200)"); b.Property<string>("Type").IsRequired().HasMaxLength(maxLength: 200).HasColumnType(typeName: "character varying(200)"); b.Property<string>("Value").IsRequired().HasMaxLength(maxLength: 200).HasColumnType(typeName: "character varying(200)"); b.HasKey("Id"); b.HasAlternateKey("Type", "Value"); b.ToTable(name: "Claims"); }).Entity("Identity.Models.Role", (b) => { b.Property<string>("Id").HasColumnType(typeName: "text"); b.Property<string>("ConcurrencyStamp").IsConcurrencyToken().HasColumnType(typeName: "text"); b.Property<string>("Description").HasColumnType(typeName: "text"); b.Property<string>("Name").HasMaxLength(maxLength: 256).HasColumnType(typeName: "character varying(256)"); b.Property<string>("NormalizedName").HasMaxLength(maxLength: 256).HasColumnType(typeName: "character varying(256)"); b.HasKey("Id"); b.HasIndex("NormalizedName").IsUnique().HasName(name: "RoleNameIndex"); b.ToTable(name: "Roles"); }).Entity("Identity.Models.User", (b) => { b.Property<string>("Id").HasColumnType(typeName: "text"); b.Property<int>("AccessFailedCount").HasColumnType(typeName: "integer"); b.Property<string>("ConcurrencyStamp").IsConcurrencyToken().HasColumnType(typeName: "text"); b.Property<string>("Email").HasMaxLength(maxLength: 256).HasColumnType(typeName: "character varying(256)"); b.Property<bool>("EmailConfirmed").HasColumnType(typeName: "boolean"); b.Property<bool>("LockoutEnabled").HasColumnType(typeName: "boolean"); b.Property<DateTimeOffset?>("LockoutEnd").HasColumnType(typeName: "timestamp with time zone"); b.Property<string>("NormalizedEmail").HasMaxLength(maxLength: 256).HasColumnType(typeName: "character varying(256)"); b.Property<string>("NormalizedUserName").HasMaxLength(maxLength: 256).HasColumnType(typeName: "character varying(256)"); b.Property<string>("PasswordHash").HasColumnType(typeName: "text"); b.Property<string>("PhoneNumber").HasColumnType(typeName: "text"); b.Property<bool>("PhoneNumberConfirmed").HasColumnType(typeName: "boolean"); b.Property<string>("SecurityStamp").HasColumnType(typeName: "text"); b.Property<bool>("TwoFactorEnabled").HasColumnType(typeName: "boolean"); b.Property<string>("UserName").HasMaxLength(maxLength: 256).HasColumnType(typeName: "character varying(256)"); b.HasKey("Id"); b.HasIndex("NormalizedEmail").HasName(name: "EmailIndex"); b.HasIndex("NormalizedUserName").IsUnique().HasName(name: "UserNameIndex"); b.ToTable(name: "Users"); }).Entity("Microsoft.AspNetCore.Identity.IdentityRoleClaim<string>", (b) => { b.Property<int>("Id").ValueGeneratedOnAdd().HasColumnType(typeName: "integer").HasAnnotation(annotation: "Npgsql:ValueGenerationStrategy", value: Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.SerialColumn); b.Property<string>("ClaimType").HasColumnType(typeName: "text"); b.Property<string>("ClaimValue").HasColumnType(typeName: "text"); b.Property<string>("RoleId").IsRequired().HasColumnType(typeName: "text"); b.HasKey("Id"); b.HasIndex("RoleId"); b.ToTable(name: "RoleClaims"); }).Entity("Microsoft.AspNetCore.Identity.IdentityUserClaim<string>", (b) => { b.Property<int>("Id").ValueGeneratedOnAdd().HasColumnType(typeName: "integer").HasAnnotation(annotation: "Npgsql:ValueGenerationStrategy", value: Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.SerialColumn); b.Property<string>("ClaimType").HasColumnType(typeName: "text"); b.Property<string>("ClaimValue").HasColumnType(typeName: "text"); b.Property<string>("UserId").IsRequired().HasColumnType(typeName: "text"); b.HasKey("Id"); b.HasIndex("UserId"); b.ToTable(name: "UserClaims"); }).Entity("Microsoft.AspNetCore.Identity.IdentityUserLogin<string>", (b) => { b.Property<string>("LoginProvider").HasColumnType(typeName: "text"); b.Property<string>("ProviderKey").HasColumnType(typeName: "text"); b.Property<string>("ProviderDisplayName").HasColumnType(typeName: "text"); b.Property<string>("UserId").IsRequired().HasColumnType(typeName: "text"); b.HasKey("LoginProvider", "ProviderKey"); b.HasIndex("UserId"); b.ToTable(name: "UserLogins"); }).Entity("Microsoft.AspNetCore.Identity.IdentityUserRole<string>", (b) => { b.Property<string>("UserId").HasColumnType(typeName: "text"); b.Property<string>("RoleId").HasColumnType(typeName: "text"); b.HasKey("UserId", "RoleId"); b.HasIndex("RoleId"); b.ToTable(name: "UserRoles"); }).Entity("Microsoft.AspNetCore.Identity.IdentityUserToken<string>", (b) => { b.Property<string>("UserId").HasColumnType(typeName: "text"); b.Property<string>("LoginProvider").HasColumnType(typeName: "text"); b.Property<string>("Name").HasColumnType(typeName: "text"); b.Property<string>("Value").HasColumnType(typeName: "text"); b.HasKey("UserId", "LoginProvider", "Name"); b.ToTable(name: "UserTokens"); }).Entity("Identity.EntityFramework.Entities.UserPreference", (b) => { b.HasOne("Identity.Models.User", "User").WithMany().HasForeignKey("UserId").OnDelete(DeleteBehavior.Cascade).IsRequired(); }).Entity("Microsoft.AspNetCore.Identity.IdentityRoleClaim<string>", (b) => { b.HasOne("Identity.Models.Role", null).WithMany("Claims").HasForeignKey("RoleId").OnDelete(DeleteBehavior.Cascade).IsRequired(); }).Entity("Microsoft.AspNetCore.Identity.IdentityUserClaim<string>", (b) => { b.HasOne("Identity.Models.User", null).WithMany("Claims").HasForeignKey("UserId").OnDelete(DeleteBehavior.Cascade).IsRequired(); }).Entity("Microsoft.AspNetCore.Identity.IdentityUserLogin<string>", (b) => { b.HasOne("Identity.Models.User", null).WithMany("Logins").HasForeignKey("UserId").OnDelete(DeleteBehavior.Cascade).IsRequired(); }).Entity("Microsoft.AspNetCore.Identity.IdentityUserRole<string>", (b) => { b.HasOne("Identity.Models.Role", null).WithMany("Users").HasForeignKey("RoleId").OnDelete(DeleteBehavior.Cascade).IsRequired(); b.HasOne("Identity.Models.User", null).WithMany("Roles").HasForeignKey("UserId").OnDelete(DeleteBehavior.Cascade).IsRequired(); }).Entity("Microsoft.AspNetCore.Identity.IdentityUserToken<string>", (b) => { b.HasOne("Identity.Models.User", null).WithMany().HasForeignKey("UserId").OnDelete(DeleteBehavior.Cascade).IsRequired(); });
    }
}
