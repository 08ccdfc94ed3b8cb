using PelvoTro.DataAccess.Entity;
using System.Globalization;
using System.Text.Json;

namespace PelvoTro.Helpers;

/// <summary>
/// Helper class for building Chart.js datasets from product PSD data
/// </summary>
public static class ChartHelper
{
    /// <summary>
    /// Build Chart.js datasets from products' PSD data (Dv50 vs Cumulative)
    /// </summary>
    public static string BuildPsdChartData(IEnumerable<Product>? products)
    {
        // Null or empty input yields an empty JSON array, never null, so the page can embed it
        // directly.
        if (products == null || !products.Any())
        {
            return "[]";
        }

        var datasets = new List<object>();
        // Named products keep a fixed colour; only unnamed ones advance colorIndex, so palette
        // slots are not skipped for them.
        var colors = GetProductColors();
        int colorIndex = 0;

        foreach (var product in products)
        {
            // Products with no stored PSD text add no dataset and use no colour slot.
            if (string.IsNullOrWhiteSpace(product.PsdProperties))
            {
                continue;
            }

            try
            {
                var psdData = ParsePsdProperties(product.PsdProperties);
                // An array with no object entries parses to an empty list; such products are
                // skipped like missing data.
                if (!psdData.Any())
                {
                    continue;
                }

                // Check if C values need to be capped at 100 (0-100 display)
                var maxC = psdData.Max(p => p.C);
                
                // Convert to chart data points
                // X = log scale (Dv50 in micrometers)
                // C = linear scale (cumulative percentage): normalize to 0-100 if max C > 100, otherwise use C as-is
                var chartData = psdData.Select(p => new
                {
                    x = (double)p.X,
                    y = maxC > 100 ? (double)(p.C * 100 / maxC) : (double)p.C
                }).ToList();

                // Get color for this product
                string borderColor = colors.ContainsKey(product.ProductName) 
                    ? colors[product.ProductName] 
                    : GetDefaultColor(colorIndex++);

                // Create dataset with spline interpolation (tension = 0.4) for smooth S-curved lines
                var dataset = new
                {
                    label = product.ProductName,
                    data = chartData,
                    borderColor = borderColor,
                    backgroundColor = "transparent",
                    borderWidth = 2,
                    pointRadius = 5,
                    pointHoverRadius = 8,
                    tension = 0.4 // Bezier curve tension for smooth spline curves
                };

                datasets.Add(dataset);
            }
            catch
            {
                // Skip products with invalid PSD data
                continue;
            }
        }

        // Camel case keeps the anonymous property names in the lower case Chart.js reads.
        return JsonSerializer.Serialize(datasets, new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        });
    }

    /// <summary>
    /// Parse PSD properties JSON and convert to PSD data points
    /// </summary>
    private static List<PsdDataPoint> ParsePsdProperties(string psdPropertiesJson)
    {
        var points = new List<PsdDataPoint>();

        try
        {
            using var doc = JsonDocument.Parse(psdPropertiesJson);
            var root = doc.RootElement;

            if (root.ValueKind == JsonValueKind.Array)
            {
                foreach (var element in root.EnumerateArray())
                {
                    if (element.ValueKind == JsonValueKind.Object)
                    {
                        // Extract C (cumulative) and X (size/Dv50) values
                        decimal cValue = 0;
                        decimal xValue = 0;
                        
                        foreach (var property in element.EnumerateObject())
                        {
                            var propName = property.Name.ToLowerInvariant();
                            var propValue = property.Value.ToString();
                            
                            if (decimal.TryParse(propValue, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal decValue))
                            {
                                // Keys match case-insensitively after lowering, so "C50" and "c50"
                                // both count; a later matching key in the same object overwrites
                                // an earlier one.
                                if (propName.StartsWith("c") && IsValidPsdIndex(propName, 50))
                                {
                                    cValue = decValue;
                                }
                                else if (propName.StartsWith("x") && IsValidPsdIndex(propName, 50))
                                {
                                    xValue = decValue;
                                }
                            }
                        }
                        
                        // Always true unless both values are negative; an object with no matching
                        // keys still adds a point at (0, 0).
                        if (xValue >= 0 || cValue >= 0)
                        {
                            points.Add(new PsdDataPoint { C = cValue, X = xValue });
                        }
                    }
                }
            }
        }
        catch
        {
            // Ignore parsing errors
        }

        // Points are ordered by size so the line is drawn left to right; parse failures return
        // whatever was read before the error.
        return points.OrderBy(p => p.X).ToList(); // Sort by X value for proper curve rendering
    }

    private class PsdDataPoint
    {
        public decimal C { get; set; }
        public decimal X { get; set; }
    }

    /// <summary>
    /// Check if property name is a valid PSD index (e.g., C50, X50, c01, x01)
    /// </summary>
    private static bool IsValidPsdIndex(string propertyName, int maxIndex)
    {
        if (string.IsNullOrWhiteSpace(propertyName) || propertyName.Length < 2)
        {
            return false;
        }

        // Everything after the first letter must be an integer, so "c05" and "c5" are the same
        // index and "c50a" is rejected.
        var indexStr = propertyName.Substring(1);
        if (!int.TryParse(indexStr, out var index))
        {
            return false;
        }

        return index >= 0 && index <= maxIndex;
    }

    /// <summary>
    /// Get color mappings for products
    /// </summary>
    private static Dictionary<string, string> GetProductColors()
    {
        // Delegate to centralized configuration for consistency
        return ProductConfiguration.GetProductColors();
    }

    /// <summary>
    /// Generate default colors for products without explicit assignment
    /// Uses 12-color palette for consistent chart styling
    /// </summary>
    private static string GetDefaultColor(int index)
    {
        // Delegate to centralized configuration for consistency
        return ProductConfiguration.GetDefaultColor(index);
    }
}
