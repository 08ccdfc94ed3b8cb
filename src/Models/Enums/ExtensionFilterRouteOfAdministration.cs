using System.ComponentModel;

namespace PelvoTro.Models.Enums;

/// <summary>
/// Route of administration values stored in FilterConfiguration.RouteOfAdministration.
/// </summary>
public enum ExtensionFilterRouteOfAdministration
{
    [Description("Oral")]
    Oral = 0,

    [Description("Inhalation")]
    Inhalation = 1,

    [Description("Topical")]
    Topical = 2
}
