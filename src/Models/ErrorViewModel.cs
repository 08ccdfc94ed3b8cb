/*
 * Holds an optional request id for an error view and reports whether one is set.
 */
namespace PelvoTro.Models;

public class ErrorViewModel
{
    public string? RequestId { get; set; }

    /// <summary>
    /// True for any non-empty id, including whitespace-only ones.
    /// </summary>
    public bool ShowRequestId => !string.IsNullOrEmpty(RequestId);
}
