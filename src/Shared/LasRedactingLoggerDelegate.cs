using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using CtxUtilsCli;

namespace Shared;

/// <summary>
/// Redacting logger decorator for ctxlogfileservice. Every level's message goes through two
/// ordered transforms before it reaches the inner logger: (a) any literal occurrence of the
/// secret handed in is replaced with &lt;redacted&gt;, then (b) the token after any
/// "Destination:" label is replaced with &lt;redacted&gt;. The rest of the message is kept.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class LasRedactingLoggerDelegate : ICtxUtilsLoggerDelegateCli
{
    private const string Placeholder = "<redacted>";

    // "Destination: <token>" with case-insensitive label and any whitespace after the colon;
    // the capture stops at the next whitespace, so any following text stays intact.
    private static readonly Regex DestinationTail = new(
        @"Destination:\s*\S*",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private readonly ICtxUtilsLoggerDelegateCli _inner;
    private readonly string _secret;

    internal LasRedactingLoggerDelegate(ICtxUtilsLoggerDelegateCli inner, string secret)
    {
        _inner = inner;
        _secret = secret;
    }

    internal string Redact(string? message)
    {
        if (string.IsNullOrEmpty(message))
        {
            // Null and empty messages pass through unchanged; the inner logger receives exactly
            // what was given.
            return message!;
        }

        // The secret is replaced first, so a secret with whitespace in it is still found whole
        // after a Destination label; the destination token is cut afterwards.
        // An empty secret is skipped, because replacing an empty string would throw; matching is
        // ordinal and case-sensitive.
        var withoutSecret = string.IsNullOrEmpty(_secret)
            ? message
            : message.Replace(_secret, Placeholder, StringComparison.Ordinal);
        return DestinationTail.Replace(withoutSecret, "Destination: " + Placeholder);
    }

    /// <summary>
    /// Every level goes through Redact, so nothing reaches the inner logger without both
    /// transforms.
    /// </summary>
    public void LogFatal(string fileName, string functionName, string message, uint lineNumber)
        => _inner.LogFatal(fileName, functionName, Redact(message), lineNumber);

    public void LogError(string fileName, string functionName, string message, uint lineNumber)
        => _inner.LogError(fileName, functionName, Redact(message), lineNumber);

    public void LogWarning(string fileName, string functionName, string message, uint lineNumber)
        => _inner.LogWarning(fileName, functionName, Redact(message), lineNumber);

    public void LogInfo(string fileName, string functionName, string message, uint lineNumber)
        => _inner.LogInfo(fileName, functionName, Redact(message), lineNumber);

    public void LogVerbose(string fileName, string functionName, string message, uint lineNumber)
        => _inner.LogVerbose(fileName, functionName, Redact(message), lineNumber);

    public void LogAOL(string fileName, string functionName, string message, uint lineNumber)
        => _inner.LogAOL(fileName, functionName, Redact(message), lineNumber);
}
