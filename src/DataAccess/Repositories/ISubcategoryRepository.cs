using PelvoTro.DataAccess.Entity;

namespace PelvoTro.DataAccess.Repositories;

/// <summary>
/// Reads subcategories and the products that name them.
/// </summary>
public interface ISubcategoryRepository
{
    /// <summary>
    /// Every subcategory.
    /// </summary>
    Task<List<Subcategory>> GetSubcategoriesInfo();

    /// <summary>
    /// The category's subcategories, and each one's active products by subcategory id.
    /// </summary>
    Task<(List<Subcategory> subcategories, Dictionary<Guid, List<Product>> productsBySubcategory)> GetSubcategoriesWithProductsAsync(Guid categoryId);
}
