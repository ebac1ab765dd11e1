namespace JaldaFen.ProceedureDialog
{
    /// <summary>
    /// How a site is reached.
    /// </summary>
    public enum ConnectionTypes
    {
        /// <summary>
        /// Server object model (SPSite with a user token), on the farm itself.
        /// </summary>
        SPSiteConnection,

        /// <summary>
        /// Client object model (ClientContext).
        /// </summary>
        ClientContext
    }

    /// <summary>
    /// Kind of a SharePoint list. Stored by name in the settings file.
    /// </summary>
    public enum OperationTypes
    {
        /// <summary>
        /// None or unknown.
        /// </summary>
        Null,

        List,

        DocumentLibrary
    }

    /// <summary>
    /// What the other side of the transfer is. Stored by name in the settings file.
    /// </summary>
    public enum DataTypes
    {
        File,

        List,

        ODBC
    }

    /// <summary>
    /// Format of the file side. Stored by name in the settings file.
    /// </summary>
    public enum FileDataContainerTypes
    {
        CSV,

        XML,

        Folder
    }

    /// <summary>
    /// CSV quote character.
    /// </summary>
    public enum QuoteTypes
    {
        DoubleQuote,

        SingleQuote
    }

    /// <summary>
    /// CSV field separator.
    /// </summary>
    public enum FieldSeparators
    {
        Comma,

        Tab,

        Semicolon,

        Colon
    }
}
