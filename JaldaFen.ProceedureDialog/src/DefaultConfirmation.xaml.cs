/*
 * Gives the user a plain-text summary of the operation described by the shared object
 * ProceedureDialog.ProceedureDialogObject.CurrentInfo, and lets them save that object to an XML
 * file. UpdateConfirmationText reads CurrentInfo and rebuilds the whole summary on every call. It
 * branches first on import or export, then on list or document library, then on the kind of data
 * container. SaveButton_Click serializes the same object to a path the user picks. After a
 * successful write it disables the save button, and only Component_Initialize enables it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Security.Principal;

using JaldaFen.ProceedureDialog;


using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using System.IO;
using System.Windows.Forms;

namespace JaldaFen.ProceedureDialog
{
    /// <summary>
    /// Interaction logic for DefaultConfirmation.xaml
    /// </summary>
    public partial class DefaultConfirmation : System.Windows.Controls.UserControl, IConfirmationComponent
    {

        public DefaultConfirmation()
        {
            // Loads the XAML-defined elements, including ConfirmationTextBox and SaveButton, which
            // the other members use directly; they are not available before this call.
            InitializeComponent();
        }

        /// <summary>
        /// Asks for a file path with a Windows Forms save dialog and writes CurrentInfo there.
        /// Progress is logged at the start, before the write and after it. Any exception from the
        /// dialog or the serializer is caught here and shown as an error box, so it never reaches
        /// the caller. The button stays enabled after a failure, so the user can retry.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Each log entry is the short date, a tab, the long time, a tab, then the message
            // text; DateTime.Now is read once for each part.
            LogSystem.LogSystemObject.WriteLogMessage(
               DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tStarting to save all settings from config file");
            try
            {
                // The Windows Forms dialog is used inside a WPF control. That is why MessageBox,
                // DialogResult and the base UserControl are written with full namespaces: both
                // System.Windows and System.Windows.Forms are imported.
                SaveFileDialog SFD = new SaveFileDialog();

                // With both checks off, the dialog accepts any typed name without first checking
                // that the folder or file exists, so a new file name is allowed.
                SFD.CheckPathExists = false;
                SFD.CheckFileExists = false;
                // The filter string is a description and a pattern separated by '|', so only .xml
                // files are listed in the dialog.
                SFD.Filter = "XML files (*.xml)|*.xml";
                // The dialog starts in the process's current working directory, not necessarily
                // the folder of the executable.
                SFD.InitialDirectory = Directory.GetCurrentDirectory();

                // The proposed name is the program name plus ".xml"; for example, a ProgrammName
                // of "Tool" proposes "Tool.xml".
                SFD.FileName = ProgrammInfo.ProgrammName + ".xml";

                // Only OK leads to a write; Cancel or closing the dialog returns quietly, with no
                // further logging and the button unchanged.
                if (SFD.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    LogSystem.LogSystemObject.WriteLogMessage(
                        DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tStarting to write settings to File");
                    // FileName now holds the full path the user chose, and the whole current
                    // settings object is serialized to it.
                    InfoForShareSerializator.SerializeObject(SFD.FileName, ProceedureDialog.ProceedureDialogObject.CurrentInfo);
                    // The button is disabled only after the serializer returns, so a failed write
                    // never disables it; Component_Initialize re-enables it.
                    SaveButton.IsEnabled = false;
                    LogSystem.LogSystemObject.WriteLogMessage(
                        DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tXSettings were successfully written to File");
                }

            }
            catch (Exception Ex)
            {
                // The exception message goes only to the log. The box below shows a fixed generic
                // text, so details must be read from the log.
                LogSystem.LogSystemObject.WriteLogMessage(
               DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tThere is an error occured while writing File '" + Ex.Message + "'");
                System.Windows.MessageBox.Show("There is some error occured while writing File. Please contact system administrator for more information", "Process error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #region IConfirmationComponent Members

        /// <summary>
        /// Initializing componets of the interface
        /// </summary>
        public void Component_Initialize()
        {
            // Re-enables saving each time the component is initialized, undoing the disable done
            // by a successful save.
            SaveButton.IsEnabled = true;
        }
        /// <summary>
        /// Sets the summary text on the interface
        /// </summary>
        public void UpdateConfirmationText()
        {
            // Clearing first makes the method idempotent: repeated calls rebuild the text instead
            // of appending a second copy. Lines are then appended with "\n" in a fixed order:
            // first site, first user, operation type, then details.
            ConfirmationTextBox.Text = "";
            // The same FirstSiteUrl is labelled as the target site for an import and as the source
            // site for an export.
            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation)
            {
                ConfirmationTextBox.Text += "Chosen target site url: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl + "\"";
            }
            else
            {
                ConfirmationTextBox.Text += "Chosen source site url: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl + "\"";
            }

            string firstUsername;
            // With the current-user option, the shown name comes from the Windows identity of the
            // running process, e.g. "interactive (DOMAIN\name)"; otherwise FirstUserLogin is shown
            // unchanged.
            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsFirstCurrentUserSelected)
            {
                firstUsername = "interactive (" + WindowsIdentity.GetCurrent().Name + ")";
            }
            else
            {
                firstUsername = ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstUserLogin;
            }
            // The first user gets the same import/export labelling as the first site above.
            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation)
            {
                ConfirmationTextBox.Text += "\nChosen target user name: " + firstUsername;
            }
            else
            {
                ConfirmationTextBox.Text += "\nChosen source user name: " + firstUsername;
            }

            // secondUsername stays empty unless the data container is a list. It is printed only
            // inside the DataTypes.List branches below, so the empty value never shows.
            string secondUsername = "";
            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType == DataTypes.List)
            {
                // The second user is resolved the same way as the first: the process identity when
                // the current-user option is chosen, else SecondUserLogin.
                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsSecondCurrentUserSelected)
                {
                    secondUsername = "interactive (" + WindowsIdentity.GetCurrent().Name + ")";
                }
                else
                {
                    secondUsername = ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondUserLogin;
                }
            }

            // Import branch: switches on TargetOperationType, then on DataContainerType to
            // describe where data comes from. The switch has no default, so an unlisted operation
            // type adds only the "Import" line.
            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation)
            {
                ConfirmationTextBox.Text += "\nChosen type of operation: Import";
                switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetOperationType)
                {
                    case OperationTypes.List:
                        // Either "new list" or the chosen TargetListName is shown, never both.
                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated)
                        {
                            ConfirmationTextBox.Text += "\nNew Target List should be created";
                        }
                        else
                        {
                            ConfirmationTextBox.Text += "\nChosen Target List name: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName;
                        }
                        // For a list import, the data container is the source of the data; File,
                        // List and ODBC are handled, and any other value adds nothing here.
                        switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType)
                        {
                            case DataTypes.File:
                                ConfirmationTextBox.Text += "\nChosen Data Source Type: File";
                                // Only CSV and XML add file details; any other file container
                                // type, such as Folder, adds only the "File" line under a list
                                // import.
                                switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType)
                                {
                                    case FileDataContainerTypes.CSV:
                                        ConfirmationTextBox.Text += "\nChosen File Type: CSV File";
                                        ConfirmationTextBox.Text += "\nChosen Path to the File: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath + "\"";
                                        // The separator and quote characters are printed inside
                                        // double quotes; for example, a comma separator appears as
                                        // ",".
                                        ConfirmationTextBox.Text += "\nChosen Type of Field Separator: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldSeparator.ToString() + "\"";
                                        ConfirmationTextBox.Text += "\nChosen Type of Field Data Delimiter: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.Quote.ToString() + "\"";
                                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsCSVFileContainsHeadings)
                                        {
                                            ConfirmationTextBox.Text += "\nFirst row contains column headings";
                                        }
                                        else
                                        {
                                            ConfirmationTextBox.Text += "\nFirst row doesn't contains column headings";
                                        }
                                        break;
                                    case FileDataContainerTypes.XML:
                                        ConfirmationTextBox.Text += "\nChosen File Type: XML File";
                                        // For XML, the permission flag is shown instead of the
                                        // separator, quote and heading settings used for CSV.
                                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsPreservePermissions)
                                        {
                                            ConfirmationTextBox.Text += "\nSPPermissions should be preserved: True";
                                        }
                                        else
                                        {
                                            ConfirmationTextBox.Text += "\nSPPermissions should be preserved: False";
                                        }
                                        // Unlike the CSV branch, this path is printed without
                                        // surrounding quotes.
                                        ConfirmationTextBox.Text += "\nChosen Path to the File: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath;
                                        break;
                                }
                                break;
                            case DataTypes.List:
                                // A list source uses the second site, the second user and
                                // SourceListName, so the second login settings appear here.
                                ConfirmationTextBox.Text += "\nChosen Data Source Type: List";
                                ConfirmationTextBox.Text += "\nChosen source site url: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl + "\"";
                                ConfirmationTextBox.Text += "\nSource user name: " + secondUsername;
                                ConfirmationTextBox.Text += "\nChosen Source List name: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName;
                                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsPreservePermissions)
                                {
                                    ConfirmationTextBox.Text += "\nSPPermissions should be preserved: True";
                                }
                                else
                                {
                                    ConfirmationTextBox.Text += "\nSPPermissions should be preserved: False";
                                }
                                break;
                            // ODBC only names the source type; no connection details are printed.
                            case DataTypes.ODBC:
                                ConfirmationTextBox.Text += "\nChosen Data Source Type: ODBC";
                                break;
                        }
                        // The workflow flag and the if-exists action are printed for every list
                        // import, whatever the data source.
                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsWorkflowsShouldBeSkipped)
                        {
                            ConfirmationTextBox.Text += "\nWorkflows should be skipped: True";
                        }
                        else
                        {
                            ConfirmationTextBox.Text += "\nWorkflows should be skipped: False";
                        }
                        // IfExistsAction is concatenated, so its ToString result appears in the
                        // text.
                        ConfirmationTextBox.Text += "\nIf listItem exists: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction;
                        // Column mappings are listed only for list sources and CSV files; XML
                        // files and ODBC sources get no mapping section.
                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType == DataTypes.List ||
                            (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType == DataTypes.File && ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType == FileDataContainerTypes.CSV))
                        {
                            ConfirmationTextBox.Text += "\nChosen List Associations:";
                            List<string> emptyTargets = new List<string>();
                            // TargetColumns and SourceColumns are read by the same index, so each
                            // source entry pairs with the target at that position, and a null
                            // source means that target has no mapping. For example, targets
                            // [Title, Owner] with sources ["Name", null] print "Title => Name" and
                            // list Owner as unassociated.
                            for (int i = 0; i < ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns.Count; i++)
                            {
                                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns[i] != null)
                                {
                                    ConfirmationTextBox.Text += "\n" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns[i] + " => " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns[i];
                                }
                                else
                                {
                                    emptyTargets.Add(ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns[i]);
                                }
                            }
                            // Unassociated targets go on one line, joined by ", " with no
                            // separator before the first; for example, [Owner, Due] gives "Owner,
                            // Due".
                            if (emptyTargets.Count > 0)
                            {
                                ConfirmationTextBox.Text += "\nAssociations are not specified for these fields: ";
                                for (int i = 0; i < emptyTargets.Count; i++)
                                {
                                    if (i == 0)
                                    {
                                        ConfirmationTextBox.Text += emptyTargets[i];
                                    }
                                    else
                                    {
                                        ConfirmationTextBox.Text += ", " + emptyTargets[i];
                                    }
                                }
                            }
                        }
                        break;
                    // A document library import follows the list import, but its file source is
                    // either a folder (DirectoryForShare) or a file shown as XML.
                    case OperationTypes.DocumentLibrary:
                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated)
                        {
                            ConfirmationTextBox.Text += "\nNew Target Document Library should be created";
                        }
                        else
                        {
                            ConfirmationTextBox.Text += "\nChosen Target Document Library name: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName;
                        }
                        switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType)
                        {
                            case DataTypes.File:
                                // Any file container type other than Folder is labelled "XML file"
                                // here and shows FilePath.
                                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType == FileDataContainerTypes.Folder)
                                {
                                    ConfirmationTextBox.Text += "\nChosen Data Source Type: Folder";
                                    ConfirmationTextBox.Text += "\nChosen path to the folder: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.DirectoryForShare + "\"";
                                }
                                else
                                {
                                    ConfirmationTextBox.Text += "\nChosen Data Source Type: XML file";
                                    ConfirmationTextBox.Text += "\nChosen path to the file: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath + "\"";
                                }
                                break;
                            // A library copied from another site shows the second site, the second
                            // user and SourceListName, then the permission flag.
                            case DataTypes.List:
                                ConfirmationTextBox.Text += "\nChosen Data Source Type: List";
                                ConfirmationTextBox.Text += "\nChosen source site url: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl + "\"";
                                ConfirmationTextBox.Text += "\nSource user name: " + secondUsername;
                                ConfirmationTextBox.Text += "\nChosen Source Document Library name: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName;
                                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsPreservePermissions)
                                {
                                    ConfirmationTextBox.Text += "\nSPPermissions should be preserved: True";
                                }
                                else
                                {
                                    ConfirmationTextBox.Text += "\nSPPermissions should be preserved: False";
                                }
                                break;
                            case DataTypes.ODBC:
                                ConfirmationTextBox.Text += "\nChosen Data Source Type: ODBC";
                                break;
                        }
                        // Same flags as the list import, with wording about workflow execution and
                        // destination files.
                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsWorkflowsShouldBeSkipped)
                        {
                            ConfirmationTextBox.Text += "\nWorkflows execution should be skipped: True";
                        }
                        else
                        {
                            ConfirmationTextBox.Text += "\nWorkflows execution should be skipped: False";
                        }
                        ConfirmationTextBox.Text += "\nIf the destination file already exists: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction;
                        // Uses the same condition and output format for mappings as the list
                        // import above.
                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType == DataTypes.List ||
                            (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType == DataTypes.File && ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType == FileDataContainerTypes.CSV))
                        {
                            ConfirmationTextBox.Text += "\nChosen List Associations:";
                            List<string> emptyTargets = new List<string>();
                            for (int i = 0; i < ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns.Count; i++)
                            {
                                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns[i] != null)
                                {
                                    ConfirmationTextBox.Text += "\n" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns[i] + " => " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns[i];
                                }
                                else
                                {
                                    emptyTargets.Add(ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns[i]);
                                }
                            }
                            if (emptyTargets.Count > 0)
                            {
                                ConfirmationTextBox.Text += "\nAssociations are not specified for these fields: ";
                                for (int i = 0; i < emptyTargets.Count; i++)
                                {
                                    if (i == 0)
                                    {
                                        ConfirmationTextBox.Text += emptyTargets[i];
                                    }
                                    else
                                    {
                                        ConfirmationTextBox.Text += ", " + emptyTargets[i];
                                    }
                                }
                            }
                        }
                        break;
                }

            }
            else
            {
                // Export branch: the first site is the source, and DataContainerType now describes
                // the destination. The switch on SourceOperationType has no default.
                ConfirmationTextBox.Text += "\nChosen type of operation: Export";
                switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceOperationType)
                {
                    case OperationTypes.List:
                        ConfirmationTextBox.Text += "\nChosen Source List name: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName;
                        // File, List and ODBC destinations are described; any other value adds
                        // nothing after the source list name.
                        switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType)
                        {
                            case DataTypes.File:
                                ConfirmationTextBox.Text += "\nChosen Data Destination Type: File";
                                // CSV and XML exports show the same details as the matching
                                // imports.
                                switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType)
                                {
                                    case FileDataContainerTypes.CSV:
                                        ConfirmationTextBox.Text += "\nChosen File Type: CSV File";
                                        ConfirmationTextBox.Text += "\nChosen Path to the File: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath + "\"";
                                        ConfirmationTextBox.Text += "\nChosen Type of Field Separator: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldSeparator.ToString() + "\"";
                                        ConfirmationTextBox.Text += "\nChosen Type of Field Data Delimiter: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.Quote.ToString() + "\"";
                                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsCSVFileContainsHeadings)
                                        {
                                            ConfirmationTextBox.Text += "\nFirst row contains column headings";
                                        }
                                        else
                                        {
                                            ConfirmationTextBox.Text += "\nFirst row doesn't contains column headings";
                                        }
                                        break;
                                    case FileDataContainerTypes.XML:
                                        ConfirmationTextBox.Text += "\nChosen File Type: XML File";
                                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsPreservePermissions)
                                        {
                                            ConfirmationTextBox.Text += "\nSPPermissions should be preserved: True";
                                        }
                                        else
                                        {
                                            ConfirmationTextBox.Text += "\nSPPermissions should be preserved: False";
                                        }
                                        ConfirmationTextBox.Text += "\nChosen Path to the File: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath;
                                        break;
                                }
                                // The attachments flag is printed for every file destination,
                                // after the CSV or XML details, as the bool's ToString, e.g.
                                // "True".
                                ConfirmationTextBox.Text += "\nAttachments should be exported: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsAttchmentsSholdBeExported;
                                break;
                            case DataTypes.List:
                                // A list destination shows the second site and the second user as
                                // the target, then whether a new list is created or which existing
                                // one is used.
                                ConfirmationTextBox.Text += "\nChosen Data Destination Type: List";
                                ConfirmationTextBox.Text += "\nChosen target site url: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl + "\"";
                                ConfirmationTextBox.Text += "\nTarget user name: " + secondUsername;
                                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated)
                                {
                                    ConfirmationTextBox.Text += "\nNew Target List should be created";
                                }
                                else
                                {
                                    ConfirmationTextBox.Text += "\nChosen Target List name: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName;
                                }
                                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsPreservePermissions)
                                {
                                    ConfirmationTextBox.Text += "\nSPPermissions should be preserved: True";
                                }
                                else
                                {
                                    ConfirmationTextBox.Text += "\nSPPermissions should be preserved: False";
                                }
                                break;
                            // ODBC destinations show only their type.
                            case DataTypes.ODBC:
                                ConfirmationTextBox.Text += "\nChosen Data Destination Type: ODBC";
                                break;
                        }
                        // The workflow flag and the if-exists action are shown only for list
                        // destinations; file and ODBC exports omit them.
                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType == DataTypes.List)
                        {
                            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsWorkflowsShouldBeSkipped)
                            {
                                ConfirmationTextBox.Text += "\nWorkflows should be skipped: True";
                            }
                            else
                            {
                                ConfirmationTextBox.Text += "\nWorkflows should be skipped: False";
                            }
                            ConfirmationTextBox.Text += "\nIf File exists: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction;
                        }
                        // Unlike imports, exports list column mappings only for list destinations,
                        // so CSV file exports get no mapping section.
                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType == DataTypes.List)
                        {
                            ConfirmationTextBox.Text += "\nChosen List Associations:";
                            List<string> emptyTargets = new List<string>();
                            // Same index pairing of TargetColumns and SourceColumns as in the
                            // import branch; a null source entry collects that target into the
                            // unassociated list.
                            for (int i = 0; i < ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns.Count; i++)
                            {
                                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns[i] != null)
                                {
                                    ConfirmationTextBox.Text += "\n" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns[i] + " => " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns[i];
                                }
                                else
                                {
                                    emptyTargets.Add(ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns[i]);
                                }
                            }
                            if (emptyTargets.Count > 0)
                            {
                                ConfirmationTextBox.Text += "\nAssociations are not specified for these fields: ";
                                // Names are comma-joined exactly as in the import branches.
                                for (int i = 0; i < emptyTargets.Count; i++)
                                {
                                    if (i == 0)
                                    {
                                        ConfirmationTextBox.Text += emptyTargets[i];
                                    }
                                    else
                                    {
                                        ConfirmationTextBox.Text += ", " + emptyTargets[i];
                                    }
                                }
                            }
                        }
                        break;
                    // Document library export: shows the source library name, then describes the
                    // destination held in DataContainerType.
                    case OperationTypes.DocumentLibrary:
                        ConfirmationTextBox.Text += "\nChosen Source Document Library name: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName;
                        switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType)
                        {
                            case DataTypes.File:
                                // A Folder destination shows DirectoryForShare; any other file
                                // container type is labelled an XML file and shows FilePath.
                                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType == FileDataContainerTypes.Folder)
                                {
                                    ConfirmationTextBox.Text += "\nChosen Data Destination Type: XFolder";
                                    ConfirmationTextBox.Text += "\nChosen path to the folder: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.DirectoryForShare + "\"";
                                }
                                else
                                {
                                    ConfirmationTextBox.Text += "\nChosen Data Destination Type: XML file";
                                    ConfirmationTextBox.Text += "\nChosen path to the file: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath + "\"";
                                }
                                break;
                            // A library destination on another site shows the second site and
                            // user, then either the new-library notice or TargetListName.
                            case DataTypes.List:
                                ConfirmationTextBox.Text += "\nChosen Data Destination Type: List";
                                ConfirmationTextBox.Text += "\nChosen target site url: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl + "\"";
                                ConfirmationTextBox.Text += "\nTarget user name: " + secondUsername;
                                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated)
                                {
                                    ConfirmationTextBox.Text += "\nNew Target Document Library should be created";
                                }
                                else
                                {
                                    ConfirmationTextBox.Text += "\nChosen Target Document Library name: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName;
                                }
                                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsPreservePermissions)
                                {
                                    ConfirmationTextBox.Text += "\nSPPermissions should be preserved: True";
                                }
                                else
                                {
                                    ConfirmationTextBox.Text += "\nSPPermissions should be preserved: False";
                                }
                                break;
                            case DataTypes.ODBC:
                                ConfirmationTextBox.Text += "\nChosen Data Destination Type: ODBC";
                                break;
                        }
                        // As with list exports, workflow and if-exists settings appear only when
                        // the destination is a list.
                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType == DataTypes.List)
                        {
                            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsWorkflowsShouldBeSkipped)
                            {
                                ConfirmationTextBox.Text += "\nWorkflows should be skipped: True";
                            }
                            else
                            {
                                ConfirmationTextBox.Text += "\nWorkflows should be skipped: False";
                            }
                            ConfirmationTextBox.Text += "\nIf File exists: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction;
                        }
                        // Mappings appear only for list destinations, using the same pairing and
                        // comma-joined list of unassociated targets as above.
                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType == DataTypes.List)
                        {
                            ConfirmationTextBox.Text += "\nChosen List Associations:";
                            List<string> emptyTargets = new List<string>();
                            // Each index i pairs TargetColumns[i] with SourceColumns[i]; pairs
                            // with a non-null source print as "target => source", in list order.
                            for (int i = 0; i < ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns.Count; i++)
                            {
                                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns[i] != null)
                                {
                                    ConfirmationTextBox.Text += "\n" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns[i] + " => " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns[i];
                                }
                                else
                                {
                                    emptyTargets.Add(ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns[i]);
                                }
                            }
                            // The unassociated line is added only when at least one target has a
                            // null source, so a fully mapped set prints only the pairs.
                            if (emptyTargets.Count > 0)
                            {
                                ConfirmationTextBox.Text += "\nAssociations are not specified for these fields: ";
                                for (int i = 0; i < emptyTargets.Count; i++)
                                {
                                    if (i == 0)
                                    {
                                        ConfirmationTextBox.Text += emptyTargets[i];
                                    }
                                    else
                                    {
                                        ConfirmationTextBox.Text += ", " + emptyTargets[i];
                                    }
                                }
                            }
                        }
                        break;
                }
            }

        }
        #endregion

        #region IProceedureComponent Members
        /// <summary>
        /// Return key text for component
        /// </summary>
        public string KeyText
        {
            // Returns the fixed key label "Confirmation" on every call; it does not depend on
            // CurrentInfo.
            get
            {
                return "Confirmation";
            }
        }
        /// <summary>
        /// Return summary text for the component
        /// </summary>
        public string SummaryText
        {
            // Returns a fixed summary line that does not depend on the chosen settings.
            get
            {
                return "Summary of the task.";
            }
        }
        /// <summary>
        /// Does nothing on next button clicked
        /// </summary>
        /// <returns></returns>
        public bool NextButtonClicked_Handler()
        {
            // Always returns true, so this component never blocks the next-button action.
            return true;
        }

        /// <summary>
        /// Does nothing
        /// </summary>
        public void CheckIfReadyForContinue()
        {

        }
        #endregion
    }
}
