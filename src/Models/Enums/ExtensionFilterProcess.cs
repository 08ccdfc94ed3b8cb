using System.ComponentModel;

namespace PelvoTro.Models.Enums;

/// <summary>
/// Process values stored in FilterConfiguration.Process; the continuous members are the
/// continuous manufacturing twins of the first three.
/// </summary>
public enum ExtensionFilterProcess
{
    [Description("Direct Compression")]
    DirectCompression = 0,

    [Description("Wet Granulation")]
    WetGranulation = 1,

    [Description("Dry Granulation")]
    DryGranulation = 2,

    [Description("Capsule Filling")]
    CapsuleFilling = 3,

    [Description("Direct Compression (Continuous)")]
    DirectCompressionContinuous = 4,

    [Description("Wet Granulation (Continuous)")]
    WetGranulationContinuous = 5,

    [Description("Dry Granulation (Continuous)")]
    DryGranulationContinuous = 6
}
