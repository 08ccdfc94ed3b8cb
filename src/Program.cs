/*
 * Configures and starts the web app: MVC with views, session on an in-memory distributed cache,
 * the SQLite catalogue context, and request-scoped repositories and chart service. Before any
 * request is served, a first start creates the database and loads the sample data. The pipeline
 * then runs static files, routing and session, and finally the default controller route.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using PelvoTro.DataAccess;
using PelvoTro.DataAccess.Entity;
using PelvoTro.DataAccess.Repositories;
using PelvoTro.Helpers;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllersWithViews();
// Session keeps its data in the distributed cache, so AddSession depends on this registration.
builder.Services.AddDistributedMemoryCache();
builder.Services.AddSession();
// The connection string named PelvoTro selects the SQLite file; AppFactory points it at a
// temporary file for each test class.
builder.Services.AddDbContext<PelvoTroContext>(options =>
    options.UseSqlite(builder.Configuration.GetConnectionString("PelvoTro")));
builder.Services.AddScoped<IProductRepository, ProductRepository>();
builder.Services.AddScoped<ICategoryRepository, CategoryRepository>();
builder.Services.AddScoped<ISubcategoryRepository, SubcategoryRepository>();
builder.Services.AddScoped<IFilterConfigurationRepository, FilterConfigurationRepository>();
builder.Services.AddScoped<IChartService, ChartService>();

var app = builder.Build();

// A new database is filled from the sample data; an existing one is left as it is.
using (var scope = app.Services.CreateScope())
{
    var context = scope.ServiceProvider.GetRequiredService<PelvoTroContext>();
    // EnsureCreated builds the schema from the model and returns true only when it has just made
    // the database, so the sample data is loaded once.
    if (context.Database.EnsureCreated())
    {
        using var sample = JsonDocument.Parse(File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, "Data", "sample-data.json")));
        var data = sample.RootElement;
        // Deserialize runs with default options, so the JSON property names must match the entity
        // property names exactly, including case.
        context.Categories.AddRange(data.GetProperty("Categories").Deserialize<List<Category>>()!);
        context.Subcategories.AddRange(data.GetProperty("Subcategories").Deserialize<List<Subcategory>>()!);
        context.Products.AddRange(data.GetProperty("Products").Deserialize<List<Product>>()!);
        context.FilterConfigurations.AddRange(data.GetProperty("FilterConfigurations").Deserialize<List<FilterConfiguration>>()!);
        // A single SaveChanges writes all four tables together.
        context.SaveChanges();
    }
}

// In Development the exception handler page is not used.
if (!app.Environment.IsDevelopment())
{
    app.UseExceptionHandler("/Home/Error");
}

app.UseStaticFiles();
app.UseRouting();
// Session is placed after routing and before the route mapping so that controller actions can read
// and write it.
app.UseSession();

app.MapControllerRoute(
    name: "default",
    pattern: "{controller=Home}/{action=Index}/{id?}");

app.Run();
