using PelvoTro.DataAccess.Entity;

namespace PelvoTro.DataAccess.Repositories;

/// <summary>
/// Reads categories.
/// </summary>
public interface ICategoryRepository
{
    /// <summary>
    /// Active categories ordered by name.
    /// </summary>
    Task<List<Category>> GetActiveCategoriesAsync();
}
