/*
 * Queries products from PelvoTroContext, always starting from the active, not deleted set. Lookups
 * by names or ids fetch matching rows, then reorder them in memory to follow the input list.
 * Category filtering runs in the database, while GetFilteredProductsAsync loads a category's
 * products first and then applies the application and process type filters in memory.
 */
using Microsoft.EntityFrameworkCore;
using PelvoTro.DataAccess.Entity;
using PelvoTro.Helpers;
using PelvoTro.Models.Enums;

namespace PelvoTro.DataAccess.Repositories;

/// <summary>
/// Reads active, not deleted products from PelvoTroContext.
/// </summary>
public class ProductRepository : IProductRepository
{
    private readonly PelvoTroContext _context;

    public ProductRepository(PelvoTroContext context)
    {
        _context = context;
    }

    private IQueryable<Product> ActiveProducts => _context.Products.Where(p => p.IsActive && !p.IsDeleted);

    public async Task<List<Product>> GetSelectedProductsAsync(List<string> names)
    {
        if (!names.Any())
        {
            names = ProductConfiguration.GetComparisonProductNames();
        }

        var products = await ActiveProducts.Where(p => names.Contains(p.ProductName)).ToListAsync();
        // IndexOf gives each product its name's first position in the list, so names ["B", "A"]
        // return B before A.
        return products.OrderBy(p => names.IndexOf(p.ProductName)).ToList();
    }

    public async Task<List<Product>> GetProductsByIdsAsync(List<Guid> ids)
    {
        var products = await ActiveProducts.Where(p => ids.Contains(p.ProductId)).ToListAsync();
        // Ids that match no active product are simply missing from the result.
        return products.OrderBy(p => ids.IndexOf(p.ProductId)).ToList();
    }

    public async Task<List<Product>> GetProductsByCategoryAsync(Guid? categoryId)
    {
        var query = ActiveProducts;
        if (categoryId.HasValue)
        {
            // Guid.ToString() is lower case, so the stored id is lowered to ignore its casing.
            var id = categoryId.Value.ToString();
            query = query.Where(p => p.ProductFinderCategory != null && p.ProductFinderCategory.ToLower() == id);
        }

        return await query.ToListAsync();
    }

    public async Task<List<Product>> GetFilteredProductsAsync(Guid? categoryId, List<int>? applicationTypeIds, ProcessType? processType)
    {
        // The rest of this method runs on loaded objects, so StringComparer and Split need no
        // database translation.
        IEnumerable<Product> products = await GetProductsByCategoryAsync(categoryId);

        // Every non-negative application id must be among the product's icon filter ids.
        var applicationIds = applicationTypeIds?.Where(id => id >= 0).Select(id => id.ToString()).ToList() ?? new List<string>();
        if (applicationIds.Any())
        {
            // For ids [3, -1], only "3" is required, and a list of only negative ids leaves the
            // products unfiltered.
            products = products.Where(p => p.ProductFinderIconFilterProcess != null
                && applicationIds.All(id => p.ProductFinderIconFilterProcess.Contains(id, StringComparer.OrdinalIgnoreCase)));
        }

        // The process type's code must be among the product's comma separated codes; a code
        // outside 0 to 2 matches nothing.
        if (processType.HasValue)
        {
            var code = (int)processType.Value;
            // With "1, 2", the split and trim give "1" and "2", so Batch matches and None does
            // not.
            products = products.Where(p => code >= 0 && code <= 2 && p.ProductFinderBatchOrContinuous != null
                && p.ProductFinderBatchOrContinuous.Split(',', StringSplitOptions.RemoveEmptyEntries)
                    .Select(v => v.Trim()).Contains(code.ToString()));
        }

        return products.ToList();
    }
}
