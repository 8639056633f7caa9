// An example host of the job-monitoring API (024): the Hangfire jobs kept in a PostgreSQL database,
// by default the API server's, shown under /api/hangfire. It runs no jobs itself.
using Extensions.EntityFramework.Configuration;
using Extensions.Hangfire;
using Hangfire;
using Hangfire.Monitoring.Api.Extensions;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddConnectionStrings(builder.Configuration);
// Hangfire on PostgreSQL as 002 sets it up, in the schema where the API server keeps its jobs; no server.
builder.Services.AddHangfire((provider, configuration) => configuration.ConfigureConnection(provider, "DefaultConnection", "jobs"));
builder.Services.AddControllers().AddNewtonsoftJson().AddHalJsonFormatters().ConfigureHangfireApi();

var app = builder.Build();
app.MapControllers();
app.Run();
