/*
 * Entity Framework Core context for the four catalogue tables; Program registers it per request on
 * SQLite and fills a newly created database from sample data.
 */
using Microsoft.EntityFrameworkCore;
using PelvoTro.DataAccess.Entity;

namespace PelvoTro.DataAccess;

/// <summary>
/// The catalogue database.
/// </summary>
public class PelvoTroContext : DbContext
{
    public PelvoTroContext(DbContextOptions<PelvoTroContext> options) : base(options)
    {
    }

    public DbSet<Product> Products => Set<Product>();

    public DbSet<Category> Categories => Set<Category>();

    public DbSet<Subcategory> Subcategories => Set<Subcategory>();

    public DbSet<FilterConfiguration> FilterConfigurations => Set<FilterConfiguration>();
}
