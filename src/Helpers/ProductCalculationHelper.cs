namespace PelvoTro.Helpers;

public static class ProductCalculationHelper
{
    public static decimal? CalculatePowderFlow(decimal? ffcFacet)
    {
        // -9999.00 is treated as no measurement and yields null, like a missing value.
        if (!ffcFacet.HasValue || ffcFacet.Value == -9999.00m) return null;

        decimal ffcValue = ffcFacet.Value;
        // Two linear segments meeting at 10: e.g. 6 gives 0.5, 10 gives about 0.833 and 22 gives
        // about 0.933; the second segment starts where the first ends.
        if (ffcValue <= 10)
            return ffcValue / 12;
        
        decimal intercept = 10m / 12; 
        return intercept + ((ffcValue - 10) / 120);
    }

    /// <summary>
    /// Calculate Compactability (Force/UTS) from TTS_Facet value
    /// Formula: (4 + TTS_Facet) / 10
    /// </summary>
    public static decimal? CalculateCompactability(decimal? ttsFacet)
    {
        if (!ttsFacet.HasValue || ttsFacet.Value == -9999.00m) return null;
        // For example a value of 6 gives 1.0.
        return (4 + ttsFacet.Value) / 10;
    }
}
