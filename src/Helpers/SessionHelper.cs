using Microsoft.AspNetCore.Http;
using System;
using System.Linq;

namespace PelvoTro.Helpers;

/// <summary>
/// Helper class for managing session state related to product selection and filtering
/// </summary>
public static class SessionHelper
{
    private const string REF_PARAMETER_KEY = @"RefParameter";

    /// <summary>
    /// Get the RefParameter from session
    /// </summary>
    public static string? GetRefParameter(this ISession session)
    {
        return session.GetString(REF_PARAMETER_KEY);
    }

    /// <summary>
    /// Set the RefParameter in session
    /// </summary>
    public static void SetRefParameter(this ISession session, string? refValue)
    {
        // Blank or whitespace-only values remove the key instead of storing it, so HasRefParameter
        // stays false for them.
        if (string.IsNullOrWhiteSpace(refValue))
        {
            session.Remove(REF_PARAMETER_KEY);
        }
        else
        {
            session.SetString(REF_PARAMETER_KEY, refValue);
        }
    }

    /// <summary>
    /// Extension method for HttpContext to get RefParameter
    /// </summary>
    public static string? GetRefParameter(this HttpContext httpContext)
    {
        return httpContext.Session.GetRefParameter();
    }

    /// <summary>
    /// Extension method for HttpContext to set RefParameter
    /// </summary>
    public static void SetRefParameter(this HttpContext httpContext, string? refValue)
    {
        httpContext.Session.SetRefParameter(refValue);
    }

    /// <summary>
    /// Clear RefParameter from session
    /// </summary>
    public static void ClearRefParameter(this ISession session)
    {
        session.Remove(REF_PARAMETER_KEY);
    }

    /// <summary>
    /// Clear RefParameter from HttpContext session
    /// </summary>
    public static void ClearRefParameter(this HttpContext httpContext)
    {
        httpContext.Session.ClearRefParameter();
    }

    /// <summary>
    /// Check if RefParameter exists in session
    /// </summary>
    public static bool HasRefParameter(this ISession session)
    {
        // Checks key presence only; because blank values are never stored, presence means a
        // non-blank value was set.
        return session.Keys.Contains(REF_PARAMETER_KEY);
    }

    /// <summary>
    /// Check if RefParameter exists in HttpContext session
    /// </summary>
    public static bool HasRefParameter(this HttpContext httpContext)
    {
        return httpContext.Session.HasRefParameter();
    }
}
