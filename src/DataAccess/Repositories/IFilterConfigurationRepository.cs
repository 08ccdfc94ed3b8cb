namespace PelvoTro.DataAccess.Repositories;

/// <summary>
/// Filter configurations; HomeController takes it but reads PelvoTroContext.FilterConfigurations
/// directly, so it has no members.
/// </summary>
public interface IFilterConfigurationRepository
{
}
