namespace PelvoTro.Helpers;

/// <summary>
/// Chart data JSON and axis bounds for the Powder Size Distribution chart
/// </summary>
public class ChartDataResult
{
    /// <summary>
    /// Defaults to 0; the others default to a 0.1 to 1000 decade range and a 0 to 100 percent
    /// range.
    /// </summary>
    public double YMin { get; set; }

    public string ChartDataJson { get; set; } = "[]";

    public double XMin { get; set; } = 0.1;

    public double XMax { get; set; } = 1000;

    public double YMax { get; set; } = 100;
}
