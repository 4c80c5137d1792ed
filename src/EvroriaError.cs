/// <summary>
/// Error details (code and message) of a failed exchange.
/// </summary>
internal sealed class EvroriaError
{
    /// <summary>
    /// Numeric code for a failed exchange, paired with the message below.
    /// </summary>
    private int code;
    private string message;
}
