namespace PelvoTro.DataAccess.Repositories;

/// <summary>
/// The registered IFilterConfigurationRepository; no caller needs a member yet.
/// </summary>
public class FilterConfigurationRepository : IFilterConfigurationRepository
{
}
