namespace PelvoTro.Models.Enums;

/// <summary>
/// Codes stored, comma separated, in Product.ProductFinderBatchOrContinuous.
/// </summary>
public enum ProcessType
{
    None = 0,
    Batch = 1,
    ContinuousManufacturing = 2
}
