/*
 * A WPF user control that shows the final summary of a transfer run in a rich text box.
 * ResultTextChange reads the shared settings object
 * ProceedureDialog.ProceedureDialogObject.CurrentInfo and the static counters on DefaultProgress,
 * then appends two paragraphs to the box's FlowDocument: first the chosen settings, then the
 * outcome with counts, errors and links. The constructor must run first, because it gives
 * SummaryTextBox the document that ResultTextChange appends to. Nothing is ever cleared, so a
 * second call to ResultTextChange adds a second copy of both paragraphs below the first. The
 * remaining interface members register the control with the dialog and return fixed captions and
 * answers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

namespace JaldaFen.ProceedureDialog
{
    public partial class DefaultResults : UserControl, IProceedureResultComponent
    {
        /// <summary>
        /// Builds the control and gives the rich text box a fresh document for ResultTextChange to
        /// fill.
        /// </summary>
        public DefaultResults()
        {
            // InitializeComponent builds the XAML tree and sets SummaryTextBox, so the document
            // can only be assigned after this call; before it, the field is still null.
            InitializeComponent();
            // A new, empty FlowDocument is attached, so later Blocks.Add calls start from an empty
            // summary rather than from any content the markup may have given the box.
            FlowDocument doc = new FlowDocument();
            SummaryTextBox.Document = doc;
        }

        /// <summary>
        /// Writes the settings summary and then the results into SummaryTextBox. Text is shown only
        /// when ShareErrors is empty; otherwise each entry in ShareErrors is listed instead. The
        /// settings text follows the same nesting as the choices: direction (import or export),
        /// then the SharePoint-side operation type, then the data container on the other side.
        /// </summary>
        public void ResultTextChange(string Text, List<ShareErrorsResult> ShareErrors)
        {
            // cur_info holds the shared settings object and is used for most reads below; a few
            // lines reach the same settings through the full ProceedureDialogObject path.
            InfoForShare cur_info = ProceedureDialog.ProceedureDialogObject.CurrentInfo;
            Paragraph p = new Paragraph();
            // Every string added to Inlines becomes a separate Run in the same Paragraph. Line
            // breaks come from the leading "\n" of each string, so the whole settings block stays
            // one paragraph.
            p.Inlines.Add("Choosen settings:");
            // FirstSiteUrl is the target site on import and the source site on export; only the
            // label changes, not the value printed.
            if(cur_info.IsImportTypeOfOperation)
            {
                p.Inlines.Add("\nChosen target site url: \"" + cur_info.FirstSiteUrl + "\"");
            }
            else
            {
                p.Inlines.Add("\nChosen source site url: \"" + cur_info.FirstSiteUrl + "\"");
            }
            string f_login;
            // When the current Windows user was chosen, the line shows "interactive (" plus the
            // name of the account this process runs under, for example "interactive
            // (DOMAIN\jdoe)"; otherwise it shows the login typed into the dialog.
            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsFirstCurrentUserSelected)
            {
                f_login = "interactive (" + System.Security.Principal.WindowsIdentity.GetCurrent().Name + ")";
            }
            else
            {
                f_login = ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstUserLogin;
            }

            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation)
            {
                p.Inlines.Add("\nChosen target user name: " + f_login);
            }
            else
            {
                p.Inlines.Add("\nChosen source user name: " + f_login);
            }
            // sec_login stays empty unless the data container is a List, since only then is there
            // a second site and account. It is printed only inside the List branches below, so the
            // empty value never appears in the text.
            string sec_login = "";
            if (cur_info.DataContainerType == DataTypes.List)
            {
                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsSecondCurrentUserSelected)
                {
                    sec_login = "interactive (" + System.Security.Principal.WindowsIdentity.GetCurrent().Name + ")";
                }
                else
                {
                    sec_login = ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondUserLogin;
                }
            }

            // Import reads TargetOperationType and export reads SourceOperationType. Only
            // DocumentLibrary and List produce further lines; any other value leaves the settings
            // paragraph at the direction line.
            if (cur_info.IsImportTypeOfOperation)//Import
            {
                p.Inlines.Add("\nChosen type of operation: Import");
                // Import into a document library or a list; the data container describes where the
                // data comes from.
                switch (cur_info.TargetOperationType)
                {
                    case OperationTypes.DocumentLibrary:
                        {
                            // Either a new library is to be created, in which case no name is
                            // printed, or an existing one was picked by name.
                            if(cur_info.IsNewDestinationListShouldBeCreated)
                            {
                                p.Inlines.Add("\nNew Target Document Library should be created");
                            }
                            else
                            {
                                p.Inlines.Add("\nChosen Target Document Library name: " + cur_info.TargetListName);
                            }
                            // For a document library import the source may be a local folder, an
                            // XML file, another list, or ODBC; ODBC prints only its type.
                            switch (cur_info.DataContainerType)
                            {
                                case DataTypes.File:
                                    {
                                        // Any file container type other than Folder is labelled as
                                        // an XML file here, and its FilePath is shown in quotes.
                                        if(cur_info.FileDataContainerType == FileDataContainerTypes.Folder)
                                        {
                                            p.Inlines.Add("\nChosen Data Source Type: Folder");
                                            p.Inlines.Add("\nChosen path to the folder: \"" + cur_info.DirectoryForShare + "\"");
                                        }
                                        else
                                        {
                                            p.Inlines.Add("\nChosen Data Source Type: XML file");
                                            p.Inlines.Add("\nChosen path to the file: \"" + cur_info.FilePath + "\"");
                                        }
                                        break;
                                    }
                                case DataTypes.List:
                                    {
                                        p.Inlines.Add("\nChosen Data Source Type: List");
                                        // SecondSiteUrl and sec_login describe the source site and
                                        // account when another list feeds this import.
                                        p.Inlines.Add("\nChosen source site url: \"" + cur_info.SecondSiteUrl + "\"");
                                        p.Inlines.Add("\nSource user name: " + sec_login);
                                        p.Inlines.Add("\nChosen Source Document Library name: " + cur_info.SourceListName);
                                        // The boolean is turned into fixed True/False text rather
                                        // than printed with ToString, keeping the wording of these
                                        // lines under this code's control.
                                        if(cur_info.IsPreservePermissions )
                                        {
                                            p.Inlines.Add("\nPermissions should be preserved: True");
                                        }
                                        else
                                        {
                                            p.Inlines.Add("\nPermissions should be preserved: False");
                                        }
                                        break;
                                    }
                                case DataTypes.ODBC:
                                    {
                                        p.Inlines.Add("\nChosen Data Source Type: ODBC");
                                        break;
                                    }
                            }
                            // The workflow and if-exists lines are printed for every data
                            // container of a document library import, ODBC included.
                            if(cur_info.IsWorkflowsShouldBeSkipped)
                            {
                                p.Inlines.Add("\nWorkflow execution should be skipped: True");
                            }
                            else
                            {
                                p.Inlines.Add("\nWorkflow execution should be skipped: False");
                            }
                            // IfExistsAction is joined into the string through its ToString, so an
                            // enum value prints as its member name.
                            p.Inlines.Add("\nIf the destination file already exists: " + cur_info.IfExistsAction);
                            // Field associations are listed only for a List source or an XML file
                            // source; folder and ODBC sources skip this block. SourceColumns is
                            // indexed with the same i as TargetColumns, so it must hold at least
                            // TargetColumns.Count entries or the indexing throws.
                            if (cur_info.DataContainerType == DataTypes.List || (cur_info.DataContainerType == DataTypes.File && cur_info.FileDataContainerType == FileDataContainerTypes.XML))
                            {
                                p.Inlines.Add("\nChosen List Associations:");
                                List<string> not_specified_associations = new List<string>();
                                // Example: TargetColumns [Title, Owner, Due] with SourceColumns
                                // [Name, null, Date] prints "Title => Name" and "Due => Date", and
                                // collects Owner for the unspecified list below.
                                for (int i = 0; i < cur_info.TargetColumns.Count; i++)
                                {
                                    if (cur_info.SourceColumns[i] != null)
                                    {
                                        p.Inlines.Add("\n" + cur_info.TargetColumns[i] + " => " + cur_info.SourceColumns[i]);
                                    }
                                    else
                                    {
                                        not_specified_associations.Add(cur_info.TargetColumns[i]);
                                    }
                                }
                                // The heading for unmapped fields is written only when at least
                                // one target column had a null source, so a fully mapped list adds
                                // nothing here.
                                if (not_specified_associations.Count > 0)
                                {
                                    p.Inlines.Add("\nFollowing list field association were not specified: ");
                                    // The names are joined with ", " and the first has no prefix;
                                    // two names Owner and Status print as "Owner, Status" on the
                                    // heading's line.
                                    for (int i = 0; i < not_specified_associations.Count; i++)
                                    {
                                        if (i == 0)
                                        {
                                            p.Inlines.Add(not_specified_associations[i]);
                                        }
                                        else
                                        {
                                            p.Inlines.Add(", " + not_specified_associations[i]);
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    // Import into a list; the wording speaks of lists and list items instead of
                    // document libraries and files.
                    case OperationTypes.List:
                        {
                            if (cur_info.IsNewDestinationListShouldBeCreated)
                            {
                                p.Inlines.Add("\nNew Target List should be created");
                            }
                            else
                            {
                                p.Inlines.Add("\nChosen Target List name: " + cur_info.TargetListName);
                            }
                            switch (cur_info.DataContainerType)
                            {
                                case DataTypes.File:
                                    {
                                        p.Inlines.Add("\nChosen Data Source Type: File");
                                        // Only CSV and XML add lines here; a Folder value under a
                                        // list import adds nothing beyond "File".
                                        switch (cur_info.FileDataContainerType)
                                        {
                                            case FileDataContainerTypes.CSV:
                                                {
                                                    p.Inlines.Add("\nChosen File Type: CSV File");
                                                    p.Inlines.Add("\nChosen Path to the File: \"" + cur_info.FilePath + "\"");
                                                    // FieldSeparator and Quote are printed through
                                                    // ToString between quotes, so a comma separator
                                                    // reads as "," and a tab appears as a literal tab
                                                    // between the quotes.
                                                    p.Inlines.Add("\nChosen Type of Field Separator: \"" + cur_info.FieldSeparator.ToString() + "\"");
                                                    p.Inlines.Add("\nChosen Type of Field Data Delimiter: \"" + cur_info.Quote.ToString() + "\"");
                                                    // The headings flag decides which of the two fixed
                                                    // sentences is shown about the first CSV row.
                                                    if (cur_info.IsCSVFileContainsHeadings)
                                                    {
                                                        p.Inlines.Add("\nFirst row contains column headings");
                                                    }
                                                    else
                                                    {
                                                        p.Inlines.Add("\nFirst row doesn't contains column headings");
                                                    }
                                                    break;
                                                }
                                            case FileDataContainerTypes.XML:
                                                {
                                                    p.Inlines.Add("\nChosen File Type: XML File");
                                                    if(cur_info.IsPreservePermissions)
                                                    {
                                                        p.Inlines.Add("\nSPPermissions should be preserved: True");
                                                    }
                                                    else
                                                    {
                                                        p.Inlines.Add("\nSPPermissions should be preserved: False");
                                                    }
                                                    p.Inlines.Add("\nChosen Path to the File: " + cur_info.FilePath);
                                                    break;
                                                }
                                        }
                                        break;
                                    }
                                // A list-to-list import names the second site, its account and the
                                // source list, like the document library case above.
                                case DataTypes.List:
                                    {
                                        p.Inlines.Add("\nChosen Data Source Type: List");
                                        p.Inlines.Add("\nChosen source site url: \"" + cur_info.SecondSiteUrl + "\"");
                                        p.Inlines.Add("\nSource user name: " + sec_login);
                                        p.Inlines.Add("\nChosen Source List name: " + cur_info.SourceListName);
                                        if (cur_info.IsPreservePermissions)
                                        {
                                            p.Inlines.Add("\nSPPermissions should be preserved: True");
                                        }
                                        else
                                        {
                                            p.Inlines.Add("\nSPPermissions should be preserved: False");
                                        }
                                        break;
                                    }
                                case DataTypes.ODBC:
                                    {
                                        p.Inlines.Add("\nChosen Data Source Type: ODBC");
                                        break;
                                    }
                            }
                            // As with document libraries, the workflow line and the if-exists
                            // action are shown for every data source of a list import.
                            if (cur_info.IsWorkflowsShouldBeSkipped)
                            {
                                p.Inlines.Add("\nWorkflows should be skipped: True");
                            }
                            else
                            {
                                p.Inlines.Add("\nWorkflows should be skipped: False");
                            }
                            p.Inlines.Add("\nIf listItem exists: " + cur_info.IfExistsAction);
                            // Same association rule as for document libraries: shown for a List
                            // source or an XML file, with target-to-source pairs first and
                            // unmapped target fields gathered at the end.
                            if (cur_info.DataContainerType == DataTypes.List || (cur_info.DataContainerType == DataTypes.File && cur_info.FileDataContainerType == FileDataContainerTypes.XML))
                            {
                                p.Inlines.Add("\nChosen List Associations:");
                                List<string> not_specified_associations = new List<string>();
                                for (int i = 0; i < cur_info.TargetColumns.Count; i++)
                                {
                                    if (cur_info.SourceColumns[i] != null)
                                    {
                                        p.Inlines.Add("\n" + cur_info.TargetColumns[i] + " => " + cur_info.SourceColumns[i]);
                                    }
                                    else
                                    {
                                        not_specified_associations.Add(cur_info.TargetColumns[i]);
                                    }
                                }
                                if (not_specified_associations.Count > 0)
                                {
                                    p.Inlines.Add("\nList field association were not specified: ");
                                    for (int i = 0; i < not_specified_associations.Count; i++)
                                    {
                                        if (i == 0)
                                        {
                                            p.Inlines.Add(not_specified_associations[i]);
                                        }
                                        else
                                        {
                                            p.Inlines.Add(", " + not_specified_associations[i]);
                                        }
                                    }
                                }
                            }
                            break;
                        }
                }
            }
            else//Export
            {
                // Export reads SourceOperationType, and the data container now describes the
                // destination rather than the source.
                p.Inlines.Add("\nChosen type of operation: Export");
                switch (cur_info.SourceOperationType)
                {
                    case OperationTypes.DocumentLibrary:
                        {
                            // On export the library being read from is always named; whether a new
                            // destination is created matters only for a List destination.
                            p.Inlines.Add("\nChosen Source Document Library name: " + cur_info.SourceListName);
                            switch (cur_info.DataContainerType)
                            {
                                // File destination: a folder receives files as separate entries,
                                // while the other setting writes one XML file whose path is shown.
                                case DataTypes.File:
                                    {
                                        if(cur_info.FileDataContainerType == FileDataContainerTypes.Folder)
                                        {
                                            p.Inlines.Add("\nChosen Data Destination Type: XFolder");
                                            p.Inlines.Add("\nChosen path to the folder: \"" + cur_info.DirectoryForShare + "\"");
                                        }
                                        else
                                        {
                                            p.Inlines.Add("\nChosen Data Destination Type: XML file");
                                            p.Inlines.Add("\nChosen path to the file: \"" + cur_info.FilePath + "\"");
                                        }
                                        break;
                                    }
                                case DataTypes.List:
                                    {
                                        p.Inlines.Add("\nChosen Data Destination Type: List");
                                        // For a List destination the second site and account are
                                        // the target side, so the labels say "target".
                                        p.Inlines.Add("\nChosen target site url: \"" + cur_info.SecondSiteUrl + "\"");
                                        p.Inlines.Add("\nTarget user name: " + sec_login);
                                        if(cur_info.IsNewDestinationListShouldBeCreated)
                                        {
                                            p.Inlines.Add("\nNew Target Document Library should be created");
                                        }
                                        else
                                        {
                                            p.Inlines.Add("\nChosen Target Document Library name: " + cur_info.TargetListName);
                                        }
                                        if(cur_info.IsPreservePermissions)
                                        {
                                            p.Inlines.Add("\nSPPermissions should be preserved: True");
                                        }
                                        else
                                        {
                                            p.Inlines.Add("\nSPPermissions should be preserved: False");
                                        }
                                        break;
                                    }
                                case DataTypes.ODBC:
                                    {
                                        p.Inlines.Add("\nChosen Data Destination Type: ODBC");
                                        break;
                                    }
                            }
                            // The workflow and if-exists lines are shown on export only when the
                            // destination is a list; file and ODBC destinations print neither.
                            if (cur_info.DataContainerType == DataTypes.List)
                            {
                                if (cur_info.IsWorkflowsShouldBeSkipped)
                                {
                                    p.Inlines.Add("\nWorkflows should be skipped: True");
                                }
                                else
                                {
                                    p.Inlines.Add("\nWorkflows should be skipped: False");
                                }
                                p.Inlines.Add("\nIf File exists: " + cur_info.IfExistsAction);
                            }
                            // Unlike import, export lists field associations only for a List
                            // destination; an XML file destination shows no mapping.
                            if (cur_info.DataContainerType == DataTypes.List)
                            {
                                p.Inlines.Add("\nChosen List Associations:");
                                List<string> not_specified_associations = new List<string>();
                                // Same pairing rule as above: SourceColumns[i] belongs to
                                // TargetColumns[i], and a null entry marks a target field with no
                                // source.
                                for (int i = 0; i < cur_info.TargetColumns.Count; i++)
                                {
                                    if (cur_info.SourceColumns[i] != null)
                                    {
                                        p.Inlines.Add("\n" + cur_info.TargetColumns[i] + " => " + cur_info.SourceColumns[i]);
                                    }
                                    else
                                    {
                                        not_specified_associations.Add(cur_info.TargetColumns[i]);
                                    }
                                }
                                if (not_specified_associations.Count > 0)
                                {
                                    p.Inlines.Add("\nAssociations are not specified for these fields: ");
                                    for (int i = 0; i < not_specified_associations.Count; i++)
                                    {
                                        if (i == 0)
                                        {
                                            p.Inlines.Add(not_specified_associations[i]);
                                        }
                                        else
                                        {
                                            p.Inlines.Add(", " + not_specified_associations[i]);
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    // Export from a list; the destination may be a file, another list or ODBC.
                    case OperationTypes.List:
                        {
                            p.Inlines.Add("\nChosen Source List name: " + cur_info.SourceListName);
                            switch (cur_info.DataContainerType)
                            {
                                case DataTypes.File:
                                    {
                                        p.Inlines.Add("\nChosen Data Destination Type: File");
                                        // Only CSV and XML destinations add details; other file
                                        // container values print just "File" plus the attachments
                                        // line.
                                        switch (cur_info.FileDataContainerType)
                                        {
                                            case FileDataContainerTypes.CSV:
                                                {
                                                    p.Inlines.Add("\nChosen File Type: CSV File");
                                                    p.Inlines.Add("\nChosen Path to the File: \"" + cur_info.FilePath + "\"");
                                                    p.Inlines.Add("\nChosen Type of Field Separator: \"" + cur_info.FieldSeparator.ToString() + "\"");
                                                    p.Inlines.Add("\nChosen Type of Field Data Delimiter: \"" + cur_info.Quote.ToString() + "\"");
                                                    if (cur_info.IsCSVFileContainsHeadings)
                                                    {
                                                        p.Inlines.Add("\nFirst row contains column headings");
                                                    }
                                                    else
                                                    {
                                                        p.Inlines.Add("\nFirst row doesn't contains column headings");
                                                    }
                                                    break;
                                                }
                                            case FileDataContainerTypes.XML:
                                                {
                                                    p.Inlines.Add("\nChosen File Type: XML File");
                                                    if(cur_info.IsPreservePermissions)
                                                    {
                                                        p.Inlines.Add("\nSPPermissions should be preserved: True");
                                                    }
                                                    else
                                                    {
                                                        p.Inlines.Add("\nSPPermissions should be preserved: False");
                                                    }
                                                    p.Inlines.Add("\nChosen Path to the File: " + cur_info.FilePath);
                                                    break;
                                                }
                                        }
                                        // Printed for every File destination, CSV or XML; the
                                        // boolean is concatenated directly and so appears as True
                                        // or False.
                                        p.Inlines.Add("\nAttachments should be exported: " + cur_info.IsAttchmentsSholdBeExported);
                                        break;
                                    }
                                case DataTypes.List:
                                    {
                                        p.Inlines.Add("\nChosen Data Destination Type: List");
                                        p.Inlines.Add("\nChosen target site url: \"" + cur_info.SecondSiteUrl + "\"");
                                        p.Inlines.Add("\nTarget user name: " + sec_login);
                                        if (cur_info.IsNewDestinationListShouldBeCreated)
                                        {
                                            p.Inlines.Add("\nNew Target List should be created");
                                        }
                                        else
                                        {
                                            p.Inlines.Add("\nChosen Target List name: " + cur_info.TargetListName);
                                        }
                                        if(cur_info.IsPreservePermissions)
                                        {
                                            p.Inlines.Add("\nSPPermissions should be preserved: True");
                                        }
                                        else
                                        {
                                            p.Inlines.Add("\nSPPermissions should be preserved: False");
                                        }
                                        break;
                                    }
                                case DataTypes.ODBC:
                                    {
                                        p.Inlines.Add("\nChosen Data Destination Type: ODBC");
                                        break;
                                    }
                            }
                            // As with document library export, workflow and if-exists lines appear
                            // only for a List destination.
                            if (cur_info.DataContainerType == DataTypes.List)
                            {
                                if (cur_info.IsWorkflowsShouldBeSkipped)
                                {
                                    p.Inlines.Add("\nWorkflows should be skipped: True");
                                }
                                else
                                {
                                    p.Inlines.Add("\nWorkflows should be skipped: False");
                                }
                                p.Inlines.Add("\nIf File exists: " + cur_info.IfExistsAction);
                            }
                            // Associations on list export are again limited to a List destination,
                            // using the same target-to-source layout and unmapped-field line.
                            if (cur_info.DataContainerType == DataTypes.List)
                            {
                                p.Inlines.Add("\nChosen List Associations:");
                                List<string> not_specified_associations = new List<string>();
                                for (int i = 0; i < cur_info.TargetColumns.Count; i++)
                                {
                                    if (cur_info.SourceColumns[i] != null)
                                    {
                                        p.Inlines.Add("\n" + cur_info.TargetColumns[i] + " => " + cur_info.SourceColumns[i]);
                                    }
                                    else
                                    {
                                        not_specified_associations.Add(cur_info.TargetColumns[i]);
                                    }
                                }
                                if (not_specified_associations.Count > 0)
                                {
                                    p.Inlines.Add("\nAssociations are not specified for these fields: ");
                                    for (int i = 0; i < not_specified_associations.Count; i++)
                                    {
                                        if (i == 0)
                                        {
                                            p.Inlines.Add(not_specified_associations[i]);
                                        }
                                        else
                                        {
                                            p.Inlines.Add(", " + not_specified_associations[i]);
                                        }
                                    }
                                }
                            }
                            break;
                        }
                }
            }
            // The settings paragraph is added as its own block before the results paragraph is
            // built, so the summary always reads settings first, then results.
            SummaryTextBox.Document.Blocks.Add(p);

            // p is reused for a second, separate paragraph that holds the results and the links.
            p = new Paragraph();

            
            p.Inlines.Add("Results:\n");
            // With no errors, the caller's Text is shown, followed by one count line chosen by
            // whether the SharePoint side is a list or a document library. Example: SuccessItems
            // 40, TotalItems 40, TotalExpendedSeconds 12.346 gives "40 items of 40 total has been
            // added in 12.35 seconds".
            if (ShareErrors.Count == 0)
            {
                p.Inlines.Add(Text);
                // The SharePoint side is the target on import and the source on export, so each
                // test checks the operation type that matches the direction.
                if ((cur_info.IsImportTypeOfOperation && cur_info.TargetOperationType == OperationTypes.List) || (!cur_info.IsImportTypeOfOperation && cur_info.SourceOperationType == OperationTypes.List))
                {
                    // The "0.##" format keeps at most two decimals and drops trailing zeros: 12.5
                    // prints as "12.5" and 3.0 as "3".
                    p.Inlines.Add("\n" + DefaultProgress.SuccessItems + " items of " + DefaultProgress.TotalItems + " total has been added in " + DefaultProgress.TotalExpendedSeconds.ToString("0.##") + " seconds");
                }
                else if ((cur_info.IsImportTypeOfOperation && cur_info.TargetOperationType == OperationTypes.DocumentLibrary) || (!cur_info.IsImportTypeOfOperation && cur_info.SourceOperationType == OperationTypes.DocumentLibrary))
                {
                    p.Inlines.Add("\n" + DefaultProgress.SuccessItems + " files of " + DefaultProgress.TotalItems + " total has been added in " + DefaultProgress.TotalExpendedSeconds.ToString("0.##") + " seconds");
                }
            }
            else
            {
                // When errors exist, Text is not shown; the counts and the error list replace it.
                if ((cur_info.IsImportTypeOfOperation && cur_info.TargetOperationType == OperationTypes.List) || (!cur_info.IsImportTypeOfOperation && cur_info.SourceOperationType == OperationTypes.List))
                {
                    // Items saved without their attachments still count as added. Example:
                    // TotalItems 50, SuccessItems 45, WithoutAttachItems 2 gives "Total 47 of 50",
                    // then "2 items added, but with an error while attaching file", then "Unable
                    // to add 3 items".
                    p.Inlines.Add("Total " + (DefaultProgress.SuccessItems + DefaultProgress.WithoutAttachItems) + " of " + DefaultProgress.TotalItems + " items has been added\n");
                    // The attachment line appears only when at least one item lost its attachment,
                    // so a run with no such items omits it.
                    if(DefaultProgress.WithoutAttachItems > 0)
                    {
                        p.Inlines.Add(DefaultProgress.WithoutAttachItems + " items added, but with an error while attaching file\n");
                    }
                    p.Inlines.Add("Unable to add " + (DefaultProgress.TotalItems - DefaultProgress.SuccessItems - DefaultProgress.WithoutAttachItems) + " items\n");
                    p.Inlines.Add("Time counsumed: " + DefaultProgress.TotalExpendedSeconds.ToString("0.##") + " seconds\n");
                    p.Inlines.Add("Errors list:\n\n");
                    // Errors are printed in the order they appear in ShareErrors, one per line,
                    // after a blank line below the heading.
                    foreach(var err in ShareErrors)
                    {
                        // A non-negative ID is a zero-based item index shown one-based, so ID 4
                        // prints "Item N 5" before the message. A negative ID marks an error not
                        // tied to one item, and only its message is shown.
                        if(err.ID >= 0)
                        {
                            p.Inlines.Add("Item N " + (err.ID + 1) + " " + err.ErrorMessage + "\n");
                        }
                        else
                        {
                            p.Inlines.Add(err.ErrorMessage + "\n");
                        }
                    }
                }
                else if ((cur_info.IsImportTypeOfOperation && cur_info.TargetOperationType == OperationTypes.DocumentLibrary) || (!cur_info.IsImportTypeOfOperation && cur_info.SourceOperationType == OperationTypes.DocumentLibrary))
                {
                    // Document library counts ignore WithoutAttachItems; the failed count is
                    // TotalItems minus SuccessItems, so TotalItems 10 and SuccessItems 7 give
                    // "Unable to add 3 files".
                    p.Inlines.Add("Totally " + DefaultProgress.SuccessItems + " files processed\n");
                    p.Inlines.Add("Time consumed: " + DefaultProgress.TotalExpendedSeconds.ToString("0.##") + " seconds\n");
                    p.Inlines.Add("Unable to add " + (DefaultProgress.TotalItems - DefaultProgress.SuccessItems) + " files:\n\n");
                    foreach (var err in ShareErrors)
                    {
                        // The same ID rule as for list items applies, with "File N" as the prefix.
                        if (err.ID >= 0)
                        {
                            p.Inlines.Add("File N " + (err.ID + 1) + " " + err.ErrorMessage + "\n");
                        }
                        else
                        {
                            p.Inlines.Add(err.ErrorMessage + "\n");
                        }
                    }
                }
            }
            // The log link is added in every case, success or failure, on a new line after the
            // results.
            p.Inlines.Add("\n");
            Hyperlink link_OpenFile = new Hyperlink();
            link_OpenFile.Inlines.Add("View log File");
            // A WPF Hyperlink raises RequestNavigate on a click only when NavigateUri is set; the
            // handler below never reads the URI and opens the log in Notepad instead.
            link_OpenFile.NavigateUri = new Uri("http://www.google.com");
            link_OpenFile.RequestNavigate += (sender, e) =>
            {
                // The log path is the user's roaming application data folder, then a folder and a
                // .log file both named after ProgrammName; with ProgrammName "Tool" that is
                // ...\AppData\Roaming\Tool\Tool.log.
                Process.Start("notepad.exe", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + ProgrammInfo.ProgrammName + "\\" + ProgrammInfo.ProgrammName + ".log");
            };
            p.Inlines.Add(link_OpenFile);
            // The Explorer link is offered only on export to a File destination, the one case
            // where the run writes local files the user may want to open.
            if (!cur_info.IsImportTypeOfOperation && cur_info.DataContainerType == DataTypes.File)
            {
                // Path and TextExplorerLink are filled by the branch below before the link is
                // built.
                string Path = "";
                string TextExplorerLink = "";

                // Both branches use the same caption. Only the path differs: the export folder or
                // the exported file's folder.
                if (cur_info.FileDataContainerType == FileDataContainerTypes.Folder)
                {
                    TextExplorerLink = "Open folder with exported files";
                    Path = cur_info.DirectoryForShare;
                }
                else
                {
                    TextExplorerLink = "Open folder with exported files";
                    Path = System.IO.Path.GetDirectoryName(cur_info.FilePath);
                }

                p.Inlines.Add("\n");
                Hyperlink link_OpenExplorerWithFolder = new Hyperlink();
                link_OpenExplorerWithFolder.Inlines.Add(TextExplorerLink);
                // As with the log link, the URI is set only so that a click raises
                // RequestNavigate, which the handler answers by starting Explorer.
                link_OpenExplorerWithFolder.NavigateUri = new Uri("http://www.google.com");
                link_OpenExplorerWithFolder.RequestNavigate += (sender, e) =>
                {
                    // Path is captured by the lambda and read when the link is clicked. A file path
                    // "C:\out\a.xml" opens "C:\out", and a folder path "C:\out\files" opens
                    // "C:\out\files".
                    Process.Start("explorer.exe", Path);
                };
                p.Inlines.Add(link_OpenExplorerWithFolder);
            }
            // The results paragraph, with its links, becomes the second block of the document,
            // after the settings.
            SummaryTextBox.Document.Blocks.Add(p);
        }

        /// <summary>
        /// Hands this control to the dialog's ReportCriticalChanges when the step is initialized;
        /// the control keeps no state of its own for this.
        /// </summary>
        public void Component_Initialize()
        {
            ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
        }

        /// <summary>
        /// Fixed caption "Summary" for this step; it never changes with the settings or results.
        /// </summary>
        public string KeyText
        {
            get { return "Summary"; }
        }

        /// <summary>
        /// Fixed description text for this step, independent of the run's outcome.
        /// </summary>
        public string SummaryText
        {
            get { return "View the summary of the operation."; }
        }

        /// <summary>
        /// Returns true unconditionally; no validation is done when Next is pressed on this step.
        /// </summary>
        public bool NextButtonClicked_Handler()
        {
            return true;
        }

        /// <summary>
        /// Empty body: this step only displays results, so it has no input to check before
        /// continuing.
        /// </summary>
        public void CheckIfReadyForContinue()
        {
        }
    }
}
