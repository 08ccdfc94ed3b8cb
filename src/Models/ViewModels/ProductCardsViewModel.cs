namespace PelvoTro.Models.ViewModels;

/// <summary>
/// A category's product cards, grouped by subcategory.
/// </summary>
public class ProductCardsViewModel
{
    public Guid CategoryId { get; set; }

    public string CategoryName { get; set; } = string.Empty;

    public List<SubcategoryGroupViewModel> SubcategoryGroups { get; set; } = new();
}
