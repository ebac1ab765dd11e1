namespace JaldaFen.FenmeBexImportAndUpload
{
    using JaldaFen.ProceedureDialog;
    using System.Windows;

    /// <summary>
    /// The application class.
    /// </summary>
    public class App : Application
    {
    }
}
