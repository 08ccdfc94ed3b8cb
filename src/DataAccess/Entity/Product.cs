namespace PelvoTro.DataAccess.Entity;

/// <summary>
/// An excipient powder with its finder ids, measured facets and PSD points. A facet of
/// -9999.00 means no measurement.
/// </summary>
public class Product
{
    public Guid ProductId { get; set; }

    public string ProductName { get; set; } = string.Empty;

    public string? ProductDisplayName { get; set; }

    public string? Image { get; set; }

    public string? Subtitle { get; set; }

    /// <summary>
    /// The category id as text.
    /// </summary>
    public string? ProductFinderCategory { get; set; }

    /// <summary>
    /// Subcategory ids as text.
    /// </summary>
    public string[]? ProductFinderSubcategory { get; set; }

    /// <summary>
    /// Route of administration, application and process values as text.
    /// </summary>
    public string[]? ProductFinderAdministration { get; set; }

    public string[]? ProductFinderApplication { get; set; }

    public string[]? ProductFinderProcess { get; set; }

    /// <summary>
    /// Application ids as text, all of which a product card filter requires.
    /// </summary>
    public string[]? ProductFinderIconFilterProcess { get; set; }

    /// <summary>
    /// Comma separated ProcessType codes, e.g. "1, 2".
    /// </summary>
    public string? ProductFinderBatchOrContinuous { get; set; }

    public decimal? X10Facet { get; set; }

    public decimal? X50Facet { get; set; }

    public decimal? X90Facet { get; set; }

    public decimal? BulkDensityFacet { get; set; }

    public decimal? TappedDensityFacet { get; set; }

    public decimal? HausnerRatioFacet { get; set; }

    public decimal? KfFacet { get; set; }

    public decimal? FfcFacet { get; set; }

    public decimal? TtsFacet { get; set; }

    public string? NitriteFacet { get; set; }

    public int ProductOrder { get; set; }

    /// <summary>
    /// JSON array of PSD points, objects with keys such as c01 and x01.
    /// </summary>
    public string? PsdProperties { get; set; }

    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    public string? productimportguid { get; set; }

    public string? salesforceid { get; set; }
}
