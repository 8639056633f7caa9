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
            // Defaults apply whenever an insert omits a column: OverlapSeconds becomes 120 and
            // both Sp certificate flags become true. CreatedUtc is set by the database clock, and
            // LastModifiedUtc stays null until code sets it. Values longer than a varchar limit
            // are rejected by PostgreSQL rather than cut short. Npgsql writes timestamp with time
            // zone only from DateTime values of kind Utc.
            migrationBuilder.CreateTable(
                name: "SamlAuthenticationOptions",
                columns: table => new
                {
                    Id = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    BrandLabel = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: true),
                    Provider = table.Column<int>(type: "integer", nullable: false),
                    SignOnLinkDisplayText = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    SpCertificateValidCommonNames = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                    SpCertificateValidCommonNamesToken = table.Column<string>(type: "text", nullable: true),
                    IdpSsoServiceUrl = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                    IdpLogoffServiceUrl = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                    SpSignatureMethod = table.Column<int>(type: "integer", nullable: false),
                    SpCertificateLectureAlways = table.Column<bool>(type: "boolean", nullable: false, defaultValue: true),
                    SpThumbprintName = table.Column<bool>(type: "boolean", nullable: false, defaultValue: true),
                    AutoCreateUser = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false),
                    AssertionMappingClaimIdentifier = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    IdpSigningCertificateThumbprint = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                    IdpSigningCertificateThumbprintToken = table.Column<string>(type: "text", nullable: true),
                    SpCertificateIssuedByCaThumbprint = table.Column<string>(type: "character varying(1000)", maxLength: 1000, nullable: true),
                    IdpEntityId = table.Column<string>(type: "text", nullable: true),
                    SpAuthenticationLoaIdentifies = table.Column<string>(type: "text", nullable: true),
                    SpRequest = table.Column<string>(type: "text", nullable: true),
                    CompressSamlResponseForSizeLimit = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false),
                    SpEntityId = table.Column<string>(type: "text", nullable: true),
                    OverlapSeconds = table.Column<int>(type: "integer", nullable: false, defaultValue: 120),
                    AllowIDPInitiatedSSO = table.Column<bool>(type: "boolean", nullable: false, defaultValue: false),
                    CreatedUtc = table.Column<DateTime>(type: "timestamp with time zone", nullable: false, defaultValueSql: "CURRENT_TIMESTAMP"),
                    LastModifiedUtc = table.Column<DateTime>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // Id is a caller-supplied string of up to 128 characters with no generated
                    // value, so every insert must provide one. A duplicate Id fails the insert.
                    table.PrimaryKey("PK_SamlAuthenticationOptions", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back deletes every stored SAML setting along with the table, and a later Up
            // does not restore them.
            migrationBuilder.DropTable(
                name: "SamlAuthenticationOptions");
        }
    }
}
