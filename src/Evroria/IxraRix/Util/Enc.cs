namespace Evroria.IxraRix.Util
{
    /// <summary>
    /// Character set names used by the library.
    /// </summary>
    internal static class Enc
    {
        /// <summary>The UTF-8 character set name</summary>
        internal const string UTF8 = "utf-8";
    }
}
