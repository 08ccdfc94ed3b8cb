using System.ComponentModel;
using System.Reflection;

namespace PelvoTro.Models.Enums;

/// <summary>
/// Display helpers for the ExtensionFilter enums.
/// </summary>
public static class ExtensionFilterExtensions
{
    /// <summary>
    /// The member's Description text, else its name.
    /// </summary>
    public static string GetDescription(this Enum value)
    {
        return value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description
            ?? value.ToString();
    }

    public static bool IsContinuousManufacturing(this ExtensionFilterProcess process)
    {
        return process is ExtensionFilterProcess.DirectCompressionContinuous
            or ExtensionFilterProcess.WetGranulationContinuous
            or ExtensionFilterProcess.DryGranulationContinuous;
    }

    /// <summary>
    /// The batch process's name, the same for a process and its continuous twin.
    /// </summary>
    public static string GetBaseProcessName(this ExtensionFilterProcess process)
    {
        return (process switch
        {
            ExtensionFilterProcess.DirectCompressionContinuous => ExtensionFilterProcess.DirectCompression,
            ExtensionFilterProcess.WetGranulationContinuous => ExtensionFilterProcess.WetGranulation,
            ExtensionFilterProcess.DryGranulationContinuous => ExtensionFilterProcess.DryGranulation,
            _ => process
        }).ToString();
    }
}
