namespace PelvoTro.DataAccess.Entity;

/// <summary>
/// A product category of the catalogue.
/// </summary>
public class Category
{
    public Guid CategoryId { get; set; }

    public string CategoryName { get; set; } = string.Empty;

    public bool IsActive { get; set; }
}
