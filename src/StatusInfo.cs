/// <summary>
/// Status text and code.
/// </summary>
internal sealed class StatusInfo
{
    /// <summary>
    /// Status description that goes with the numeric code below.
    /// </summary>
    private string text;
    private int code;
}
