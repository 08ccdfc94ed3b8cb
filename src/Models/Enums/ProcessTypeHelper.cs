namespace PelvoTro.Models.Enums;

/// <summary>
/// Reads the client's friendly process type names.
/// </summary>
public static class ProcessTypeHelper
{
    /// <summary>
    /// "batch" and "continuous", in any casing, else null.
    /// </summary>
    public static ProcessType? FromString(string value)
    {
        return value.Trim().ToLowerInvariant() switch
        {
            "batch" => ProcessType.Batch,
            "continuous" => ProcessType.ContinuousManufacturing,
            _ => null
        };
    }
}
