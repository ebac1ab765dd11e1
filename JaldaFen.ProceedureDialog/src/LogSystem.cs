/*
 * Appends plain-text records to a per-user log file at AppData\<ProgrammName>\<ProgrammName>.log,
 * reached through one shared static instance. Initialize writes a timestamped line with the
 * assembly version. WriteInputDataToLog reads the dialog's current settings from
 * ProceedureDialog.ProceedureDialogObject.CurrentInfo and writes an input block describing sites,
 * users, operation direction, source or destination kind and column mappings. WriteResultDataToLog
 * writes a result block from a list of per-item errors. Each write method opens the file in append
 * mode, writes, flushes and closes it in the same call, reusing the TextStream field. Exceptions
 * raised while writing are caught and shown to the user in a WPF message box, so callers never see
 * a logging failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Reflection;

namespace JaldaFen.ProceedureDialog
{
    /// <summary>
    /// Class provides work with logging data for the application. It is object-singleton
    /// </summary>
    public class LogSystem
    {
        /// <summary>
        /// Take the object from the another threads
        /// </summary>
        private static object LogSystemObject_Locker = new object();
        /// <summary>
        /// Single object
        /// </summary>
        private static LogSystem logSystemObject = new LogSystem();
        /// <summary>
        /// Object that provides work with local log file.
        /// </summary>
        private StreamWriter TextStream;

        /// <summary>
        /// Property providing access to the single LogSystem object.
        /// </summary>
        public static LogSystem LogSystemObject
        {
            // Returns the instance created by the static field initializer, so every caller gets
            // the same object. The lock only guards the read of that reference; it does not
            // serialize the writes the instance performs afterwards.
            get
            {
                // Uses the separate static locker object rather than the instance itself as the
                // lock target.
                lock (LogSystemObject_Locker)
                {
                    return logSystemObject;
                }
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LogSystem() { }

        /// <summary>
        /// Project version is writen in log file as a first row. 
        /// </summary>
        public static void Initialize()
        {
            // Builds one line: culture-formatted short date, a tab, long time, a tab, then the
            // executing assembly's version in four-part major.minor.build.revision form. It goes
            // through WriteLogMessage, which creates the log folder if it is missing, so later
            // block writers can open the file.
            LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tProgram Version  - " + Assembly.GetExecutingAssembly().GetName().Version.ToString());
        }

        /// <summary>
        /// Method writes the rows to the log file
        /// </summary>
        /// <param name="LogMessage"></param>
        public void WriteLogMessage(string LogMessage)
        {
            // Any exception from directory creation or file I/O falls to the catch below, so this
            // method returns normally whether or not the line was written.
            try
            {
                // firstly check if directory is exists - create if don't.
                if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + ProgrammInfo.ProgrammName))
                {
                    // Creates AppData\<ProgrammName> when it is absent; CreateDirectory also
                    // creates any missing parent folders. The StreamWriter below needs this
                    // folder, because it creates the log file but not the folder.
                    Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + ProgrammInfo.ProgrammName);
                }

                    // create TextWriter object to write data
                    // append or rewrite file
                    // flag 'true' - append
                    TextStream = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + ProgrammInfo.ProgrammName + "\\" + ProgrammInfo.ProgrammName + ".log", true);
                    // The message is written exactly as passed, with no timestamp added here;
                    // callers such as Initialize prefix their own date and time.
                    TextStream.WriteLine(LogMessage);
                    // Flush and Close push the line to disk and release the file handle, so the
                    // next call, from this or another method, can reopen the same file in append
                    // mode.
                    TextStream.Flush();
                    TextStream.Close();
                    TextStream.Dispose();
                
            }
            catch
            {
                // Shows a modal WPF error box on the calling thread; the text carries no exception
                // detail and the method then returns normally.
                MessageBox.Show("There is some error occured in the Log System. Please contact system administrator for more information", "Process error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Method structures the input webs/list/libraries/files urls and other information in the log file
        /// </summary>
        public void WriteInputDataToLog()
        {
            // Writes a multi-line block: a timestamped header, then detail lines indented by four
            // tabs. Every value is read from ProceedureDialog.ProceedureDialogObject.CurrentInfo,
            // so the call belongs after the dialog has filled in those settings. Any exception
            // thrown while reading them or writing lands in the catch at the end and produces the
            // error box.
            try
            {

                // create TextWriter object to write data
                // append or rewrite file
                // flag 'true' - append

                TextStream = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + ProgrammInfo.ProgrammName + "\\" + ProgrammInfo.ProgrammName + ".log", true);
                // Unlike WriteLogMessage, this method does not check for or create the log folder,
                // so the folder must already exist; if it does not, the StreamWriter constructor
                // throws and the catch reports it.
                TextStream.WriteLine(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tInput data block.");

                // On import the first site is where data goes, on export it is where data comes
                // from, so the same FirstSiteUrl is labelled target or source accordingly.
                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation == true)
                {
                    TextStream.WriteLine("\t\t\t\tChosen target site url: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl + "\"");
                }
                else
                {
                    TextStream.WriteLine("\t\t\t\tChosen source site url: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl + "\"");
                }


                // Login text for the first site: either the Windows account this process runs
                // under, wrapped as "interactive (account name)", or the login entered in the
                // dialog.
                string firstUserLogin;
                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsFirstCurrentUserSelected)
                {
                    firstUserLogin = "interactive (" + System.Security.Principal.WindowsIdentity.GetCurrent().Name + ")";
                }
                else
                {
                    firstUserLogin = ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstUserLogin;
                }

                // Same direction rule as the site URL: the first user belongs to the target side
                // on import and to the source side on export.
                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation == true)
                {
                    TextStream.WriteLine("\t\t\t\tChosen target user name: " + firstUserLogin);
                }
                else
                {
                    TextStream.WriteLine("\t\t\t\tChosen source user name: " + firstUserLogin);
                }

                // Stays empty unless the other side is a List, because only the List branches
                // below print the second login.
                string secondUserLogin = "";
                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType == DataTypes.List)
                {
                    // Same current-user rule as for the first site, applied to the second site's
                    // credentials.
                    if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsSecondCurrentUserSelected)
                    {
                        secondUserLogin = "interactive (" + System.Security.Principal.WindowsIdentity.GetCurrent().Name + ")";
                    }
                    else
                    {
                        secondUserLogin = ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondUserLogin;
                    }
                }

                // Import: TargetOperationType picks document-library or list wording, and
                // DataContainerType then describes where the data comes from.
                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation == true) // if data type - import: DL ==> DL
                {

                    TextStream.WriteLine("\t\t\t\tChosen type of operation: Import");

                    // Only DocumentLibrary and List are handled; any other value writes nothing
                    // beyond the operation line.
                    switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetOperationType)
                    {
                        case OperationTypes.DocumentLibrary:
                            {
                                // When a new destination is to be created there is no existing
                                // name to log, so only the creation notice is written.
                                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated == true)
                                {
                                    TextStream.WriteLine("\t\t\t\tNew Target Document Library should be created");
                                }
                                else
                                {
                                    TextStream.WriteLine("\t\t\t\tChosen Target Document Library name: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName);
                                }
                                // Source kinds: File is either a folder of files or an XML file,
                                // List adds the second site's URL, login, library name and
                                // permission flag, and ODBC logs only its type.
                                switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType)
                                {
                                    case DataTypes.File:
                                        {
                                            // Any FileDataContainerType other than Folder is
                                            // logged here as an XML file with FilePath.
                                            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType == FileDataContainerTypes.Folder)
                                            {
                                                TextStream.WriteLine("\t\t\t\tChosen Data Source Type: Folder");
                                                TextStream.WriteLine("\t\t\t\tChosen path to the folder: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.DirectoryForShare + "\"");
                                            }
                                            else
                                            {
                                                TextStream.WriteLine("\t\t\t\tChosen Data Source Type: XML file");
                                                TextStream.WriteLine("\t\t\t\tChosen path to the file: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath + "\"");
                                            }
                                        }
                                        break;
                                    case DataTypes.List:
                                        {
                                            TextStream.WriteLine("\t\t\t\tChosen Data Source Type: List");
                                            TextStream.WriteLine("\t\t\t\tChosen source site url: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl + "\"");
                                            TextStream.WriteLine("\t\t\t\tSource user name: " + secondUserLogin);
                                            TextStream.WriteLine("\t\t\t\tChosen Source Document Library name: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName);
                                            // The permission flag is only printed for a List
                                            // source, where the other side is also a SharePoint
                                            // library.
                                            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsPreservePermissions == true)
                                            {
                                                TextStream.WriteLine("\t\t\t\tSPPermissions should be preserved: True");
                                            }
                                            else
                                            {
                                                TextStream.WriteLine("\t\t\t\tSPPermissions should be preserved: False");
                                            }
                                        }
                                        break;

                                    case DataTypes.ODBC:
                                        {
                                            TextStream.WriteLine("\t\t\t\tChosen Data Source Type: ODBC");
                                        }
                                        break;
                                }

                                // For imports into a document library, workflow and if-exists
                                // settings are logged for every source kind, including Folder and
                                // ODBC.
                                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsWorkflowsShouldBeSkipped == true)
                                {
                                    TextStream.WriteLine("\t\t\t\tWorkflows should be skipped: True");
                                }
                                else
                                {
                                    TextStream.WriteLine("\t\t\t\tWorkflows should be skipped: False");
                                }

                                // IfExistsAction is joined by string concatenation, so its
                                // ToString text is what appears after the label.
                                TextStream.WriteLine("\t\t\t\tIf File exists: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction);

                                // save column associations
                                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType == DataTypes.List || (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType == DataTypes.File && ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType == FileDataContainerTypes.XML)) // Add list associations inforamtion
                                {
                                    // Only List sources and XML files reach this block; Folder and
                                    // ODBC sources log no column mapping here.
                                    TextStream.WriteLine("\t\t\t\tChosen List Associations:");

                                    // Collects target columns with no source column so they go on
                                    // one summary line instead of one line each.
                                    List<string> NotFoundedAssociationsList = new List<string>();

                                    // TargetColumns and SourceColumns are paired by index:
                                    // SourceColumns[i] feeds TargetColumns[i], and a null entry
                                    // means that target column is unmapped. SourceColumns needs at
                                    // least as many entries as TargetColumns, otherwise the index
                                    // throws and the catch shows the error box.
                                    for (int i = 0; i < ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns.Count; i++)
                                    {
                                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns[i] != null)
                                        {
                                            // With TargetColumns [Title, Owner, Due] and
                                            // SourceColumns [Name, null, null] this writes "Title
                                            // => Name", while Owner and Due go to the unmapped
                                            // list.
                                            TextStream.WriteLine("\t\t\t\t" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns[i] + " => " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns[i]);
                                        }
                                        else
                                        {
                                            NotFoundedAssociationsList.Add(ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns[i]);
                                        }
                                    }

                                    // An empty list means every target column has a source, so no
                                    // summary line is written.
                                    if (NotFoundedAssociationsList.Count > 0)
                                    {
                                        TextStream.Write("\t\t\t\tAssociations are not specified for these fields: ");

                                        for (int j = 0; j < NotFoundedAssociationsList.Count; j++)
                                        {
                                            // The comma goes before every name except the first,
                                            // so the example above yields "Owner, Due" on one
                                            // line.
                                            if (j == 0)
                                            {
                                                TextStream.Write(NotFoundedAssociationsList[j]);
                                            }
                                            else
                                            {
                                                TextStream.Write(", " + NotFoundedAssociationsList[j]);
                                            }
                                        }
                                        // Ends the summary line assembled from Write calls so the
                                        // next record starts on its own line.
                                        TextStream.WriteLine();
                                    }
                                }

                                // Skips the List case; without the break the switch would not
                                // compile, as C# forbids falling through.
                                break;
                            }

                        // Import into a list: the same shape as the document-library case, but
                        // File sources are CSV or XML files instead of a folder or XML file.
                        case OperationTypes.List:
                            {
                                // Same creation-versus-existing rule as for document libraries,
                                // with list wording.
                                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated == true)
                                {
                                    TextStream.WriteLine("\t\t\t\tNew Target List should be created");
                                }
                                else
                                {
                                    TextStream.WriteLine("\t\t\t\tChosen Target List name: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName);
                                }

                                // DataContainerType again selects the source description; values
                                // other than File, List and ODBC write nothing here.
                                switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType)
                                {
                                    case DataTypes.File:
                                        {
                                            TextStream.WriteLine("\t\t\t\tChosen Data Source Type: File");

                                            // Only CSV and XML are handled; any other file kind,
                                            // such as Folder, writes only the "File" line above.
                                            switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType)
                                            {
                                                // CSV needs its parsing settings logged: path,
                                                // separator, quote character and whether the first
                                                // row holds headings.
                                                case FileDataContainerTypes.CSV:
                                                    {
                                                        TextStream.WriteLine("\t\t\t\tChosen File Type: CSV File");
                                                        TextStream.WriteLine("\t\t\t\tChosen Path to the File: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath + "\"");
                                                        // Separator and quote are wrapped in double quotes
                                                        // so a space or tab value can still be seen in the
                                                        // log.
                                                        TextStream.WriteLine("\t\t\t\tChosen Type of Field Separator: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldSeparator.ToString() + "\"");
                                                        TextStream.WriteLine("\t\t\t\tChosen Type of Field Data Delimiter: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.Quote.ToString() + "\"");
                                                        // The headings flag decides whether the first CSV
                                                        // row is read as column names or as data, so both
                                                        // outcomes are logged explicitly.
                                                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsCSVFileContainsHeadings == true)
                                                        {
                                                            TextStream.WriteLine("\t\t\t\tFirst row contains column headings");
                                                        }
                                                        else
                                                        {
                                                            TextStream.WriteLine("\t\t\t\tFirst row doesn't contains column headings");
                                                        }
                                                        break;
                                                    }
                                                // XML sources log the permission flag and FilePath;
                                                // the path is written without surrounding quotes,
                                                // unlike the CSV branch.
                                                case FileDataContainerTypes.XML:
                                                    {
                                                        TextStream.WriteLine("\t\t\t\tChosen File Type: XML File");
                                                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsPreservePermissions == true)
                                                        {
                                                            TextStream.WriteLine("\t\t\t\tSPPermissions should be preserved: True");
                                                        }
                                                        else
                                                        {
                                                            TextStream.WriteLine("\t\t\t\tSPPermissions should be preserved: False");
                                                        }
                                                        TextStream.WriteLine("\t\t\t\tChosen Path to the File: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath);
                                                        break;
                                                    }
                                            }

                                            // Leaves the File case after the inner switch; the
                                            // inner break only exits the file-kind switch.
                                            break;
                                        }
                                    // A List source into a list logs the second site, its login,
                                    // the source list name and the permission flag.
                                    case DataTypes.List:
                                        {
                                            TextStream.WriteLine("\t\t\t\tChosen Data Source Type: List");
                                            TextStream.WriteLine("\t\t\t\tChosen source site url: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl + "\"");
                                            TextStream.WriteLine("\t\t\t\tSource user name: " + secondUserLogin);
                                            TextStream.WriteLine("\t\t\t\tChosen Source List name: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName);
                                            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsPreservePermissions == true)
                                            {
                                                TextStream.WriteLine("\t\t\t\tSPPermissions should be preserved: True");
                                            }
                                            else
                                            {
                                                TextStream.WriteLine("\t\t\t\tSPPermissions should be preserved: False");
                                            }
                                            break;
                                        }
                                    // ODBC logs only its type; no connection details are written.
                                    case DataTypes.ODBC:
                                        {
                                            TextStream.WriteLine("\t\t\t\tChosen Data Source Type: ODBC");
                                        }
                                        break;
                                }

                                // As with document libraries, workflow settings are logged for
                                // every list import whatever the source kind.
                                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsWorkflowsShouldBeSkipped == true)
                                {
                                    TextStream.WriteLine("\t\t\t\tWorkflows should be skipped: True");
                                }
                                else
                                {
                                    TextStream.WriteLine("\t\t\t\tWorkflows should be skipped: False");
                                }

                                // Same IfExistsAction setting as above, labelled for list items
                                // instead of files.
                                TextStream.WriteLine("\t\t\t\tIf listItem exists: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction);

                                // save column associations
                                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType == DataTypes.List || (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType == DataTypes.File && ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType == FileDataContainerTypes.XML)) // Add list associations inforamtion
                                {
                                    // Only List and XML sources reach this block, so a CSV source
                                    // into a list logs no column mapping.
                                    TextStream.WriteLine("\t\t\t\tChosen List Associations:");

                                    List<string> NotFoundedAssociationsList = new List<string>();

                                    // Same index pairing and null-means-unmapped rule as the
                                    // document-library block.
                                    for (int i = 0; i < ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns.Count; i++)
                                    {
                                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns[i] != null)
                                        {
                                            TextStream.WriteLine("\t\t\t\t" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns[i] + " => " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns[i]);
                                        }
                                        else
                                        {
                                            NotFoundedAssociationsList.Add(ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns[i]);
                                        }
                                    }

                                    // Summary line of unmapped target columns, written only when
                                    // at least one exists.
                                    if (NotFoundedAssociationsList.Count > 0)
                                    {
                                        TextStream.Write("\t\t\t\tAssociations are not specified for these fields: ");

                                        for (int i = 0; i < NotFoundedAssociationsList.Count; i++)
                                        {
                                            if (i == 0)
                                            {
                                                TextStream.Write(NotFoundedAssociationsList[i]);
                                            }
                                            else
                                            {
                                                TextStream.Write(", " + NotFoundedAssociationsList[i]);
                                            }
                                        }
                                        TextStream.WriteLine();
                                    }
                                }

                                break;
                            }
                    }
                }
                else // If data type - export: DL ==> FS/ DL
                {
                    // Export: SourceOperationType chooses the wording, and DataContainerType now
                    // describes where the data goes; the first site and user were already labelled
                    // as source above.
                    TextStream.WriteLine("\t\t\t\tChosen type of operation: Export");

                    // Only DocumentLibrary and List are handled; any other value writes nothing
                    // beyond the operation line.
                    switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceOperationType)
                    {
                        case OperationTypes.DocumentLibrary:
                            {
                                // The source library is read from, so its name is logged directly;
                                // the create-new option applies only to the destination.
                                TextStream.WriteLine("\t\t\t\tChosen Source Document Library name: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName);

                                switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType)
                                {
                                    // File destinations are either a folder or an XML file, chosen
                                    // by FileDataContainerType.
                                    case DataTypes.File:
                                        {
                                            // Any FileDataContainerType other than Folder is
                                            // logged here as an XML file with FilePath.
                                            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType == FileDataContainerTypes.Folder)
                                            {
                                                TextStream.WriteLine("\t\t\t\tChosen Data Destination Type: XFolder");
                                                TextStream.WriteLine("\t\t\t\tChosen path to the folder: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.DirectoryForShare + "\"");
                                            }
                                            else
                                            {
                                                TextStream.WriteLine("\t\t\t\tChosen Data Destination Type: XML file");
                                                TextStream.WriteLine("\t\t\t\tChosen path to the file: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath + "\"");
                                            }
                                        }
                                        break;
                                    // A List destination logs the second site and login labelled
                                    // as target, plus the new-or-existing destination library and
                                    // the permission flag.
                                    case DataTypes.List:
                                        {
                                            TextStream.WriteLine("\t\t\t\tChosen Data Destination Type: List");
                                            TextStream.WriteLine("\t\t\t\tChosen target site url: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl + "\"");
                                            TextStream.WriteLine("\t\t\t\tTarget user name: " + secondUserLogin);
                                            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated == true)
                                            {
                                                TextStream.WriteLine("\t\t\t\tNew Target Document Library should be created");
                                            }
                                            else
                                            {
                                                TextStream.WriteLine("\t\t\t\tChosen Target Document Library name: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName);
                                            }
                                            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsPreservePermissions == true)
                                            {
                                                TextStream.WriteLine("\t\t\t\tSPPermissions should be preserved: True");
                                            }
                                            else
                                            {
                                                TextStream.WriteLine("\t\t\t\tSPPermissions should be preserved: False");
                                            }
                                            break;
                                        }
                                    // ODBC destinations log only their type.
                                    case DataTypes.ODBC:
                                        {
                                            TextStream.WriteLine("\t\t\t\tChosen Data Destination Type: ODBC");
                                        }
                                        break;
                                }

                                // For exports, workflow and if-exists settings are logged only for
                                // a List destination; file and ODBC destinations skip them.
                                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType == DataTypes.List)
                                {
                                    if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsWorkflowsShouldBeSkipped == true)
                                    {
                                        TextStream.WriteLine("\t\t\t\tWorkflows should be skipped: True");
                                    }
                                    else
                                    {
                                        TextStream.WriteLine("\t\t\t\tWorkflows should be skipped: False");
                                    }
                                    TextStream.WriteLine("\t\t\t\tIf File exists: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction);
                                }

                                // save column associations
                                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType == DataTypes.List) // Add list associations inforamtion
                                {
                                    // Column mappings are logged for exports only when the
                                    // destination is a List.
                                    TextStream.WriteLine("\t\t\t\tChosen List Associations:");

                                    List<string> NotFoundedAssociationsList = new List<string>();

                                    // Same index pairing as the import blocks: SourceColumns[i]
                                    // maps to TargetColumns[i], and null means unmapped.
                                    for (int i = 0; i < ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns.Count; i++)
                                    {
                                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns[i] != null)
                                        {
                                            TextStream.WriteLine("\t\t\t\t" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns[i] + " => " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns[i]);
                                        }
                                        else
                                        {
                                            NotFoundedAssociationsList.Add(ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns[i]);
                                        }
                                    }

                                    // Summary of unmapped target columns, omitted when every
                                    // column has a source.
                                    if (NotFoundedAssociationsList.Count > 0)
                                    {
                                        TextStream.Write("\t\t\t\tAssociations are not specified for these fields: ");

                                        for (int i = 0; i < NotFoundedAssociationsList.Count; i++)
                                        {
                                            if (i == 0)
                                            {
                                                TextStream.Write(NotFoundedAssociationsList[i]);
                                            }
                                            else
                                            {
                                                TextStream.Write(", " + NotFoundedAssociationsList[i]);
                                            }
                                        }
                                        TextStream.WriteLine();
                                    }
                                }
                                break;
                            }
                        // Export from a list: files can be CSV or XML, and a List destination adds
                        // the second site, login and destination list.
                        case OperationTypes.List:
                            {
                                // The source list name is logged first, before the destination
                                // details.
                                TextStream.WriteLine("\t\t\t\tChosen Source List name: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName);
                                switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType)
                                {
                                    case DataTypes.File:
                                        {
                                            TextStream.WriteLine("\t\t\t\tChosen Data Destination Type: File");

                                            // Only CSV and XML are handled; another file kind
                                            // writes only the "File" line.
                                            switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType)
                                            {
                                                // CSV destination logs path, separator, quote
                                                // character and headings flag, each shown as for
                                                // imports.
                                                case FileDataContainerTypes.CSV:
                                                    {
                                                        TextStream.WriteLine("\t\t\t\tChosen File Type: CSV File");
                                                        TextStream.WriteLine("\t\t\t\tChosen Path to the File: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath + "\"");
                                                        TextStream.WriteLine("\t\t\t\tChosen Type of Field Separator: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldSeparator.ToString() + "\"");
                                                        TextStream.WriteLine("\t\t\t\tChosen Type of Field Data Delimiter: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.Quote.ToString() + "\"");
                                                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsCSVFileContainsHeadings == true)
                                                        {
                                                            TextStream.WriteLine("\t\t\t\tFirst row contains column headings");
                                                        }
                                                        else
                                                        {
                                                            TextStream.WriteLine("\t\t\t\tFirst row doesn't contains column headings");
                                                        }
                                                        break;
                                                    }
                                                // XML destination logs the permission flag and the
                                                // path, the path without surrounding quotes.
                                                case FileDataContainerTypes.XML:
                                                    {
                                                        TextStream.WriteLine("\t\t\t\tChosen File Type: XML File");
                                                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsPreservePermissions == true)
                                                        {
                                                            TextStream.WriteLine("\t\t\t\tSPPermissions should be preserved: True");
                                                        }
                                                        else
                                                        {
                                                            TextStream.WriteLine("\t\t\t\tSPPermissions should be preserved: False");
                                                        }
                                                        TextStream.WriteLine("\t\t\t\tChosen Path to the File: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath);
                                                        break;
                                                    }
                                            }
                                            // Logged after the file-kind switch, so the attachment
                                            // flag appears for every file destination of a list
                                            // export, CSV, XML or any other kind.
                                            TextStream.WriteLine("\t\t\t\tAttachments should be exported: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsAttchmentsSholdBeExported);
                                            break;
                                        }
                                    // List destination: second site and login are labelled target,
                                    // followed by the new-or-existing list and the permission
                                    // flag.
                                    case DataTypes.List:
                                        {
                                            TextStream.WriteLine("\t\t\t\tChosen Data Destination Type: List");
                                            TextStream.WriteLine("\t\t\t\tChosen target site url: \"" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl + "\"");
                                            TextStream.WriteLine("\t\t\t\tTarget user name: " + secondUserLogin);
                                            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated == true)
                                            {
                                                TextStream.WriteLine("\t\t\t\tNew Target List should be created");
                                            }
                                            else
                                            {
                                                TextStream.WriteLine("\t\t\t\tChosen Target List name: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName);
                                            }
                                            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsPreservePermissions == true)
                                            {
                                                TextStream.WriteLine("\t\t\t\tSPPermissions should be preserved: True");
                                            }
                                            else
                                            {
                                                TextStream.WriteLine("\t\t\t\tSPPermissions should be preserved: False");
                                            }
                                            break;
                                        }
                                    // ODBC destinations log only their type.
                                    case DataTypes.ODBC:
                                        {
                                            TextStream.WriteLine("\t\t\t\tChosen Data Destination Type: ODBC");
                                        }
                                        break;
                                }

                                // Workflow and if-exists settings are logged only for a List
                                // destination, as in the document-library export.
                                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType == DataTypes.List)
                                {
                                    if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsWorkflowsShouldBeSkipped == true)
                                    {
                                        TextStream.WriteLine("\t\t\t\tWorkflows should be skipped: True");
                                    }
                                    else
                                    {
                                        TextStream.WriteLine("\t\t\t\tWorkflows should be skipped: False");
                                    }
                                    TextStream.WriteLine("\t\t\t\tIf File exists: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction);
                                }

                                // save column associations
                                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType == DataTypes.List) // Add list associations inforamtion
                                {
                                    // Column mappings are logged only for a List destination.
                                    TextStream.WriteLine("\t\t\t\tChosen List Associations:");

                                    List<string> NotFoundedAssociationsList = new List<string>();

                                    // Same index pairing as above; SourceColumns must be at least
                                    // as long as TargetColumns.
                                    for (int i = 0; i < ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns.Count; i++)
                                    {
                                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns[i] != null)
                                        {
                                            TextStream.WriteLine("\t\t\t\t" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns[i] + " => " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns[i]);
                                        }
                                        else
                                        {
                                            NotFoundedAssociationsList.Add(ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns[i]);
                                        }
                                    }

                                    // Summary line of unmapped target columns, only when there is
                                    // at least one.
                                    if (NotFoundedAssociationsList.Count > 0)
                                    {
                                        TextStream.Write("\t\t\t\tAssociations are not specified for these fields: ");

                                        for (int i = 0; i < NotFoundedAssociationsList.Count; i++)
                                        {
                                            if (i == 0)
                                            {
                                                TextStream.Write(NotFoundedAssociationsList[i]);
                                            }
                                            else
                                            {
                                                TextStream.Write(", " + NotFoundedAssociationsList[i]);
                                            }
                                        }
                                        TextStream.WriteLine();
                                    }
                                }
                                break;
                            }
                    }
                }

                // Flushes the whole buffered block to disk and releases the file so later calls
                // can append to it.
                TextStream.Flush();
                TextStream.Close();
                TextStream.Dispose();
            }
            catch
            {
                // Any failure while reading settings or writing the block ends here with a modal
                // error box; the method then returns normally.
                MessageBox.Show("There is some error occured in the Log System. Please contact system administrator for more information", "Process error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Method structures the information about occured during the migration errors.
        /// </summary>
        /// <param name="errorsResult"></param>
        public void WriteResultDataToLog(List<ShareErrorsResult> errorsResult)
        {
            // Writes a timestamped result block: one success line when the list is empty,
            // otherwise a heading followed by one line per error in list order.
            try
            {
                // create TextWriter object to write data
                // append or rewrite file
                // flag 'true' - append
                TextStream = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + ProgrammInfo.ProgrammName + "\\" + ProgrammInfo.ProgrammName + ".log", true);
                // The header uses the same culture-formatted date and time layout as the other
                // blocks so entries read consistently.
                TextStream.WriteLine(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tResult block.");

                // An empty list is treated as full success. errorsResult itself must not be null,
                // since reading Count would throw into the catch.
                if (errorsResult.Count == 0)
                {
                    TextStream.WriteLine("\t\t\t\tAll information has been sent to the SharePoint server successfully.");
                }
                else
                {
                    TextStream.WriteLine("\t\t\t\tThere is some errors were occured while processing:");

                    for (int i = 0; i < errorsResult.Count; i++)
                    {
                        // ID -1 marks an error not tied to a specific item, so only its message is
                        // logged.
                        if (errorsResult[i].ID == -1)
                        {
                            TextStream.WriteLine("\t\t\t\t" + errorsResult[i].ErrorMessage);
                        }
                        else
                        {
                            // Other IDs are zero-based and shown one-based: ID 0 gives "Item N '1'
                            // " followed by the message. The parentheses make the addition
                            // numeric; without them 0 and 1 would be joined as text into "01".
                            TextStream.WriteLine("\t\t\t\tItem N '" + (errorsResult[i].ID + 1) + "' " + errorsResult[i].ErrorMessage);
                        }
                    }
                }

                // Pushes the result block to disk and releases the file handle.
                TextStream.Flush();
                TextStream.Close();
                TextStream.Dispose();
            }
            catch
            {
                // Errors while writing the result block are reported with the same modal message
                // box.
                MessageBox.Show("There is some error occured in the Log System. Please contact system administrator for more information", "Process error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

    }

}
