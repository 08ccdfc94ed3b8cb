namespace PelvoTro.Models.ViewModels;

/// <summary>
/// The product cards of one subcategory, or of Other Products.
/// </summary>
public class SubcategoryGroupViewModel
{
    public Guid SubcategoryId { get; set; }

    public string SubcategoryName { get; set; } = string.Empty;

    public int SubcategoryOrder { get; set; }

    public List<ProductCardViewModel> Products { get; set; } = new();

    public bool HasMatchingProducts { get; set; }
}
