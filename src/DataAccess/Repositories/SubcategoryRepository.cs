/*
 * Reads subcategories and groups the active, not deleted products under each subcategory of one
 * category by matching the subcategory id as text.
 */
using Microsoft.EntityFrameworkCore;
using PelvoTro.DataAccess.Entity;

namespace PelvoTro.DataAccess.Repositories;

/// <summary>
/// Reads subcategories from PelvoTroContext.
/// </summary>
public class SubcategoryRepository : ISubcategoryRepository
{
    private readonly PelvoTroContext _context;

    public SubcategoryRepository(PelvoTroContext context)
    {
        _context = context;
    }

    public async Task<List<Subcategory>> GetSubcategoriesInfo()
    {
        return await _context.Subcategories.ToListAsync();
    }

    public async Task<(List<Subcategory> subcategories, Dictionary<Guid, List<Product>> productsBySubcategory)> GetSubcategoriesWithProductsAsync(Guid categoryId)
    {
        var subcategories = await _context.Subcategories.Where(s => s.CategoryId == categoryId).ToListAsync();
        // This loads every active product that names any subcategory, from all categories, and the
        // matching then happens in memory.
        var products = await _context.Products
            .Where(p => p.IsActive && !p.IsDeleted && p.ProductFinderSubcategory != null)
            .ToListAsync();

        // A product that names two of the category's subcategories lands in both lists, and a
        // subcategory that no product names maps to an empty list. Guid.ToString gives the
        // lower-case hyphenated form, and the comparison ignores case.
        var productsBySubcategory = subcategories.ToDictionary(
            s => s.SubcategoryId,
            s => products.Where(p => p.ProductFinderSubcategory!.Contains(s.SubcategoryId.ToString(), StringComparer.OrdinalIgnoreCase)).ToList());
        return (subcategories, productsBySubcategory);
    }
}
