namespace PelvoTro.DataAccess.Entity;

/// <summary>
/// One allowed combination of route, application and process (values of the ExtensionFilter
/// enums), with the measurement filters it offers.
/// </summary>
public class FilterConfiguration
{
    public int FilterConfigurationId { get; set; }

    public int RouteOfAdministration { get; set; }

    public int Application { get; set; }

    public int Process { get; set; }

    public bool LaserDiffraction { get; set; }

    public bool BulkDensity { get; set; }

    public bool PowderFlow { get; set; }

    public bool Compaction { get; set; }

    public bool IsActive { get; set; }
}
