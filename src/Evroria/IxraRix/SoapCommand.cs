namespace Evroria.IxraRix
{
    /// <summary>
    /// The command of one exchange with the web service.
    /// </summary>
    internal enum SoapCommand
    {
        NA,
        GetDocuments,
        GetDocumentsOfType,
        MarkReceived,
        SendDocument,
        RejectDocument
    }
}
