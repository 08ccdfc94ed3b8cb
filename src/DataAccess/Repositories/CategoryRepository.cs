/*
 * Returns the active categories sorted by name through the request-scoped PelvoTroContext; the
 * filter and the sort both run in the database query before ToListAsync builds the list.
 */
using Microsoft.EntityFrameworkCore;
using PelvoTro.DataAccess.Entity;

namespace PelvoTro.DataAccess.Repositories;

/// <summary>
/// Reads categories from PelvoTroContext.
/// </summary>
public class CategoryRepository : ICategoryRepository
{
    private readonly PelvoTroContext _context;

    public CategoryRepository(PelvoTroContext context)
    {
        _context = context;
    }

    public async Task<List<Category>> GetActiveCategoriesAsync()
    {
        return await _context.Categories.Where(c => c.IsActive).OrderBy(c => c.CategoryName).ToListAsync();
    }
}
