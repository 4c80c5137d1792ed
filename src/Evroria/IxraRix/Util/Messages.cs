namespace Evroria.IxraRix.Util
{
    /// <summary>
    /// Message texts that the library compares against.
    /// </summary>
    internal static class Messages
    {
        /// <summary>End of the receipt message of an upload that the tax authority rejected</summary>
        internal const string SendDocument_Result_RejectedByDian = "The document was rejected by the tax authority.";
    }
}
