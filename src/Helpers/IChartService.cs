using PelvoTro.DataAccess.Entity;

namespace PelvoTro.Helpers;

/// <summary>
/// Builds the Powder Size Distribution chart from product PSD data
/// </summary>
public interface IChartService
{
    ChartDataResult BuildPsdChartData(IEnumerable<Product>? products);
}
