using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using PelvoTro.DataAccess;

namespace PelvoTro.Tests;

/// <summary>
/// The app as Program joins it, on its own temporary SQLite file that the app's start fills from
/// the sample data.
/// </summary>
public class AppFactory : WebApplicationFactory<Program>
{
    public const string Lactose = "c1a00000-0000-4000-8000-000000000001";
    public const string Cellulose = "c1a00000-0000-4000-8000-000000000002";

    private readonly string _databasePath = Path.Combine(Path.GetTempPath(), $"pelvotro-test-{Guid.NewGuid():N}.db");

    /// <summary>
    /// The id of sample product n (1 to 9).
    /// </summary>
    public static string Product(int n) => $"9d000000-0000-4000-8000-0000000000{n:D2}";

    public static string Ids(params int[] products) => string.Join("&", products.Select(n => $"productIds={Product(n)}"));

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:PelvoTro", $"Data Source={_databasePath}");
    }

    public async Task<JsonElement> GetJsonAsync(string url) => await CreateClient().GetFromJsonAsync<JsonElement>(url);

    public async Task AddAsync(object entity)
    {
        using var scope = Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<PelvoTroContext>();
        context.Add(entity);
        await context.SaveChangesAsync();
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        SqliteConnection.ClearAllPools();
        File.Delete(_databasePath);
    }
}
