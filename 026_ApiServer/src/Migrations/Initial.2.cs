using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Predictor.EntityFramework;

namespace Api.Server.Migrations
{
    [DbContext(typeof(PredictorContext))]
    [Migration("20180223154020_Initial")]
    public partial class Initial : Migration
    {
        #region Datastructures

        #endregion
    }
}
