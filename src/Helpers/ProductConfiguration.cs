namespace PelvoTro.Helpers;

/// <summary>
/// Centralized configuration for product-specific settings like colors and comparison selections
/// </summary>
public static class ProductConfiguration
{
    /// <summary>
    /// Get the curated list of 6 products for comparison view
    /// </summary>
    public static List<string> GetComparisonProductNames()
    {
        // A new list each call, so callers may change it without affecting others.
        return new List<string>
        {
            "SuperTab® 30GR",
            "Pharmcel® 102",
            "SuperTab® 21AN",
            "SuperTab® 11SD EU",
            "Lactopress® SD250",
            "Pharmcel® sMCC90"
        };
    }

    /// <summary>
    /// Get color mappings for products (ColorHex values from table design)
    /// </summary>
    public static Dictionary<string, string> GetProductColors()
    {
        // Keys compare case-insensitively, so lookups by name ignore letter case; names must match
        // otherwise exactly, including the registered sign.
        return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "SuperTab® 30GR", "#4c7189" },
            { "Pharmcel® 102", "#9cbccd" },
            { "SuperTab® 21AN", "#f04e37" },
            { "SuperTab® 11SD EU", "#31a4a0" },
            { "Lactopress® SD250", "#9fd9db" },
            { "Pharmcel® sMCC90", "#febab1" }
        };
    }

    /// <summary>
    /// Get color for a product by name, with fallback to palette
    /// </summary>
    public static string GetProductColor(string productName, string defaultColor = "#4472c4")
    {
        var colors = GetProductColors();
        // Products not in the map get the given default rather than a palette colour.
        return colors.TryGetValue(productName, out var color) ? color : defaultColor;
    }

    /// <summary>
    /// Generate default colors for products without explicit assignment
    /// Uses 12-color palette for consistent chart styling
    /// </summary>
    public static string GetDefaultColor(int index)
    {
        // The first six entries match the fixed product colours, so palette-coloured charts reuse
        // the same hues in the same order.
        string[] defaultColors = { 
            "#4c7189",  // Teal Blue
            "#9cbccd",  // Sky Blue
            "#f04e37",  // Red-Orange
            "#31a4a0",  // Teal
            "#9fd9db",  // Light Cyan
            "#febab1",  // Peach
            "#8b4513",  // Brown
            "#ff1493",  // Pink
            "#00ced1",  // Dark Turquoise
            "#ff6347",  // Tomato
            "#7b68ee",  // Medium Slate Blue
            "#00fa9a"   // Medium Spring Green
        };
        // Wraps after twelve, so the thirteenth dataset repeats the first colour; a negative index
        // would throw.
        return defaultColors[index % defaultColors.Length];
    }
}
