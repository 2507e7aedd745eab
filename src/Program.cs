/*
 * Sets up controllers with JWT bearer authentication, and sets the SQLite connection string before
 * the app starts serving.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ZENDARIX.Dingtalk.Core;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllers();
builder.Services.AddAuthentication().AddJwtBearer();
builder.Services.AddAuthorization();

AllCore.ConnectionString = builder.Configuration.GetConnectionString("Default");

var app = builder.Build();

// Authentication has to run before authorization, so the bearer token's user exists when
// [Authorize] attributes are checked.
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();

app.Run();

public partial class Program
{
}
