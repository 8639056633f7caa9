/*
 * Part of the initial EF Core migration for the predictor context; it builds string columns stored
 * as jsonb on PostgreSQL and as the provider's default string type elsewhere.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using MideNo.Extensions.EntityFramework;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;
using Microsoft.EntityFrameworkCore.Infrastructure;
using MideNo.Predictor.EntityFramework;

namespace MideNo.Api.Server.Migrations
{
    [DbContext(typeof(PredictorContext))]
    [Migration("20180223154020_Initial")]
    public partial class Initial : Migration
    {
        OperationBuilder<AddColumnOperation> CreateJsonBColumn(ColumnsBuilder table)
        {
            // ActiveProvider names the database provider running this migration, so the column
            // type is chosen at migration time.
            return DbContextExtensions.IsPostgreSql(ActiveProvider) ? table.Column<string>("jsonb") : table.Column<string>();
        }
    }
}
