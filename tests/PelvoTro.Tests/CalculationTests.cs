/*
 * Unit tests of ProductCalculationHelper with fixed inputs and expected scores; scores that are
 * not exact are rounded to four places before comparing.
 */
using PelvoTro.Helpers;

namespace PelvoTro.Tests;

/// <summary>
/// The scores that the powder flow and compactability ranges of LoadProductsWithAdvancedFilters
/// compare.
/// </summary>
public class CalculationTests
{
    [Fact]
    public void PowderFlowAndCompactability_ScoreTheFacetsAndSkipNoMeasurement()
    {
        Assert.Equal(0.5m, ProductCalculationHelper.CalculatePowderFlow(6));
        Assert.Equal(0.8333m, Math.Round(ProductCalculationHelper.CalculatePowderFlow(10)!.Value, 4));
        Assert.Equal(0.8375m, Math.Round(ProductCalculationHelper.CalculatePowderFlow(10.5m)!.Value, 4));
        Assert.Equal(0.9333m, Math.Round(ProductCalculationHelper.CalculatePowderFlow(22)!.Value, 4));
        // The -9999.00 marker and null both give null instead of a score, which matches products
        // without FFC passing the powder flow range in PageTests.
        Assert.Null(ProductCalculationHelper.CalculatePowderFlow(-9999.00m));
        Assert.Equal(1.0m, ProductCalculationHelper.CalculateCompactability(6));
        Assert.Null(ProductCalculationHelper.CalculateCompactability(null));
    }
}
