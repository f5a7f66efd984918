using System.Runtime.Versioning;

namespace Shared;

/// <summary>
/// Gateway URL normalization for the LAS destination.
/// </summary>
[SupportedOSPlatform("windows")]
internal static class LasGatewayUrl
{
    /// <summary>Null/whitespace-only → empty (the caller falls to the loopback destination).
    /// A non-whitespace value without an http/https prefix gains "https://"; a value that
    /// already carries an http or https scheme passes through trimmed.</summary>
    internal static string Normalize(string? gatewayUrl)
    {
        if (string.IsNullOrWhiteSpace(gatewayUrl))
        {
            return string.Empty;
        }

        var trimmed = gatewayUrl.Trim();
        return trimmed.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
            || trimmed.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
                ? trimmed
                : "https://" + trimmed;
    }
}
