/*
 * Builds the import-and-upload procedure by placing its configuration components in a list and
 * passing that list to a ProceedureDialog, along with the default introduction, confirmation,
 * progress and results pages. It then runs the dialog as the window of a new WPF Application.
 */
namespace JaldaFen.FenmeBexImportAndUpload
{
    using System.Collections.Generic;
    using JaldaFen.ProceedureDialog;
    using System.Windows;
    using System.Diagnostics;
    using System;

    /// <summary>
    /// Little class which holds the main entry point.
    /// </summary>
    public class EntryPoint
    {
        /// <summary>
        /// The main entry point.
        /// </summary>
        /// <param name="args">String command line arguments.</param>
        [DebuggerNonUserCode]
        [STAThread]
        public static void Main(string[] args)
        {
            // The components are added in a fixed order and passed as one list, so moving an Add
            // changes the sequence the dialog receives.
            List<IProceedureComponent> components = new List<IProceedureComponent>();
            components.Add(new AuthorizationInfoConfiguration());
            components.Add(new ProceedureTypeConfiguration());
            components.Add(new ImportDestinationListConfiguration());
            components.Add(new ImportSourceTypeConfiguration());
            components.Add(new ExportDestinationTypeConfiguration());
            components.Add(new ExportSourceListConfiguration());
            components.Add(new ProceedureSourceFileInfoConfiguration());
            components.Add(new ProceedureDestinationFileInfoConfiguration());
            components.Add(new SecondListAuthorizationInfoConfiguration());
            components.Add(new ProceedureSecondListConfiguration());
            components.Add(new ListAssociatesConfiguration());

            ProceedureDialog wiz = new ProceedureDialog("FenmeBex Import and Upload for SfenmeBex", new DefaultIntroduction(), components, new DefaultConfirmation(), new DefaultProgress(), new DefaultResults());

            // Create the app.
            Application app = new Application();

            // Run shows the dialog and blocks on this STA thread until the application shuts down.
            app.Run(wiz);
        }
    }
}
