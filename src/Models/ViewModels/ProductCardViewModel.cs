namespace PelvoTro.Models.ViewModels;

/// <summary>
/// One product card with rounded facets; IsMatch tells whether it passes the filters.
/// </summary>
public class ProductCardViewModel
{
    public Guid ProductId { get; set; }

    public string ProductName { get; set; } = string.Empty;

    public string? ProductDisplayName { get; set; }

    public string? Image { get; set; }

    /// <summary>
    /// The category's name where it is known, else the stored category id.
    /// </summary>
    public string? ProductFinderCategory { get; set; }

    public string? Subtitle { get; set; }

    public string[]? ProductFinderIconFilterProcess { get; set; }

    public decimal? X10Facet { get; set; }

    public decimal? X50Facet { get; set; }

    public decimal? X90Facet { get; set; }

    public decimal? BulkDensityFacet { get; set; }

    public decimal? HausnerRatioFacet { get; set; }

    public int ProductOrder { get; set; }

    public bool IsMatch { get; set; }
}
