/*
 * Creates in PostgreSQL the user, role and claim tables of an ASP.NET Core Identity store,
 * together with a Claims catalogue, user preferences and a Settings table. It then adds the
 * indexes that keep names unique and lookups fast. Roles and Users are keyed by text Ids and are
 * the two principal tables. Every other table except Claims and Settings hangs off one or both of
 * them through cascading foreign keys. The attributes bind the migration to IdentityContext and
 * give it the id that EF Core records once it has run. Down removes the same ten tables and drops
 * Roles and Users last.
 */
using System;
using Identity.EntityFramework;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

namespace AuthenticationServer.Migrations
{
    /// <summary>
    /// The identity schema that Version2_7 builds on: users, roles, claims, the users' claims, logins,
    /// roles, tokens and preferences, and the settings.
    /// </summary>
    [DbContext(typeof(IdentityContext))]
    [Migration("20200101000000_Initial")]
    public class Initial : Migration
    {
        /// <summary>
        /// Up creates the independent tables first and the dependent ones afterwards, so each
        /// foreign key finds its principal table already in place.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Claims is a standalone catalogue: no table here references it, and UserClaims and
            // RoleClaims store claim type and value as their own text. Type and Value are required
            // and limited to 200 characters each.
            migrationBuilder.CreateTable(
                name: "Claims",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Type = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    Value = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    DisplayName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    Description = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true)
                },
                constraints: table =>
                {
                    // The identity Id is the primary key, separate from the natural (Type, Value)
                    // key below.
                    table.PrimaryKey("PK_Claims", x => x.Id);
                    // The alternate key on (Type, Value) rejects a second row with the same pair,
                    // for example Type "role" with Value "admin" twice. The same Value under a
                    // different Type is allowed.
                    table.UniqueConstraint("AK_Claims_Type_Value", x => new { x.Type, x.Value });
                });

            // Roles uses a text Id with no value generation, so the key must be supplied on
            // insert. Name and NormalizedName are capped at 256 characters.
            migrationBuilder.CreateTable(
                name: "Roles",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    Description = table.Column<string>(type: "text", nullable: true),
                    Name = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    NormalizedName = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    ConcurrencyStamp = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // RoleClaims and UserRoles both point at this key.
                    table.PrimaryKey("PK_Roles", x => x.Id);
                });

            // Settings has no surrogate key: a row is identified by its integer Type plus a Name
            // of at most 32 characters, and Value is required text.
            migrationBuilder.CreateTable(
                name: "Settings",
                columns: table => new
                {
                    Type = table.Column<int>(type: "integer", nullable: false),
                    Name = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: false),
                    Value = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    // With this composite key, a Name may appear once per Type: (1, "x") and (2,
                    // "x") can coexist, but two (1, "x") rows cannot.
                    table.PrimaryKey("PK_Settings", x => new { x.Type, x.Name });
                });

            // Users holds the standard Identity columns plus nullable FirstName and LastName. Its
            // Id is text supplied on insert. UserName, NormalizedUserName, Email and
            // NormalizedEmail are capped at 256 characters, and LockoutEnd is a nullable timestamp
            // with time zone.
            migrationBuilder.CreateTable(
                name: "Users",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    FirstName = table.Column<string>(type: "text", nullable: true),
                    LastName = table.Column<string>(type: "text", nullable: true),
                    UserName = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    NormalizedUserName = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    Email = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    NormalizedEmail = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    EmailConfirmed = table.Column<bool>(type: "boolean", nullable: false),
                    PasswordHash = table.Column<string>(type: "text", nullable: true),
                    SecurityStamp = table.Column<string>(type: "text", nullable: true),
                    ConcurrencyStamp = table.Column<string>(type: "text", nullable: true),
                    PhoneNumber = table.Column<string>(type: "text", nullable: true),
                    PhoneNumberConfirmed = table.Column<bool>(type: "boolean", nullable: false),
                    TwoFactorEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    LockoutEnd = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    LockoutEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    AccessFailedCount = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // UserClaims, UserLogins, UserPreferences, UserRoles and UserTokens all
                    // reference this key.
                    table.PrimaryKey("PK_Users", x => x.Id);
                });

            // RoleClaims holds claims attached to a role, keyed by an identity Id; RoleId is
            // required.
            migrationBuilder.CreateTable(
                name: "RoleClaims",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    RoleId = table.Column<string>(type: "text", nullable: false),
                    ClaimType = table.Column<string>(type: "text", nullable: true),
                    ClaimValue = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // With a surrogate key, the same claim type and value can be added to one role
                    // twice.
                    table.PrimaryKey("PK_RoleClaims", x => x.Id);
                    // Deleting a role removes its claims through this cascade.
                    table.ForeignKey(
                        name: "FK_RoleClaims_Roles_RoleId",
                        column: x => x.RoleId,
                        principalTable: "Roles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // UserClaims mirrors RoleClaims, but for users.
            migrationBuilder.CreateTable(
                name: "UserClaims",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    UserId = table.Column<string>(type: "text", nullable: false),
                    ClaimType = table.Column<string>(type: "text", nullable: true),
                    ClaimValue = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // The surrogate Id is the only key, so duplicate claims per user are not
                    // rejected.
                    table.PrimaryKey("PK_UserClaims", x => x.Id);
                    // A user's claims are deleted with the user.
                    table.ForeignKey(
                        name: "FK_UserClaims_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // UserLogins links a user to accounts at external login providers.
            migrationBuilder.CreateTable(
                name: "UserLogins",
                columns: table => new
                {
                    LoginProvider = table.Column<string>(type: "text", nullable: false),
                    ProviderKey = table.Column<string>(type: "text", nullable: false),
                    ProviderDisplayName = table.Column<string>(type: "text", nullable: true),
                    UserId = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    // The key is (LoginProvider, ProviderKey), not UserId, so a given provider
                    // account can be linked to at most one user. One user may still hold logins
                    // from several providers.
                    table.PrimaryKey("PK_UserLogins", x => new { x.LoginProvider, x.ProviderKey });
                    // A user's external logins are deleted with the user.
                    table.ForeignKey(
                        name: "FK_UserLogins_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // UserPreferences stores per-user key and value pairs; Value may be null.
            migrationBuilder.CreateTable(
                name: "UserPreferences",
                columns: table => new
                {
                    UserId = table.Column<string>(type: "text", nullable: false),
                    Key = table.Column<string>(type: "text", nullable: false),
                    Value = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // The key allows one value per key per user. Saving an existing key must
                    // update that row, because a second insert with the same (UserId, Key) fails.
                    table.PrimaryKey("PK_UserPreferences", x => new { x.UserId, x.Key });
                    // A user's preferences are deleted with the user.
                    table.ForeignKey(
                        name: "FK_UserPreferences_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // UserRoles is the join table between users and roles and has no columns of its own.
            migrationBuilder.CreateTable(
                name: "UserRoles",
                columns: table => new
                {
                    UserId = table.Column<string>(type: "text", nullable: false),
                    RoleId = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key prevents the same role from being assigned to a user
                    // twice.
                    table.PrimaryKey("PK_UserRoles", x => new { x.UserId, x.RoleId });
                    // Deleting a role removes all of its user assignments.
                    table.ForeignKey(
                        name: "FK_UserRoles_Roles_RoleId",
                        column: x => x.RoleId,
                        principalTable: "Roles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a user removes all of that user's role assignments; either side's
                    // delete clears the link.
                    table.ForeignKey(
                        name: "FK_UserRoles_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // UserTokens stores named token values per user and provider.
            migrationBuilder.CreateTable(
                name: "UserTokens",
                columns: table => new
                {
                    UserId = table.Column<string>(type: "text", nullable: false),
                    LoginProvider = table.Column<string>(type: "text", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Value = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // The three-part key allows one token value per user, provider and name.
                    table.PrimaryKey("PK_UserTokens", x => new { x.UserId, x.LoginProvider, x.Name });
                    // A user's tokens are deleted with the user.
                    table.ForeignKey(
                        name: "FK_UserTokens_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Indexes RoleId so that a role's claims and cascade deletes do not scan RoleClaims.
            migrationBuilder.CreateIndex(
                name: "IX_RoleClaims_RoleId",
                table: "RoleClaims",
                column: "RoleId");

            // Makes NormalizedName unique, so two roles cannot normalize to the same name; several
            // roles with a null NormalizedName are still allowed.
            migrationBuilder.CreateIndex(
                name: "RoleNameIndex",
                table: "Roles",
                column: "NormalizedName",
                unique: true);

            // Finds a user's claims by UserId.
            migrationBuilder.CreateIndex(
                name: "IX_UserClaims_UserId",
                table: "UserClaims",
                column: "UserId");

            // Finds a user's external logins, since the primary key of UserLogins does not start
            // with UserId.
            migrationBuilder.CreateIndex(
                name: "IX_UserLogins_UserId",
                table: "UserLogins",
                column: "UserId");

            // Indexes RoleId; the primary key of UserRoles starts with UserId, so lookups by role
            // need their own index.
            migrationBuilder.CreateIndex(
                name: "IX_UserRoles_RoleId",
                table: "UserRoles",
                column: "RoleId");

            // EmailIndex is not unique, so the database allows two users with the same normalized
            // email.
            migrationBuilder.CreateIndex(
                name: "EmailIndex",
                table: "Users",
                column: "NormalizedEmail");

            // Makes NormalizedUserName unique, so sign-in by user name resolves to at most one
            // user.
            migrationBuilder.CreateIndex(
                name: "UserNameIndex",
                table: "Users",
                column: "NormalizedUserName",
                unique: true);
        }

        /// <summary>
        /// Down removes the tables in an order that never leaves a foreign key pointing at a
        /// dropped table.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Claims and Settings have no foreign keys in either direction, so their place in the
            // order does not matter.
            migrationBuilder.DropTable(name: "Claims");
            // RoleClaims must go before Roles.
            migrationBuilder.DropTable(name: "RoleClaims");
            migrationBuilder.DropTable(name: "Settings");
            migrationBuilder.DropTable(name: "UserClaims");
            migrationBuilder.DropTable(name: "UserLogins");
            migrationBuilder.DropTable(name: "UserPreferences");
            // UserRoles references both Roles and Users, so it must be dropped before either of
            // them.
            migrationBuilder.DropTable(name: "UserRoles");
            migrationBuilder.DropTable(name: "UserTokens");
            // Roles and Users are dropped last, after every table that references them.
            migrationBuilder.DropTable(name: "Roles");
            migrationBuilder.DropTable(name: "Users");
        }
    }
}
