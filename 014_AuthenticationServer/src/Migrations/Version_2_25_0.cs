/*
 * Adds a table of SAML provider settings when the migration is applied, and removes it when the
 * migration is reverted. Up declares every column with PostgreSQL type names such as character
 * varying, text, boolean and timestamp with time zone. It also sets the table's primary key. Down
 * is the exact inverse of Up: it drops the table, so moving back before this migration loses all
 * the rows it holds. Entity Framework calls Up when migrating forward past this migration and Down
 * when rolling back past it.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace AuthenticationServer.Migrations
{
    /// <inheritdoc />
    public partial class Version_2_25_0 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The columns are those of the SamlAuthenticationOptions entity. Defaults apply whenever
            // an insert omits a column: both signing flags become true and the clock skew 120
            // seconds. Created is set by the database clock, and LastModified stays null until code
            // sets it.
            migrationBuilder.CreateTable(
                name: "SamlAuthenticationOptions",
                columns: table => new
                {
                    Id = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    DisplayName = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    ProviderType = table.Column<int>(type: "integer", nullable: false),
                    EntityId = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    MetadataUrl = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                    MetadataXml = table.Column<string>(type: "text", nullable: true),
                    AssertionConsumerServiceUrl = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                    SingleLogoutServiceUrl = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                    AuthnRequestBinding = table.Column<int>(type: "integer", nullable: false),
                    WantAssertionsSigned = table.Column<bool>(type: "boolean", nullable: false, defaultValue: true),
                    WantResponseSigned = table.Column<bool>(type: "boolean", nullable: false, defaultValue: true),
                    SignAuthenticationRequests = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false),
                    NameIdFormat = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    SigningCertificatePath = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                    SigningCertificatePassword = table.Column<string>(type: "text", nullable: true),
                    EncryptionCertificatePath = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                    EncryptionCertificatePassword = table.Column<string>(type: "text", nullable: true),
                    AttributeMapping = table.Column<string>(type: "text", nullable: true),
                    RequiredAttributesJson = table.Column<string>(type: "text", nullable: true),
                    AllowUnsolicitedAuthnResponse = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false),
                    RequestedAuthnContextsJson = table.Column<string>(type: "text", nullable: true),
                    ClockSkewToleranceSeconds = table.Column<int>(type: "integer", nullable: false, defaultValue: 120),
                    DisplaySamlErrors = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false),
                    Created = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "CURRENT_TIMESTAMP"),
                    LastModified = table.Column<DateTime>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // The key is the Id string, which is non-nullable and at most 128 characters.
                    // Id has no default and no database-generated value, so every insert must
                    // supply one. A second row with an Id already in the table is rejected by the
                    // database. This differs from Created, which the database fills in for itself.
                    table.PrimaryKey("PK_SamlAuthenticationOptions", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The table goes together with its data, and nothing is copied out first. Applying Up
            // again therefore gives an empty table, with the column defaults only in effect for
            // rows inserted after that point.
            migrationBuilder.DropTable(
                name: "SamlAuthenticationOptions");
        }
    }
}
