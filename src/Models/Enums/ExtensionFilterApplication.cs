/*
 * The Description texts become the option labels through GetDescription; the numbers are what
 * FilterConfiguration.Application stores and what the option endpoints return.
 */
using System.ComponentModel;

namespace PelvoTro.Models.Enums;

/// <summary>
/// Application values stored in FilterConfiguration.Application.
/// </summary>
public enum ExtensionFilterApplication
{
    [Description("Tablets")]
    Tablets = 0,

    [Description("Capsules")]
    Capsules = 1,

    [Description("Sachets")]
    Sachets = 2,

    [Description("Dry Powder Inhalers")]
    DryPowderInhalers = 3
}
