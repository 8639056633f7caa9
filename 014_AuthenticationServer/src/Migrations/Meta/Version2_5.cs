/*
 * Adds a table that records applied versions. Up creates it with the version text and an apply
 * time that keeps its time zone, and Down drops it, so reverting this migration loses any recorded
 * history.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace AuthenticationServer.Migrations.Meta.Migrations
{
    /// <inheritdoc />
    public partial class Version2_5 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "__VersionHistory",
                columns: table => new
                {
                    Version = table.Column<string>(type: "text", nullable: false),
                    Applied = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    // Keying on Version allows one row per version, so inserting the same version
                    // twice fails.
                    table.PrimaryKey("PK___VersionHistory", x => x.Version);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "__VersionHistory");
        }
    }
}
