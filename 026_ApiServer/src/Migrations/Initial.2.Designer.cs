using Core.EntityFramework;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Predictor.EntityFramework;

namespace Api.Server.Migrations
{
    [DbContext(typeof(PredictorContext))]
    [Migration("20180223154020_Initial")]
  public partial class Initial : Migration
  {
  }
}
