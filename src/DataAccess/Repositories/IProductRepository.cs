using PelvoTro.DataAccess.Entity;
using PelvoTro.Models.Enums;

namespace PelvoTro.DataAccess.Repositories;

/// <summary>
/// Reads active, not deleted products.
/// </summary>
public interface IProductRepository
{
    /// <summary>
    /// Products with the given names, in the order of the names; an empty list means the
    /// comparison products of ProductConfiguration.
    /// </summary>
    Task<List<Product>> GetSelectedProductsAsync(List<string> names);

    /// <summary>
    /// Products with the given ids, in the order of the ids.
    /// </summary>
    Task<List<Product>> GetProductsByIdsAsync(List<Guid> ids);

    /// <summary>
    /// Products of a category, or of every category when none is given.
    /// </summary>
    Task<List<Product>> GetProductsByCategoryAsync(Guid? categoryId);

    /// <summary>
    /// Products of a category carrying every given application id and, when given, the process
    /// type's code.
    /// </summary>
    Task<List<Product>> GetFilteredProductsAsync(Guid? categoryId, List<int>? applicationTypeIds, ProcessType? processType);
}
