namespace SSHBridgeNetwork;

/// <summary>
/// Result of an update check.
/// </summary>
public sealed class UpdateCheckResult
{
    /// <summary>
    /// Only Error results display Message; Installed and Available appear verbatim.
    /// </summary>
    public UpdateStatus Status { get; init; }
    public string Installed { get; init; } = "";
    public string Available { get; init; } = "";
    public string Message { get; init; } = "";
}
