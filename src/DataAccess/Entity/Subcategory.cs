namespace PelvoTro.DataAccess.Entity;

/// <summary>
/// A subcategory of a category; products name it by id in ProductFinderSubcategory.
/// </summary>
public class Subcategory
{
    public Guid SubcategoryId { get; set; }

    public Guid CategoryId { get; set; }

    public string SubcategoryName { get; set; } = string.Empty;

    public int SubcategoryOrder { get; set; }
}
