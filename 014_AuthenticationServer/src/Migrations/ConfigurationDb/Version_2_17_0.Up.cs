/*
 * Creates four parent tables in PostgreSQL (ApiResources, ApiScopes, Clients and
 * IdentityResources) and twelve child tables, then adds the lookup and uniqueness indexes. Each
 * child table hangs off exactly one parent through an integer foreign key. Up must create every
 * parent before its children, because a foreign key can only point at a table that already exists.
 * Down works the other way round and drops all twelve children before any parent. Every table's Id
 * is an integer identity column, and every child row is deleted by the database together with its
 * parent.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace AuthenticationServer.Migrations.ConfigurationDb
{
    /// <summary>
    /// The clients and resources of the sign-in framework.
    /// </summary>
    public partial class Version_2_17_0
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // ApiResources is the parent of three child tables, so it is created before them.
            // IdentityByDefaultColumn lets PostgreSQL generate the Id, but it still accepts an
            // explicit Id on insert, for example when rows are seeded.
            migrationBuilder.CreateTable(
                name: "ApiResources",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Enabled = table.Column<bool>(type: "boolean", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: true),
                    DisplayName = table.Column<string>(type: "text", nullable: true),
                    Description = table.Column<string>(type: "text", nullable: true),
                    ShowInDiscoveryDocument = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    // The three ApiResource child tables point at this key. Name is kept distinct
                    // by the unique index IX_ApiResources_Name, which is added further down, not
                    // by a constraint here.
                    table.PrimaryKey("PK_ApiResources", x => x.Id);
                });

            // ApiScopes has the same columns as IdentityResources, with Required and Emphasize
            // flags besides Enabled and ShowInDiscoveryDocument. All four booleans are
            // non-nullable and have no database default, so every insert must set them.
            migrationBuilder.CreateTable(
                name: "ApiScopes",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Enabled = table.Column<bool>(type: "boolean", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: true),
                    DisplayName = table.Column<string>(type: "text", nullable: true),
                    Description = table.Column<string>(type: "text", nullable: true),
                    Required = table.Column<bool>(type: "boolean", nullable: false),
                    Emphasize = table.Column<bool>(type: "boolean", nullable: false),
                    ShowInDiscoveryDocument = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    // Only ApiScopeClaims references this key. ApiResourceScopes and ClientScopes
                    // name scopes by text and are not tied to it.
                    table.PrimaryKey("PK_ApiScopes", x => x.Id);
                });

            // Clients holds one row per client, with its flags and token settings. The lifetime
            // columns, RefreshTokenExpiration, RefreshTokenUsage and AccessTokenType are
            // non-nullable integers without check constraints, so the database itself accepts any
            // int value. Created is a non-nullable timestamp with time zone and has no default, so
            // every insert must supply it.
            migrationBuilder.CreateTable(
                name: "Clients",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Enabled = table.Column<bool>(type: "boolean", nullable: false),
                    ClientId = table.Column<string>(type: "text", nullable: true),
                    ClientName = table.Column<string>(type: "text", nullable: true),
                    ClientUri = table.Column<string>(type: "text", nullable: true),
                    LogoUri = table.Column<string>(type: "text", nullable: true),
                    RequireClientSecret = table.Column<bool>(type: "boolean", nullable: false),
                    RequirePkce = table.Column<bool>(type: "boolean", nullable: false),
                    RequireConsent = table.Column<bool>(type: "boolean", nullable: false),
                    AllowOfflineAccess = table.Column<bool>(type: "boolean", nullable: false),
                    AllowAccessTokensViaBrowser = table.Column<bool>(type: "boolean", nullable: false),
                    AlwaysIncludeUserClaimsInIdToken = table.Column<bool>(type: "boolean", nullable: false),
                    AlwaysSendClientClaims = table.Column<bool>(type: "boolean", nullable: false),
                    EnableLocalLogin = table.Column<bool>(type: "boolean", nullable: false),
                    ClientClaimsPrefix = table.Column<string>(type: "text", nullable: true),
                    IdentityTokenLifetime = table.Column<int>(type: "integer", nullable: false),
                    AccessTokenLifetime = table.Column<int>(type: "integer", nullable: false),
                    AuthorizationCodeLifetime = table.Column<int>(type: "integer", nullable: false),
                    AbsoluteRefreshTokenLifetime = table.Column<int>(type: "integer", nullable: false),
                    SlidingRefreshTokenLifetime = table.Column<int>(type: "integer", nullable: false),
                    RefreshTokenExpiration = table.Column<int>(type: "integer", nullable: false),
                    RefreshTokenUsage = table.Column<int>(type: "integer", nullable: false),
                    AccessTokenType = table.Column<int>(type: "integer", nullable: false),
                    Created = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    // All seven client child tables target this integer Id. The text column
                    // ClientId is a separate value, made unique by IX_Clients_ClientId. The
                    // children's ClientId columns hold the integer Id, not that text.
                    table.PrimaryKey("PK_Clients", x => x.Id);
                });

            // IdentityResources is the last parent table, created here so that
            // IdentityResourceClaims, at the end of the table list, can reference it.
            migrationBuilder.CreateTable(
                name: "IdentityResources",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Enabled = table.Column<bool>(type: "boolean", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: true),
                    DisplayName = table.Column<string>(type: "text", nullable: true),
                    Description = table.Column<string>(type: "text", nullable: true),
                    Required = table.Column<bool>(type: "boolean", nullable: false),
                    Emphasize = table.Column<bool>(type: "boolean", nullable: false),
                    ShowInDiscoveryDocument = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    // IdentityResourceClaims points at this key. Name uniqueness comes from
                    // IX_IdentityResources_Name, not from this constraint.
                    table.PrimaryKey("PK_IdentityResources", x => x.Id);
                });

            // ApiResourceClaims is the first child table. It can only be created now, because its
            // foreign key needs ApiResources to exist.
            migrationBuilder.CreateTable(
                name: "ApiResourceClaims",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Type = table.Column<string>(type: "text", nullable: true),
                    ApiResourceId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // Each claim row has its own identity Id, so the same Type can be stored more
                    // than once for one resource. Nothing here makes the pair (ApiResourceId,
                    // Type) unique.
                    table.PrimaryKey("PK_ApiResourceClaims", x => x.Id);
                    // With cascade, deleting an ApiResources row also deletes its claim rows.
                    // ApiResourceId is non-nullable, so a claim row cannot exist without a parent.
                    table.ForeignKey(
                        name: "FK_ApiResourceClaims_ApiResources_ApiResourceId",
                        column: x => x.ApiResourceId,
                        principalTable: "ApiResources",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // ApiResourceScopes lists the scope names of an API resource in the free-text Scope
            // column, one row per scope.
            migrationBuilder.CreateTable(
                name: "ApiResourceScopes",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Scope = table.Column<string>(type: "text", nullable: true),
                    ApiResourceId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // Scope is not a foreign key, so removing or renaming a row in ApiScopes
                    // leaves matching text here unchanged.
                    table.PrimaryKey("PK_ApiResourceScopes", x => x.Id);
                    // Ties each scope entry to its resource; deleting the resource removes the
                    // entries through the cascade.
                    table.ForeignKey(
                        name: "FK_ApiResourceScopes_ApiResources_ApiResourceId",
                        column: x => x.ApiResourceId,
                        principalTable: "ApiResources",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // ApiResourceSecrets stores secrets per API resource. Expiration is a nullable
            // timestamp with time zone, and Description, Value and Type are nullable text.
            migrationBuilder.CreateTable(
                name: "ApiResourceSecrets",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Description = table.Column<string>(type: "text", nullable: true),
                    Value = table.Column<string>(type: "text", nullable: true),
                    Expiration = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    Type = table.Column<string>(type: "text", nullable: true),
                    ApiResourceId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // Unlike ClientSecrets, this table has no Created column; the surrogate Id is
                    // its only key.
                    table.PrimaryKey("PK_ApiResourceSecrets", x => x.Id);
                    // Secrets are removed together with their API resource through this cascading
                    // key.
                    table.ForeignKey(
                        name: "FK_ApiResourceSecrets_ApiResources_ApiResourceId",
                        column: x => x.ApiResourceId,
                        principalTable: "ApiResources",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // ApiScopeClaims is the only child of ApiScopes, and its foreign key column is named
            // ScopeId rather than ApiScopeId.
            migrationBuilder.CreateTable(
                name: "ApiScopeClaims",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Type = table.Column<string>(type: "text", nullable: true),
                    ScopeId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // The key is the surrogate Id only, so the same claim Type can appear twice
                    // within one scope.
                    table.PrimaryKey("PK_ApiScopeClaims", x => x.Id);
                    // Deleting an ApiScopes row removes its claims; this is the only cascade that
                    // starts from ApiScopes.
                    table.ForeignKey(
                        name: "FK_ApiScopeClaims_ApiScopes_ScopeId",
                        column: x => x.ScopeId,
                        principalTable: "ApiScopes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // ClientClaims is the first of the seven Clients children. Unlike the resource claim
            // tables, it stores a Value alongside each Type.
            migrationBuilder.CreateTable(
                name: "ClientClaims",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Type = table.Column<string>(type: "text", nullable: true),
                    Value = table.Column<string>(type: "text", nullable: true),
                    ClientId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // The key is the surrogate Id only, so one client may hold several rows with
                    // the same Type and Value.
                    table.PrimaryKey("PK_ClientClaims", x => x.Id);
                    // The integer ClientId refers to Clients.Id, and the cascade clears a client's
                    // claims when the client row is deleted.
                    table.ForeignKey(
                        name: "FK_ClientClaims_Clients_ClientId",
                        column: x => x.ClientId,
                        principalTable: "Clients",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // One row per CORS origin allowed for a client, stored as nullable text.
            migrationBuilder.CreateTable(
                name: "ClientCorsOrigins",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Origin = table.Column<string>(type: "text", nullable: true),
                    ClientId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // Nothing makes an origin unique per client, so the same origin can be listed
                    // twice.
                    table.PrimaryKey("PK_ClientCorsOrigins", x => x.Id);
                    // Origins are deleted together with their client.
                    table.ForeignKey(
                        name: "FK_ClientCorsOrigins_Clients_ClientId",
                        column: x => x.ClientId,
                        principalTable: "Clients",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // One row per grant type allowed for a client.
            migrationBuilder.CreateTable(
                name: "ClientGrantTypes",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    GrantType = table.Column<string>(type: "text", nullable: true),
                    ClientId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // Grant type strings are neither checked against a list nor unique per client
                    // at the database level.
                    table.PrimaryKey("PK_ClientGrantTypes", x => x.Id);
                    // Grant types cascade with the client row.
                    table.ForeignKey(
                        name: "FK_ClientGrantTypes_Clients_ClientId",
                        column: x => x.ClientId,
                        principalTable: "Clients",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Post-logout redirect URIs of a client, one nullable text value per row.
            migrationBuilder.CreateTable(
                name: "ClientPostLogoutRedirectUris",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    PostLogoutRedirectUri = table.Column<string>(type: "text", nullable: true),
                    ClientId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // Keyed by identity Id alone, so duplicate URIs for one client are not
                    // rejected.
                    table.PrimaryKey("PK_ClientPostLogoutRedirectUris", x => x.Id);
                    // Cascades from Clients like every other client list.
                    table.ForeignKey(
                        name: "FK_ClientPostLogoutRedirectUris_Clients_ClientId",
                        column: x => x.ClientId,
                        principalTable: "Clients",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Redirect URIs of a client, one per row.
            migrationBuilder.CreateTable(
                name: "ClientRedirectUris",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    RedirectUri = table.Column<string>(type: "text", nullable: true),
                    ClientId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // Uses the same surrogate-key pattern as the other client lists.
                    table.PrimaryKey("PK_ClientRedirectUris", x => x.Id);
                    // Redirect URIs are deleted with their client.
                    table.ForeignKey(
                        name: "FK_ClientRedirectUris_Clients_ClientId",
                        column: x => x.ClientId,
                        principalTable: "Clients",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Scopes a client may request, stored as text as in ApiResourceScopes, with no foreign
            // key to ApiScopes or IdentityResources.
            migrationBuilder.CreateTable(
                name: "ClientScopes",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Scope = table.Column<string>(type: "text", nullable: true),
                    ClientId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // Surrogate key only; the same scope text may repeat for one client.
                    table.PrimaryKey("PK_ClientScopes", x => x.Id);
                    // Client scopes cascade with the client.
                    table.ForeignKey(
                        name: "FK_ClientScopes_Clients_ClientId",
                        column: x => x.ClientId,
                        principalTable: "Clients",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // ClientSecrets has the columns of ApiResourceSecrets plus a non-nullable Created
            // timestamp. Created has no default, so inserts must supply it.
            migrationBuilder.CreateTable(
                name: "ClientSecrets",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Description = table.Column<string>(type: "text", nullable: true),
                    Value = table.Column<string>(type: "text", nullable: true),
                    Expiration = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    Type = table.Column<string>(type: "text", nullable: true),
                    Created = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    ClientId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // Each secret row has its own identity Id, so a client can hold several
                    // secrets at once.
                    table.PrimaryKey("PK_ClientSecrets", x => x.Id);
                    // A client's secrets are deleted with the client.
                    table.ForeignKey(
                        name: "FK_ClientSecrets_Clients_ClientId",
                        column: x => x.ClientId,
                        principalTable: "Clients",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // IdentityResourceClaims is the last child table, created only after IdentityResources
            // exists.
            migrationBuilder.CreateTable(
                name: "IdentityResourceClaims",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Type = table.Column<string>(type: "text", nullable: true),
                    IdentityResourceId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // Surrogate key only, as in the other claim tables.
                    table.PrimaryKey("PK_IdentityResourceClaims", x => x.Id);
                    // Claims are removed when their identity resource is deleted.
                    table.ForeignKey(
                        name: "FK_IdentityResourceClaims_IdentityResources_IdentityResourceId",
                        column: x => x.IdentityResourceId,
                        principalTable: "IdentityResources",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The indexes come after all tables, since an index needs its table to exist. This
            // index and the other non-unique ones on foreign key columns let PostgreSQL find a
            // parent's children quickly, which speeds both lookups and cascade deletes. PostgreSQL
            // does not index referencing columns by itself.
            migrationBuilder.CreateIndex(
                name: "IX_ApiResourceClaims_ApiResourceId",
                table: "ApiResourceClaims",
                column: "ApiResourceId");

            // Two API resources cannot share a Name. Name is nullable, and PostgreSQL treats NULLs
            // as distinct in a unique index, so several rows with a null Name are still allowed.
            migrationBuilder.CreateIndex(
                name: "IX_ApiResources_Name",
                table: "ApiResources",
                column: "Name",
                unique: true);

            // Speeds up reading the scope names of a single API resource.
            migrationBuilder.CreateIndex(
                name: "IX_ApiResourceScopes_ApiResourceId",
                table: "ApiResourceScopes",
                column: "ApiResourceId");

            // Indexes ApiResourceId so that a resource's secrets can be found without scanning the
            // table.
            migrationBuilder.CreateIndex(
                name: "IX_ApiResourceSecrets_ApiResourceId",
                table: "ApiResourceSecrets",
                column: "ApiResourceId");

            // Indexes ScopeId, the foreign key of ApiScopeClaims to ApiScopes.
            migrationBuilder.CreateIndex(
                name: "IX_ApiScopeClaims_ScopeId",
                table: "ApiScopeClaims",
                column: "ScopeId");

            // Makes scope names unique, with the same rule for null names as IX_ApiResources_Name.
            migrationBuilder.CreateIndex(
                name: "IX_ApiScopes_Name",
                table: "ApiScopes",
                column: "Name",
                unique: true);

            // First of the seven indexes on the integer ClientId columns of the client child
            // tables.
            migrationBuilder.CreateIndex(
                name: "IX_ClientClaims_ClientId",
                table: "ClientClaims",
                column: "ClientId");

            // Lookup of CORS origins by client.
            migrationBuilder.CreateIndex(
                name: "IX_ClientCorsOrigins_ClientId",
                table: "ClientCorsOrigins",
                column: "ClientId");

            // Lookup of grant types by client.
            migrationBuilder.CreateIndex(
                name: "IX_ClientGrantTypes_ClientId",
                table: "ClientGrantTypes",
                column: "ClientId");

            // Lookup of post-logout redirect URIs by client.
            migrationBuilder.CreateIndex(
                name: "IX_ClientPostLogoutRedirectUris_ClientId",
                table: "ClientPostLogoutRedirectUris",
                column: "ClientId");

            // Lookup of redirect URIs by client.
            migrationBuilder.CreateIndex(
                name: "IX_ClientRedirectUris_ClientId",
                table: "ClientRedirectUris",
                column: "ClientId");

            // Makes the text ClientId unique across Clients, so a lookup by ClientId returns at
            // most one row. Rows whose ClientId is null are not blocked.
            migrationBuilder.CreateIndex(
                name: "IX_Clients_ClientId",
                table: "Clients",
                column: "ClientId",
                unique: true);

            // Lookup of scopes by client.
            migrationBuilder.CreateIndex(
                name: "IX_ClientScopes_ClientId",
                table: "ClientScopes",
                column: "ClientId");

            // Lookup of secrets by client.
            migrationBuilder.CreateIndex(
                name: "IX_ClientSecrets_ClientId",
                table: "ClientSecrets",
                column: "ClientId");

            // Indexes the foreign key of IdentityResourceClaims.
            migrationBuilder.CreateIndex(
                name: "IX_IdentityResourceClaims_IdentityResourceId",
                table: "IdentityResourceClaims",
                column: "IdentityResourceId");

            // Makes identity resource names unique; this is the last statement of Up.
            migrationBuilder.CreateIndex(
                name: "IX_IdentityResources_Name",
                table: "IdentityResources",
                column: "Name",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops the twelve child tables first, because dropping a parent while a foreign
            // key still references it fails. Dropping a table also drops its indexes, so no
            // separate index drops are needed.
            migrationBuilder.DropTable(
                name: "ApiResourceClaims");

            migrationBuilder.DropTable(
                name: "ApiResourceScopes");

            migrationBuilder.DropTable(
                name: "ApiResourceSecrets");

            // ApiScopeClaims must be gone before ApiScopes can be dropped further down.
            migrationBuilder.DropTable(
                name: "ApiScopeClaims");

            migrationBuilder.DropTable(
                name: "ClientClaims");

            migrationBuilder.DropTable(
                name: "ClientCorsOrigins");

            migrationBuilder.DropTable(
                name: "ClientGrantTypes");

            migrationBuilder.DropTable(
                name: "ClientPostLogoutRedirectUris");

            migrationBuilder.DropTable(
                name: "ClientRedirectUris");

            migrationBuilder.DropTable(
                name: "ClientScopes");

            migrationBuilder.DropTable(
                name: "ClientSecrets");

            // IdentityResourceClaims is the last child to go; after it no foreign keys remain.
            migrationBuilder.DropTable(
                name: "IdentityResourceClaims");

            // The parents are dropped only after all of their children are gone, so their order
            // among themselves does not matter.
            migrationBuilder.DropTable(
                name: "ApiResources");

            migrationBuilder.DropTable(
                name: "ApiScopes");

            migrationBuilder.DropTable(
                name: "Clients");

            migrationBuilder.DropTable(
                name: "IdentityResources");
        }
    }
}
