using PelvoTro.DataAccess.Entity;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace PelvoTro.Helpers;

/// <summary>
/// Service for building chart configuration from product PSD data
/// </summary>
public class ChartService : IChartService
{
    /// <summary>
    /// Builds chart data JSON and axis bounds for Powder Size Distribution chart
    /// </summary>
    public ChartDataResult BuildPsdChartData(IEnumerable<Product>? products)
    {
        if (products == null)
        {
            return new ChartDataResult
            {
                ChartDataJson = "[]",
                XMin = 0.1,
                XMax = 1000,
                YMin = 0,
                YMax = 100
            };
        }

        // Materialised once because the products are walked in two passes below.
        var productList = products.ToList();
        if (!productList.Any())
        {
            return new ChartDataResult
            {
                ChartDataJson = "[]",
                XMin = 0.1,
                XMax = 1000,
                YMin = 0,
                YMax = 100
            };
        }

        var datasets = new List<object>();
        int colorIndex = 0;
        var allXValues = new List<double>();
        var allYValues = new List<double>();

        // First pass: collect max C values from all products (filter invalid products)
        var productsWithPsd = new List<(double maxC, List<PsdDataPoint> psdData)>();
        
        // The first pass only finds the largest C across all products; it decides how every
        // product is scaled in the second pass.
        foreach (var product in productList)
        {
            // Skip products without valid PSD data
            if (string.IsNullOrWhiteSpace(product.PsdProperties))
                continue;
                
            try 
            { 
                var psdData = ParsePsdProperties(product.PsdProperties);
                if (!psdData.Any())
                    continue;
                    
                var maxC = psdData.Max(p => p.C);
                productsWithPsd.Add(((double)maxC, psdData));
            } 
            catch 
            { 
                continue; // Skip invalid PSD products
            }
        }
        
        // With no parseable products the maximum falls back to 100, which keeps
        // hasAnyProductAbove100 false.
        var maxCValue = productsWithPsd.Any() ? productsWithPsd.Max(p => p.maxC) : 100;

        // Check if any product needs higher Y scale
        bool hasAnyProductAbove100 = maxCValue > 100;

        // Second pass: build chart data
        foreach (var product in productList)
        {
            if (string.IsNullOrWhiteSpace(product.PsdProperties))
                continue;

            try
            {
                // Parsed again rather than reusing productsWithPsd, so a product skipped in the
                // first pass is skipped here too.
                var psdData = ParsePsdProperties(product.PsdProperties);
                if (!psdData.Any())
                    continue;

                // While hasAnyProductAbove100 is false, maxC is at most 100, so the branch that
                // divides by maxC is not reached and C is used as is.
                var maxC = psdData.Max(p => p.C);
                
                // Cap X or C at 100 (scale to 0-100)
                // If any product has max C>100, ALL products scale to that higher Y value
                // If all products max C=100, normal scaling to 0-100
                var chartData = psdData.Select(p => new
                {
                    x = (double)p.X,
                    y = hasAnyProductAbove100 
                        ? (double)p.C  // Keep original C values when any product exceeds 100
                        : (maxC > 100 
                            ? (double)(p.C * 100 / maxC)  // All products at 100, scale down to 0-100
                            : (double)p.C)  // Default: use as-is
                }).ToList();
                
                // Collect X and Y values for axis bounds
                foreach (var point in chartData)
                {
                    // Only positive sizes set the X bounds, since a log axis cannot show zero or
                    // below; those points are still plotted.
                    if (point.x > 0) allXValues.Add(point.x);
                    allYValues.Add(point.y);
                }

                // Colours come from the palette in dataset order, not by product name, so a
                // product's colour depends on its position in the list.
                string borderColor = GetDefaultColor(colorIndex++);

                var dataset = new
                {
                    label = product.ProductName,
                    data = chartData,
                    borderColor = borderColor,
                    backgroundColor = "transparent",
                    fill = false,
                    borderWidth = 2,
                    pointRadius = 0,
                    pointHoverRadius = 0,
                    pointBorderWidth = 0,
                    pointBackgroundColor = "transparent",
                    pointHitRadius = 15,
                    tension = 0
                };

                datasets.Add(dataset);
            }
            catch
            {
                continue;
            }
        }

        // Calculate axis bounds - round to standard log-scale values
        double xMin = 0.1, xMax = 1000, yMin = 0, yMax = 100;
        
        if (allXValues.Any())
        {
            var dataMinX = allXValues.Min();
            var dataMaxX = allXValues.Max();
            
            // Round to nearest standard decade values
            xMin = Math.Max(0.1, dataMinX);  // Floor at 0.1
            // The upper bound is at least 1000 and may only grow with the data; the lower bound is
            // at least 0.1.
            xMax = Math.Max(1000, dataMaxX);  // Ceiling at 1000
            
            // Round to next decade if needed
            if (xMax > 0)
            {
                // Rounds up to a whole decade, e.g. 2500 gives 10^4 = 10000; a value already a
                // decade stays the same.
                xMax = Math.Pow(10, Math.Ceiling(Math.Log10(xMax)));
            }
        }
        
        if (allYValues.Any())
        {
            var dataMinY = allYValues.Min();
            var dataMaxY = allYValues.Max();

            // Y starts at 0 unless some value is negative.
            yMin = Math.Min(0, dataMinY);
            // Rounded up to a multiple of ten, e.g. a peak of 104.3 gives 110.
            yMax = Math.Max(100, dataMaxY);
            
            // Round up to nearest 10 for cleaner axis bounds
            yMax = Math.Ceiling(yMax / 10) * 10;
        }

        var jsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        var chartDataJson = JsonSerializer.Serialize(datasets, jsonOptions);

        return new ChartDataResult
        {
            ChartDataJson = chartDataJson,
            XMin = xMin,
            XMax = xMax,
            YMin = yMin,
            YMax = yMax
        };
    }

    /// <summary>
    /// Parse PSD properties JSON and convert to PSD data points
    /// </summary>
    private List<PsdDataPoint> ParsePsdProperties(string psdPropertiesJson)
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

        return points.OrderBy(p => p.X).ToList(); // Sort by X value for proper curve rendering
    }

    /// <summary>
    /// Check if property name is a valid PSD index (e.g., C50, X50, c01, x01)
    /// </summary>
    private bool IsValidPsdIndex(string propertyName, int maxIndex)
    {
        if (string.IsNullOrWhiteSpace(propertyName) || propertyName.Length < 2)
        {
            return false;
        }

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
    private Dictionary<string, string> GetProductColors()
    {
        // Delegate to centralized configuration for consistency
        return ProductConfiguration.GetProductColors();
    }

    /// <summary>
    /// Generate default colors for products without explicit assignment
    /// Uses 12-color palette for consistent chart styling
    /// </summary>
    private string GetDefaultColor(int index)
    {
        // Delegate to centralized configuration for consistency
        return ProductConfiguration.GetDefaultColor(index);
    }

    private class PsdDataPoint
    {
        public decimal C { get; set; }
        public decimal X { get; set; }
    }
}
