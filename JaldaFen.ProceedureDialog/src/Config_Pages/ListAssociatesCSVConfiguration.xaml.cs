using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.IO;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Administration;
using sh = Microsoft.SharePoint;
using JaldaFen.ProceedureDialog.MsOnlineClaims;

namespace JaldaFen.ProceedureDialog.Config_Pages
{
    /// <summary>
    /// Interaction logic for ListAssociatesCSVConfiguration.xaml
    /// </summary>
    public partial class ListAssociatesCSVConfiguration : UserControl
    {
        #region Setting Fields

        /// <summary>
        /// Display names of the target list's editable fields in list order, with "*" appended to
        /// required ones; they are the items of every target combo box and are index-aligned with
        /// StartTargetListFieldsInternalNames and StartListFieldsTypes.
        /// </summary>
        private List<String> StartTargetListFieldsNames;
        /// <summary>
        /// Internal names in the same order as StartTargetListFieldsNames; GatherDataFromGUI stores
        /// these, not the display names, in CurrentInfo.TargetColumns.
        /// </summary>
        private List<String> StartTargetListFieldsInternalNames;
        /// <summary>
        /// Field types copied from CurrentInfo.FieldTypes right after the list is read, so they
        /// stay indexed like StartTargetListFieldsNames even after GatherDataFromGUI rewrites
        /// FieldTypes row by row.
        /// </summary>
        private List<sh.SPFieldType> StartListFieldsTypes;
        /// <summary>
        /// Items of every source combo box: the CSV header cells, or "1", "2", ... when the file
        /// has no header, followed by a final "Empty" entry that marks a row without a source.
        /// </summary>
        private List<String> StartSourceListFieldsNames;
        /// <summary>
        /// Cells of the first data row; a source combo box's selected index picks the sample shown
        /// in its row, so entry k belongs to source column k.
        /// </summary>
        private List<String> SampleDataList;
        /// <summary>
        /// Titles of required target fields without the "*" marker; CheckIfDataWasSetCorrectly
        /// rejects a mapping that leaves any of them out or set to "Empty".
        /// </summary>
        private List<String> TargetListNessesaryFields;
        /// <summary>
        /// Parsed CSV rows; once AnalyzeAndSetData removes the header, only data rows remain, and
        /// GetColumnType samples the first ten of them.
        /// </summary>
        private List<List<String>> DeserializedCSVFile;
        /// <summary>
        /// Snapshot of CurrentInfo taken after a page build; SetData skips rebuilding while
        /// CurrentInfo still equals it, and Component_SaveLoadedSettings clears it.
        /// </summary>
        private InfoForShare prevInfo;
        /// <summary>
        /// True for the length of SetData; while set, CheckIfReadyForContinue only disables Next,
        /// so selection changes fired during a build cannot enable it.
        /// </summary>
        private Boolean IsSettingData;
        /// <summary>
        /// Set when a saved mapping has been loaded; CheckIfReadyForContinue then skips gathering
        /// and validation, and the first combo box change made outside loading clears it.
        /// </summary>
        private Boolean IsDataLoaded;
        /// <summary>
        /// True while a saved mapping is being restored; it stops change reports to the dialog,
        /// keeps IsDataLoaded set and keeps Next from being enabled until CheckIfLoadedCorrectly
        /// resets it at SystemIdle priority.
        /// </summary>
        private Boolean IsDataLoading;

        /// <summary>
        /// The owning configuration control, passed to ReportCriticalChanges and asked to show this
        /// page when a saved mapping is loaded.
        /// </summary>
        public ListAssociatesConfiguration ParentControl;

        #endregion

        /// <summary>
        /// Loads the animated loading image into pictureBoxLoading, a Windows Forms PictureBox; if
        /// the resource cannot be read, the error is logged and shown in a message box, and the
        /// control is still created.
        /// </summary>
        public ListAssociatesCSVConfiguration()
        {
            InitializeComponent();
            try
            {
                Uri uri = new Uri(@"icons\loading.gif", UriKind.RelativeOrAbsolute);
                System.IO.Stream stream = Application.GetResourceStream(uri).Stream;
                pictureBoxLoading.Image = new System.Drawing.Bitmap(stream);
                pictureBoxLoading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            }
            catch (Exception Er)
            {
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + @"Loading image 'loading.gif' failed with exception: '" + Er.Message + "'");
                MessageBox.Show("Error loading image 'loading.gif'. See log file for details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #region Deserialize, GetData, Match and analyze functions

        /// <summary>
        /// Deserialized CSV File to a list of rows with columns
        /// </summary>
        /// <param name="FilePath">Path to CSV file</param>
        /// <returns>List of rows with columns of CSV file</returns>
        private List<List<String>> DeserializeFromCSV(String FilePath)
        {
            #region Start Building Matrix of deserialized data
            // One list per CSV row; the first row is opened here and each row break found below
            // appends the next.
            List<List<String>> ResultList = new List<List<String>>();
            ResultList.Add(new List<String>());
            // The text comes from CurrentInfo.FilePath, the same value AnalyzeAndSetData passes as
            // FilePath, and the whole file is read into memory at once.
            StreamReader TempStreamReader = new StreamReader(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath);
            String TempContent = TempStreamReader.ReadToEnd();
            TempStreamReader.Close();
            TempStreamReader.Dispose();
            #endregion

            #region Remove white rows
            // Only CRLF counts as a line end, here and in the grouping loop, so a file with bare
            // LF line ends stays a single line.
            String[] TempStringList = TempContent.Split(new String[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            TempContent = "";

            for (int i = 0; i < TempStringList.Length; i++)
            {
                // Whitespace-only lines are dropped as well as empty ones, and the kept lines are
                // joined back with CRLF.
                if (TempStringList[i].Trim() != "")
                {
                    TempContent += TempStringList[i] + "\r\n";
                }
            }

            // Drops the final CRLF, so the last row needs no terminator below. A file without any
            // non-blank line leaves the text empty, and this call then throws; AnalyzeAndSetData
            // reports that as a wrong CSV file.
            TempContent = TempContent.Remove(TempContent.Length - 2);
            #endregion

            // Splits the whole text on the field separator, not on lines, so one piece can end one
            // row and start the next. With "," the text "a,b\r\nc,d" gives "a", "b\r\nc" and "d".
            // A separator inside quotes also splits a cell here; the loop below glues such pieces
            // back together.
            List<String> GroupedByColumnList = new List<string>(TempContent.Split(new String[] { ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldSeparator }, StringSplitOptions.None));
            String Quote = ProceedureDialog.ProceedureDialogObject.CurrentInfo.Quote;

            // StartSearchIndex stays 0 for every piece because consumed text is cut off the piece
            // itself; ShiftIndex moves the closing-quote search past doubled quotes already
            // collapsed.
            int StartSearchIndex, ShiftIndex;
            Boolean IsAllGrouped;
            #region Grouping by quote
            for (int i = 0; i < GroupedByColumnList.Count; i++)
            {
                StartSearchIndex = 0; ShiftIndex = 0; IsAllGrouped = false;
                while (!IsAllGrouped)
                {
                    // A quote opens a quoted cell only when no CRLF comes before it in the piece;
                    // otherwise the else branch handles the row break first, and the quote is met
                    // again in the remaining text.
                    int StartQuoteIndex = GroupedByColumnList[i].IndexOf(Quote, StartSearchIndex);
                    if (StartQuoteIndex >= 0 && GroupedByColumnList[i].IndexOf("\r\n", StartSearchIndex, StartQuoteIndex - StartSearchIndex) < 0)
                    {
                        // The closing quote is searched after the opening one, offset further by
                        // ShiftIndex once escaped quotes in this cell have been collapsed.
                        int EndQuoteIndex = GroupedByColumnList[i].IndexOf(Quote, StartQuoteIndex + ShiftIndex + Quote.Length);
                        if (EndQuoteIndex < 0)
                        {
                            // No closing quote yet, so the separator that ended this piece lay
                            // inside the quoted cell: the separator and the next piece are
                            // appended and the search repeats. If no next piece exists, the index
                            // is out of range and the exception reaches AnalyzeAndSetData.
                            GroupedByColumnList[i] = GroupedByColumnList[i] + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldSeparator + GroupedByColumnList[i + 1];
                            GroupedByColumnList.RemoveAt(i + 1);
                        }
                        else
                        {
                            // Two quotes in a row inside a quoted cell stand for one literal
                            // quote: one is removed and the search for the real closing quote goes
                            // on. With quote '"', the piece '"a""b"' becomes '"a"b"', then closes
                            // at its last quote and yields a"b.
                            if (GroupedByColumnList[i].IndexOf(Quote, EndQuoteIndex + Quote.Length) == EndQuoteIndex + Quote.Length)
                            {
                                GroupedByColumnList[i] = GroupedByColumnList[i].Remove(EndQuoteIndex, Quote.Length);
                                ShiftIndex = EndQuoteIndex;
                            }
                            else
                            {
                                // The closing quote ends the piece: both quotes are stripped and
                                // the cell joins the current row, so '"x"' gives x. After the
                                // opening quote is removed, the closing one sits Quote.Length
                                // further left, hence EndQuoteIndex - Quote.Length.
                                if (EndQuoteIndex + Quote.Length == GroupedByColumnList[i].Length)
                                {
                                    GroupedByColumnList[i] = GroupedByColumnList[i].Remove(StartQuoteIndex, Quote.Length);
                                    GroupedByColumnList[i] = GroupedByColumnList[i].Remove(EndQuoteIndex - Quote.Length, Quote.Length);
                                    ResultList[ResultList.Count - 1].Add(GroupedByColumnList[i]);
                                    break;
                                }
                                else if (GroupedByColumnList[i][EndQuoteIndex + Quote.Length] == '\r' && GroupedByColumnList[i][EndQuoteIndex + Quote.Length + 1] == '\n')
                                {
                                    // The closing quote is followed by a row break: the cell ends
                                    // the current row, text through the CRLF is cut off and a new
                                    // row starts. Example: '"x"\r\nc' adds x, opens a new row and
                                    // leaves c for the next pass.
                                    GroupedByColumnList[i] = GroupedByColumnList[i].Remove(StartQuoteIndex, Quote.Length);
                                    GroupedByColumnList[i] = GroupedByColumnList[i].Remove(EndQuoteIndex - Quote.Length, Quote.Length);
                                    ResultList[ResultList.Count - 1].Add(GroupedByColumnList[i].Substring(0, EndQuoteIndex - Quote.Length));
                                    GroupedByColumnList[i] = GroupedByColumnList[i].Remove(0, EndQuoteIndex - Quote.Length + 2);
                                    ResultList.Add(new List<string>());
                                    ShiftIndex = 0;
                                }
                                else
                                {
                                    // Text between a closing quote and the next separator or row
                                    // break is not accepted; the null result makes
                                    // AnalyzeAndSetData's indexing throw, which it reports as a
                                    // wrong CSV file.
                                    return null;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The text was split only on the field separator, so an unquoted piece, or the
                        // text before a quote, can still hold a row break. The part before CRLF ends
                        // the current row and the rest becomes the first cell of a new row.
                        int NewLineIndex = GroupedByColumnList[i].IndexOf("\r\n", StartSearchIndex);
                        if (NewLineIndex >= 0)
                        {
                            ResultList[ResultList.Count - 1].Add(GroupedByColumnList[i].Substring(0, NewLineIndex));
                            GroupedByColumnList[i] = GroupedByColumnList[i].Remove(0, NewLineIndex + 2);
                            // The next pass works on the rest of the piece, which may hold more
                            // row breaks or a quoted cell.
                            ResultList.Add(new List<string>());
                        }
                        else
                        {
                            // No row break remains, so the rest of the piece is its last cell and
                            // the loop moves to the next piece.
                            ResultList[ResultList.Count - 1].Add(GroupedByColumnList[i]);
                            break;
                        }
                    }
                }
            }
            #endregion

            // Rows can differ in cell count; nothing here pads or checks them.
            return ResultList;
        }

        /// <summary>
        /// Gathers info from target list to the Start... variables that hold information about the list fields
        /// </summary>
        private void TargetListReadingData()
        {
            // Both connection branches apply the same field filter and fill the same lists, so
            // later code does not depend on how the site was reached.
            if (!ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated)
            {
                String FirstSiteUrl = ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl;
                if (ProceedureDialog.ProceedureDialogObject.FirstSiteConnectionType == ConnectionTypes.SPSiteConnection)
                {
                    #region AD Auth Code
                    // Server object model path: the site is opened with the stored user token, and
                    // the site and web are disposed when their using blocks end.
                    SPUserToken FirstUserToken = ProceedureDialog.ProceedureDialogObject.CurrentFirstUserToken;
                    SPList SharePointList;
                    using (SPSite TempSite = new SPSite(FirstSiteUrl, FirstUserToken))
                    {
                        using (SPWeb TempWeb = TempSite.OpenWeb())
                        {
                            // The lists are created anew on each read, so no fields of an earlier
                            // target list remain.
                            TargetListNessesaryFields = new List<String>();
                            StartTargetListFieldsInternalNames = new List<String>();
                            StartTargetListFieldsNames = new List<String>();
                            // The list is looked up by its title, CurrentInfo.TargetListName.
                            SharePointList = TempWeb.Lists[ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName];

                            foreach (SPField TargetListField in SharePointList.Fields)
                            {
                                // Keeps visible, writable fields other than ContentType and
                                // lookups, plus any Attachments field even when hidden or
                                // read-only. For example, a hidden Attachments field stays, while
                                // a visible lookup field is dropped.
                                if ((!TargetListField.Hidden && !TargetListField.ReadOnlyField && TargetListField.InternalName != "ContentType" && TargetListField.Type != SPFieldType.Lookup) || TargetListField.Type == SPFieldType.Attachments)
                                {
                                    // In a document library the file name field FileLeafRef is
                                    // left out as well.
                                    if (!(TargetListField.InternalName == "FileLeafRef" && SharePointList.BaseType == SPBaseType.DocumentLibrary))
                                    {
                                        if (TargetListField.Required)
                                        {
                                            // The "*" suffix marks a required field; other methods
                                            // strip it with Remove(Length - 1) or rebuild it as
                                            // title + "*".
                                            StartTargetListFieldsNames.Add(TargetListField.Title + "*");
                                            TargetListNessesaryFields.Add(TargetListField.Title);
                                            StartTargetListFieldsInternalNames.Add(TargetListField.InternalName);
                                        }
                                        else
                                        {
                                            StartTargetListFieldsInternalNames.Add(TargetListField.InternalName);
                                            StartTargetListFieldsNames.Add(TargetListField.Title);
                                        }

                                        // One slot per kept field in each of these three lists
                                        // keeps them index-aligned with
                                        // StartTargetListFieldsNames; GatherDataFromGUI fills them
                                        // later. AnalyzeAndSetData must have replaced them with
                                        // empty lists before this runs.
                                        ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns.Add(null);
                                        ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns.Add(null);
                                        ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes.Add(TargetListField.Type);
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                }
                else
                {
                    #region Generic or Claims-Based Code
                    // Client object model path for generic or claims connections; the finally
                    // block disposes the context however the block ends.
                    ClientContext ClientSite = new ClientContext(FirstSiteUrl);
                    try
                    {
                        // The site is loaded in its own round trip before the list is requested,
                        // so connection and credential failures surface here and propagate to
                        // AnalyzeAndSetData.
                        if (ProceedureDialog.ProceedureDialogObject.IsFirstSiteHasGenericType)
                        {
                            ClientSite.Credentials = ProceedureDialog.ProceedureDialogObject.CurrentFirstUserCredentials;
                            Microsoft.SharePoint.Client.Site Site = ClientSite.Site;
                            ClientSite.Load(Site);
                            ClientSite.ExecuteQuery();
                        }
                        else
                        {
                            MsOnlineClaimsHelper ClaimsUtils = new MsOnlineClaimsHelper(FirstSiteUrl, ProceedureDialog.ProceedureDialogObject.CurrentFirstUserCredentials.UserName, ProceedureDialog.ProceedureDialogObject.CurrentFirstUserCredentials.Password);
                            // The claims helper's handler is attached before the first
                            // ExecuteQuery, so every request of this context passes through it,
                            // the first one included.
                            ClientSite.ExecutingWebRequest += new EventHandler<WebRequestEventArgs>(ClaimsUtils.clientContext_ExecutingWebRequest);
                            ClientSite.Credentials = ProceedureDialog.ProceedureDialogObject.CurrentFirstUserCredentials;
                            Microsoft.SharePoint.Client.Site Site = ClientSite.Site;
                            ClientSite.Load(Site);
                            ClientSite.ExecuteQuery();
                        }

                        TargetListNessesaryFields = new List<String>();
                        StartTargetListFieldsInternalNames = new List<String>();
                        StartTargetListFieldsNames = new List<String>();
                        // The list and its fields are fetched together by the single ExecuteQuery
                        // below.
                        Microsoft.SharePoint.Client.List SharePointList = ClientSite.Web.Lists.GetByTitle(ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName);
                        ClientSite.Load(SharePointList);
                        ClientSite.Load(SharePointList.Fields);
                        ClientSite.ExecuteQuery();

                        foreach (Microsoft.SharePoint.Client.Field TargetListField in SharePointList.Fields)
                        {
                            // Same filter as the server branch, written with the client field
                            // kinds.
                            if ((!TargetListField.Hidden && !TargetListField.ReadOnlyField && TargetListField.InternalName != "ContentType" && TargetListField.FieldTypeKind != Microsoft.SharePoint.Client.FieldType.Lookup) || TargetListField.FieldTypeKind == Microsoft.SharePoint.Client.FieldType.Attachments)
                            {
                                if (!(TargetListField.InternalName == "FileLeafRef" && SharePointList.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary))
                                {
                                    if (TargetListField.Required)
                                    {
                                        StartTargetListFieldsNames.Add(TargetListField.Title + "*");
                                        TargetListNessesaryFields.Add(TargetListField.Title);
                                        StartTargetListFieldsInternalNames.Add(TargetListField.InternalName);
                                    }
                                    else
                                    {
                                        StartTargetListFieldsInternalNames.Add(TargetListField.InternalName);
                                        StartTargetListFieldsNames.Add(TargetListField.Title);
                                    }

                                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns.Add(null);
                                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns.Add(null);
                                    // Client field kinds are converted to SPFieldType by name; a
                                    // kind whose name SPFieldType lacks makes Enum.Parse throw an
                                    // ArgumentException.
                                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes.Add((SPFieldType)Enum.Parse(typeof(SPFieldType), TargetListField.FieldTypeKind.ToString()));
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (ClientSite != null) { ClientSite.Dispose(); }
                    }
                    #endregion
                }
            }
            else
            {
                // Mapping into a new list is refused with an exception, which reaches
                // AnalyzeAndSetData's outer catch.
                throw new Exception("Create new List from CSV file is an unsupported action");
            }
        }

        /// <summary>
        /// Gathers info from source CSV file that holds imported list as well as target list info and tries to match fields in Source columns with target columns.
        /// Also fills all variables and GUI to show corresponding info to the user
        /// </summary>
        private void AnalyzeAndSetData()
        {
            // This CurrentInfo flag is held false while the page is rebuilt and set back to true
            // at the end of a successful build and in the outer catch.
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsHaveAccessToChangeRegisry = false;
            try
            {
                #region Setting Starting properties
                // Dispatcher.Invoke returns only after the UI reset has run, so the panels are
                // empty before any rows are added below.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                {
                    ShowStatusHideContent();
                    StatusTB.Text = "Loading data...";
                    TargetColumnStackPanel_Clear();
                    SourceColumnStackPanel_Clear();
                    SampleDataColumnStackPanel.Children.Clear();

                    // The heading names either header cells or column numbers, matching what the
                    // source combo boxes will list.
                    if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsCSVFileContainsHeadings)
                    {
                        SourceColumnTB.Text = "Source Column Name";
                    }
                    else
                    {
                        SourceColumnTB.Text = "Source Column Number";
                    }

                    if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName == null || ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName == "")
                    {
                        TargetTextBlock.Text = "Target List: None";
                    }
                    else
                    {
                        TargetTextBlock.Text = "Target List: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName;
                    }

                    if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath == null || ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath == "")
                    {
                        SourceTextBlock.Text = "Source: None";
                    }
                    else
                    {
                        SourceTextBlock.Text = "Source: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath;
                    }
                }));
                // Fresh lists are needed before TargetListReadingData, which appends one slot per
                // target field to each; leftover entries would shift every index.
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns = new List<String>();
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns = new List<String>();
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes = new List<sh.SPFieldType>();
                StartSourceListFieldsNames = new List<String>();
                SampleDataList = new List<String>();
                #endregion

                #region Gathering Source and Reading source fields
                try
                {
                    // Any exception here, including one caused by a null result from
                    // DeserializeFromCSV, leads to the wrong-file message in the catch below.
                    DeserializedCSVFile = DeserializeFromCSV(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath);
                    if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsCSVFileContainsHeadings)
                    {
                        // With a header, row 0 supplies the names and row 1 the samples, so the
                        // file needs at least two rows. The header is then removed so
                        // DeserializedCSVFile holds only data rows for GetColumnType.
                        SampleDataList = new List<string>(DeserializedCSVFile[1]);
                        for (int Idx = 0; Idx < DeserializedCSVFile[0].Count; Idx++)
                        {
                            StartSourceListFieldsNames.Add(DeserializedCSVFile[0][Idx]);
                        }
                        DeserializedCSVFile.RemoveAt(0);
                    }
                    else
                    {
                        // Without a header, the first row is both the sample and the source of the
                        // column count; names are 1-based, so three columns give "1", "2" and "3".
                        SampleDataList = new List<string>(DeserializedCSVFile[0]);
                        for (int Idx = 0; Idx < DeserializedCSVFile[0].Count; Idx++)
                        {
                            StartSourceListFieldsNames.Add((Idx + 1).ToString());
                        }
                    }
                }
                catch
                {
                    // For an unreadable file, the mapping lists in CurrentInfo are set to null,
                    // Back is enabled and the failed image replaces the loading one; the method
                    // then returns without building rows.
                    IsSettingData = false;
                    MessageBox.Show("You have selected wrong CSV File. Please choose another CSV File.", "Wrong Data", MessageBoxButton.OK, MessageBoxImage.Error);
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns = null;
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns = null;
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes = null;
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        ProceedureDialog.ProceedureDialogObject.MakeBackButEnabled();
                        try
                        {
                            Uri uri = new Uri(@"icons\Failed.png", UriKind.RelativeOrAbsolute);
                            System.IO.Stream stream = Application.GetResourceStream(uri).Stream;
                            pictureBoxLoading.Image = new System.Drawing.Bitmap(stream);
                            pictureBoxLoading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
                            StatusTB.Text = "Error";
                        }
                        catch (Exception Er)
                        {
                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + @"Loading image 'Failed.png' failed with exception: '" + Er.Message + "'");
                            MessageBox.Show("Error loading image 'Failed.png'. See log file for details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }));
                    return;
                }
                #endregion

                // Must run after the lists above were reset, since it appends to them.
                TargetListReadingData();
                // A copy of the types as read, kept apart from CurrentInfo.FieldTypes, which
                // GatherDataFromGUI later overwrites per row.
                StartListFieldsTypes = new List<sh.SPFieldType>(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes);
                // "Empty" goes last, so with n source columns its index is n.
                // CheckIfSaveFileIsCorrect expects the names list to be one longer than
                // SampleDataList.
                StartSourceListFieldsNames.Add("Empty");

                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                {
                    #region Adding controls
                    // One row per target field, made of three controls at the same index in three
                    // stacks; the handlers, TryToMatchSourceVSTarget and GatherDataFromGUI all
                    // address a row by that shared index.
                    for (int Idx = 0; Idx < StartTargetListFieldsNames.Count; Idx++)
                    {
                        #region Sample Data TextBlock
                        TextBlock TempTB = new TextBlock();
                        TempTB.DataContext = -1;

                        TempTB.Height = 18;
                        TempTB.TextAlignment = TextAlignment.Center;
                        if (Idx == 0)
                        {
                            TempTB.Margin = new Thickness(5, 2, 5, 5);
                        }
                        else
                        {
                            TempTB.Margin = new Thickness(5, 3, 5, 5);
                        }

                        SampleDataColumnStackPanel.Children.Add(TempTB);
                        #endregion

                        #region Target ComboBox
                        ComboBox TempCB = new ComboBox();
                        // DataContext holds the combo box's previous selection for the swap in
                        // TargetColumnComboBox_SelectionChanged; -1 means none, so the first
                        // selection swaps nothing.
                        TempCB.DataContext = -1;
                        TempCB.ItemsSource = StartTargetListFieldsNames;
                        TempCB.SelectionChanged += new SelectionChangedEventHandler(TargetColumnComboBox_SelectionChanged);

                        // Row Idx starts on target field Idx. Setting it raises the handler, which
                        // stores Idx in DataContext; its call to CheckIfReadyForContinue only
                        // disables Next, because IsSettingData is still true.
                        TempCB.SelectedIndex = Idx;
                        TempCB.Height = 23;
                        TempCB.Margin = new Thickness(3, 3, 5, 0);
                        TargetColumnStackPanel.Children.Add(TempCB);
                        #endregion

                        #region Source ComboBox
                        TempCB = new ComboBox();
                        TempCB.DataContext = -1;
                        TempCB.ItemsSource = StartSourceListFieldsNames;
                        TempCB.SelectionChanged += new SelectionChangedEventHandler(SourceColumnComboBox_SelectionChanged);

                        // No source is chosen yet; TryToMatchSourceVSTarget and the "Empty" fill
                        // below choose one later.
                        TempCB.SelectedIndex = -1;
                        TempCB.Height = 23;
                        TempCB.Margin = new Thickness(3, 3, 5, 0);
                        SourceColumnStackPanel.Children.Add(TempCB);
                        #endregion
                    }
                    #endregion
                }));
            }
            catch (Exception Er)
            {
                // Besides the mapping lists, every saved-configuration list in CurrentInfo is set
                // to null, so nothing from the failed build stays stored for SetLoadedData.
                IsSettingData = false;
                MessageBox.Show("There is some error occured during initialization of List Associates Configuration Page. Please contact system administrator for more information.", "Wrong Data", MessageBoxButton.OK, MessageBoxImage.Error);
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns = null;
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns = null;
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes = null;
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartTargetListFieldsNames_ConfigSavedInfo = null;
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartSourceListFieldsNames_ConfigSavedInfo = null;
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.SampleDataListContent_ConfigSavedInfo = null;
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartListFieldsTypes_ConfigSavedInfo = null;
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListNessesaryFields_ConfigSavedInfo = null;
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartTargetListFieldsInternalNames_ConfigSavedInfo = null;
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartSourceListFieldsInternalNames_ConfigSavedInfo = null;
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                {
                    ProceedureDialog.ProceedureDialogObject.MakeBackButEnabled();
                    try
                    {
                        Uri uri = new Uri(@"icons\Failed.png", UriKind.RelativeOrAbsolute);
                        System.IO.Stream stream = Application.GetResourceStream(uri).Stream;
                        pictureBoxLoading.Image = new System.Drawing.Bitmap(stream);
                        pictureBoxLoading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
                        StatusTB.Text = "Error";
                    }
                    catch (Exception ImageEr)
                    {
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + @"Loading image 'Failed.png' failed with exception: '" + ImageEr.Message + "'");
                        MessageBox.Show("Error loading image 'Failed.png'. See log file for details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }));
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "There is an error in SetData method of ListAssociatesConfiguration class occured: '" + Er.Message + "'");
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsHaveAccessToChangeRegisry = true;
                IsSettingData = false;
                // The queued callback fits the column widths and runs CheckIfReadyForContinue with
                // IsSettingData forced true around it, so after the failure it only disables Next.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(delegate { AutomaticallySetWidthOfColumns(); }));
                    IsSettingData = true;
                    CheckIfReadyForContinue();
                    IsSettingData = false;
                }));
                return;
            }

            // A fresh analysis is reported to the dialog as a change, except while a saved mapping
            // is being restored.
            if (ProceedureDialog.ProceedureDialogObject != null && !IsDataLoading)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate { ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(ParentControl); }));
            }
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                                                                        {
                                                                            StatusTB.Text = "Analyzing fields...";
                                                                        }));
            // Matching runs after the rows exist, because it selects entries in the source combo
            // boxes by row index.
            TryToMatchSourceVSTarget();

            #region Setting matches and initial source field names to all fields
            // Every row still without a source gets "Empty". Dispatcher.Invoke runs the delegate
            // before returning, so it reads i for the current pass; a queued call could see i
            // after the loop had moved on.
            Action EmptyDele = null;
            for (int i = 0; i < StartTargetListFieldsNames.Count; i++)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, (EmptyDele = delegate
                {
                    if (((ComboBox)SourceColumnStackPanel.Children[i]).SelectedItem == null)
                    {
                        ((ComboBox)SourceColumnStackPanel.Children[i]).SelectedIndex = StartSourceListFieldsNames.IndexOf("Empty");
                    }
                }));
            }
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsHaveAccessToChangeRegisry = true;
            // Snapshot for SetData's equality check, taken after all automatic selections have
            // been made.
            prevInfo = ProceedureDialog.ProceedureDialogObject.CurrentInfo.GetNewObjectFromThis();
            // Cleared before the queued callback so that the CheckIfReadyForContinue inside it
            // validates the new mapping instead of only disabling Next.
            IsSettingData = false;
            // The callback shows the rows again and runs the final check; width fitting is queued
            // once more from inside it, so it runs after the panels have become visible.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
            {
                HideStatusShowContent();
                Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(delegate { AutomaticallySetWidthOfColumns(); }));
                CheckIfReadyForContinue();
            }));
            #endregion
        }

        /// <summary>
        /// Sets previously loaded properties in GUI
        /// </summary>
        private void SetLoadedData()
        {
            #region Setting Starting properties
            // Same headings as AnalyzeAndSetData sets; on this path the CSV file and the target
            // list are not read.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
            {
                TargetColumnStackPanel_Clear();
                SourceColumnStackPanel_Clear();
                SampleDataColumnStackPanel.Children.Clear();

                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsCSVFileContainsHeadings)
                {
                    SourceColumnTB.Text = "Source Column Name";
                }
                else
                {
                    SourceColumnTB.Text = "Source Column Number";
                }

                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName == null || ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName == "")
                {
                    TargetTextBlock.Text = "Target List: None";
                }
                else
                {
                    TargetTextBlock.Text = "Target List: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName;
                }

                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath == null || ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath == "")
                {
                    SourceTextBlock.Text = "Source: None";
                }
                else
                {
                    SourceTextBlock.Text = "Source: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath;
                }
            }));
            #endregion

            #region Setting previous loaded variables
            // The saved lists are used directly; they are the same instances GatherDataFromGUI
            // stored, and the saved source names already end with "Empty".
            StartListFieldsTypes = ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartListFieldsTypes_ConfigSavedInfo;
            StartTargetListFieldsNames = ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartTargetListFieldsNames_ConfigSavedInfo;
            StartSourceListFieldsNames = ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartSourceListFieldsNames_ConfigSavedInfo;
            SampleDataList = ProceedureDialog.ProceedureDialogObject.CurrentInfo.SampleDataListContent_ConfigSavedInfo;
            TargetListNessesaryFields = ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListNessesaryFields_ConfigSavedInfo;
            StartTargetListFieldsInternalNames = ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartTargetListFieldsInternalNames_ConfigSavedInfo;
            #endregion

            // Held false while the saved rows are rebuilt, as in AnalyzeAndSetData.
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsHaveAccessToChangeRegisry = false;
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
            {
                try
                {
                    #region Adding controls
                    for (int Idx = 0; Idx < StartTargetListFieldsNames.Count; Idx++)
                    {
                        #region Sample Data TextBlock
                        TextBlock TempTB = new TextBlock();
                        TempTB.DataContext = -1;

                        TempTB.Height = 18;
                        TempTB.TextAlignment = TextAlignment.Center;
                        if (Idx == 0)
                        {
                            TempTB.Margin = new Thickness(5, 2, 5, 5);
                        }
                        else
                        {
                            TempTB.Margin = new Thickness(5, 3, 5, 5);
                        }

                        SampleDataColumnStackPanel.Children.Add(TempTB);
                        #endregion

                        #region Target ComboBox
                        // The handler stores the restored index in DataContext, so later swaps
                        // work as they do after a fresh build.
                        ComboBox TempCB = new ComboBox();
                        TargetColumnStackPanel.Children.Add(TempCB);
                        TempCB.DataContext = -1;
                        TempCB.ItemsSource = StartTargetListFieldsNames;
                        TempCB.SelectionChanged += new SelectionChangedEventHandler(TargetColumnComboBox_SelectionChanged);

                        // The saved internal name is looked up among the current internal names;
                        // if it is not found, IndexOf gives -1 and the combo box stays empty.
                        int TempTargetSelectedIndex = StartTargetListFieldsInternalNames.IndexOf(ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns[Idx]);
                        TempCB.SelectedIndex = TempTargetSelectedIndex;
                        TempCB.Height = 23;
                        TempCB.Margin = new Thickness(3, 3, 5, 0);
                        #endregion

                        #region Source ComboBox
                        TempCB = new ComboBox();
                        // Each combo box joins its panel before its selection is set:
                        // SourceColumnComboBox_SelectionChanged finds the row by the sender's
                        // position in the panel, and for a box not yet added it would get -1 and
                        // leave the sample blank.
                        SourceColumnStackPanel.Children.Add(TempCB);
                        TempCB.DataContext = -1;
                        TempCB.ItemsSource = StartSourceListFieldsNames;
                        TempCB.SelectionChanged += new SelectionChangedEventHandler(SourceColumnComboBox_SelectionChanged);

                        // Selection is by value; a saved source name missing from the list leaves
                        // nothing selected, and the loop below then picks "Empty". During a file
                        // load the handler sees IsDataLoading, so nothing is reported and
                        // IsDataLoaded stays set.
                        TempCB.SelectedItem = ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns[Idx];
                        TempCB.Height = 23;
                        TempCB.Margin = new Thickness(3, 3, 5, 0);
                        #endregion
                    }
                    #endregion
                }
                catch (Exception Er)
                {
                    // A failure while rebuilding is logged and shown, and the mapping lists in
                    // CurrentInfo are set to null; the exception is not rethrown from this
                    // delegate.
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "There is an error in SetData method of ListAssociatesConfiguration class occured: '" + Er.Message + "'");
                    IsSettingData = false;
                    MessageBox.Show("There is some error occured during initialization of List Associates Configuration Page. Please contact system administrator for more information.", "Wrong Data", MessageBoxButton.OK, MessageBoxImage.Error);
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns = null;
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns = null;
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes = null;
                }
            }));

            #region Setting Empty to all blank source fields
            // Rows left without a source get "Empty", as in AnalyzeAndSetData. If fewer rows exist
            // than StartTargetListFieldsNames has entries, the indexing throws out of this method,
            // and SetData then falls back to AnalyzeAndSetData.
            Action EmptyDele = null;
            for (int i = 0; i < StartTargetListFieldsNames.Count; i++)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, (EmptyDele = delegate
                {
                    if (((ComboBox)SourceColumnStackPanel.Children[i]).SelectedItem == null)
                    {
                        ((ComboBox)SourceColumnStackPanel.Children[i]).SelectedIndex = StartSourceListFieldsNames.IndexOf("Empty");
                    }
                }));
            }
            #endregion

            ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsHaveAccessToChangeRegisry = true;
            // Snapshot for SetData's equality check.
            prevInfo = ProceedureDialog.ProceedureDialogObject.CurrentInfo.GetNewObjectFromThis();
            IsSettingData = false;
            // Unlike in AnalyzeAndSetData, this callback is queued at Normal priority.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
            {
                HideStatusShowContent();
                Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(delegate 
                { 
                    // During a file load IsDataLoading is still true at this point, since
                    // CheckIfLoadedCorrectly clears it only at SystemIdle priority, so width
                    // fitting is skipped then.
                    if(!IsDataLoading)
                        AutomaticallySetWidthOfColumns(); 
                }));
                CheckIfReadyForContinue();
            }));
        }

        /// <summary>
        /// Gathers info from source CSV file that holds imported list as well as target list info and tries to match fields in Source columns with target columns.
        /// Also fills all variables and GUI to show corresponding info to the user.
        /// If matching isn't possible or some other error occurs, it shows info from the existing variables as far as possible.
        /// </summary>
        public void SetData()
        {
            // Stays true until one of the build methods clears it; CheckIfReadyForContinue keeps
            // Next disabled meanwhile.
            IsSettingData = true;
            try
            {
                // CurrentInfo is unchanged since the last build, so nothing is rebuilt: the rows
                // are shown again and the Next state is rechecked.
                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.Equals(prevInfo, true))
                {
                    IsSettingData = false;
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        HideStatusShowContent();
                        CheckIfReadyForContinue();
                    }));
                    return;
                }

                // When loading, the saved mapping is restored; if restoring throws, a full
                // analysis of the file and the list is done instead.
                if (IsDataLoading)
                {
                    try
                    {
                        SetLoadedData();
                    }
                    catch
                    {
                        AnalyzeAndSetData();
                    }
                }
                else
                {
                    AnalyzeAndSetData();
                }
            }
            catch (Exception Er)
            {
                // While loading, the error goes on to CheckIfLoadedCorrectly, which reports it and
                // returns false; otherwise it is logged and shown here.
                if (IsDataLoading)
                {
                    throw Er;
                }
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + @"Loading ListAssociates Data failed with exception: '" + Er.Message + "'");
                MessageBox.Show("There are some errors occured while gathering lists association data. Please contact system administrator", "Loading error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region Information of columns fields managing functions

        /// <summary>
        /// Masks all columns in table and showes working-process notification
        /// </summary>
        public void ShowStatusHideContent()
        {
            #region Loading image
            // The loading image is set again because the failed image may have replaced it after
            // an earlier error.
            try
            {
                Uri uri = new Uri(@"icons\loading.gif", UriKind.RelativeOrAbsolute);
                System.IO.Stream stream = Application.GetResourceStream(uri).Stream;
                pictureBoxLoading.Image = new System.Drawing.Bitmap(stream);
                pictureBoxLoading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            }
            catch (Exception Er)
            {
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + @"Loading image 'loading.gif' failed with exception: '" + Er.Message + "'");
                MessageBox.Show("Error loading image 'loading.gif'. See log file for details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            #endregion

            // Hiding the rows and disabling the splitters keeps the mapping from being changed
            // while it is rebuilt; Back is disabled as well.
            TargetColumnStackPanel.Visibility = System.Windows.Visibility.Hidden;
            SourceColumnStackPanel.Visibility = System.Windows.Visibility.Hidden;
            SampleDataColumnStackPanel.Visibility = System.Windows.Visibility.Hidden;
            Splitter1.IsEnabled = false;
            Splitter2.IsEnabled = false;
            Splitter3.IsEnabled = false;
            AutomaticallySetWidthOfColumns();
            StatusGrid.Visibility = System.Windows.Visibility.Visible;
            ProceedureDialog.ProceedureDialogObject.MakeBackButDisabled();
            // UpdateLayout and InvalidateVisual make the status area lay out and redraw at once
            // rather than on a later layout pass.
            LoadingImage.UpdateLayout();
            LoadingImage.InvalidateVisual();
        }

        /// <summary>
        /// Hides all - Straightforward
        /// </summary>
        public void HideAll()
        {
            // Unlike ShowStatusHideContent, the status area is hidden as well and the Back button
            // is left as it is.
            TargetColumnStackPanel.Visibility = System.Windows.Visibility.Hidden;
            SourceColumnStackPanel.Visibility = System.Windows.Visibility.Hidden;
            SampleDataColumnStackPanel.Visibility = System.Windows.Visibility.Hidden;
            StatusGrid.Visibility = System.Windows.Visibility.Hidden;
            Splitter1.IsEnabled = false;
            Splitter2.IsEnabled = false;
            Splitter3.IsEnabled = false;
        }

        /// <summary>
        /// Masks Status and unmasks content
        /// </summary>
        public void HideStatusShowContent()
        {
            // Reverses ShowStatusHideContent, including re-enabling the Back button.
            StatusGrid.Visibility = System.Windows.Visibility.Hidden;
            Splitter1.IsEnabled = true;
            Splitter2.IsEnabled = true;
            Splitter3.IsEnabled = true;
            TargetColumnStackPanel.Visibility = System.Windows.Visibility.Visible;
            SourceColumnStackPanel.Visibility = System.Windows.Visibility.Visible;
            SampleDataColumnStackPanel.Visibility = System.Windows.Visibility.Visible;
            ProceedureDialog.ProceedureDialogObject.MakeBackButEnabled();
        }

        /// <summary>
        /// Event for columns width automated fit.
        /// </summary>
        public void AutomaticallySetWidthOfColumns()
        {
            // MaxSize, MaxSize1 and MaxSize2 collect the widest desired width in the target,
            // source and sample columns, heading included, each padded by 10.
            Double MaxSize = 0;
            Double MaxSize1 = 0;
            Double MaxSize2 = 0;
            Double ComboBoxMaxSize, TextBlockMaxSize;
            Double SourceColumnSize;
            Double TargetColumnSize;
            Double DataTBSize;

            // Measuring with unlimited space puts each control's natural width in DesiredSize,
            // independent of the current column width.
            for (int i = 0; i < TargetColumnStackPanel.Children.Count; i++)
            {
                ((ComboBox)TargetColumnStackPanel.Children[i]).Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                MaxSize = Math.Max(MaxSize, ((ComboBox)TargetColumnStackPanel.Children[i]).DesiredSize.Width);
            }

            TargetColumnTB.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            MaxSize = Math.Max(MaxSize, TargetColumnTB.DesiredSize.Width) + 10;

            for (int i = 0; i < SourceColumnStackPanel.Children.Count; i++)
            {
                ((ComboBox)SourceColumnStackPanel.Children[i]).Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                MaxSize1 = Math.Max(MaxSize1, ((ComboBox)SourceColumnStackPanel.Children[i]).DesiredSize.Width);
            }

            SourceColumnTB.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            MaxSize1 = Math.Max(MaxSize1, SourceColumnTB.DesiredSize.Width) + 10;

            for (int i = 0; i < SampleDataColumnStackPanel.Children.Count; i++)
            {
                ((TextBlock)SampleDataColumnStackPanel.Children[i]).Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                MaxSize2 = Math.Max(MaxSize2, ((TextBlock)SampleDataColumnStackPanel.Children[i]).DesiredSize.Width);
            }

            SampleDataColumnTB.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            MaxSize2 = Math.Max(MaxSize2, SampleDataColumnTB.DesiredSize.Width) + 10;

            this.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            // The three data columns share the control's width less a fixed 80 units.
            Double MaxAvailableSize = this.ActualWidth - 80;
            
            // When the columns need more than fits, each starts at a third and spare width moves
            // right: the target column keeps what it needs and gives half its surplus each to the
            // source and sample columns; then the source column passes its own surplus to the
            // sample column. The three widths still add up to MaxAvailableSize.
            if (MaxSize + MaxSize1 + MaxSize2 > MaxAvailableSize)
            {
                ComboBoxMaxSize = MaxAvailableSize / 3;
                TextBlockMaxSize = ComboBoxMaxSize;
                SourceColumnSize = ComboBoxMaxSize;

                // Example with 600 available and needs of 150, 250 and 400: each starts at 200;
                // the target drops to 150 and the other two rise to 225; 225 is not above 250, so
                // the result is 150, 225, 225.
                if (ComboBoxMaxSize > MaxSize)
                {
                    TextBlockMaxSize += (ComboBoxMaxSize - MaxSize) / 2;
                    SourceColumnSize += (ComboBoxMaxSize - MaxSize) / 2;
                    ComboBoxMaxSize = MaxSize;
                }

                if (TextBlockMaxSize > MaxSize1)
                {
                    SourceColumnSize += TextBlockMaxSize - MaxSize1;
                    TextBlockMaxSize = MaxSize1;
                }

                // Grid columns 0, 2 and 4 hold the target, source and sample columns, each with
                // its splitter one column to the right, as GridSplitter_MouseDoubleClick assumes.
                MappingGrid.ColumnDefinitions[0].Width = new GridLength(ComboBoxMaxSize);
                MappingGrid.ColumnDefinitions[2].Width = new GridLength(TextBlockMaxSize);
                MappingGrid.ColumnDefinitions[4].Width = new GridLength(SourceColumnSize);
            }
            else
            {
                // When everything fits, the columns get equal thirds regardless of need: with 600
                // available and needs of 100, 120 and 150, each gets 200.
                ComboBoxMaxSize = MaxAvailableSize / 3;
                TextBlockMaxSize = ComboBoxMaxSize;
                SourceColumnSize = ComboBoxMaxSize;

                MappingGrid.ColumnDefinitions[0].Width = new GridLength(ComboBoxMaxSize);
                MappingGrid.ColumnDefinitions[2].Width = new GridLength(TextBlockMaxSize);
                MappingGrid.ColumnDefinitions[4].Width = new GridLength(SourceColumnSize);
            }
        }

        #endregion

        #region StackPanels columns managing functions

        /// <summary>
        /// Manages items removal from target column panel 
        /// </summary>
        private void TargetColumnStackPanel_Clear()
        {
            // Handlers are detached before the combo boxes are dropped, so discarded boxes cannot
            // call back into the page; -= with a new delegate works because delegates compare
            // equal by target and method.
            foreach (ComboBox TempCombo in TargetColumnStackPanel.Children)
            {
                TempCombo.SelectionChanged -= new SelectionChangedEventHandler(TargetColumnComboBox_SelectionChanged);
            }
            TargetColumnStackPanel.Children.Clear();
        }

        /// <summary>
        /// Manages items removal from source column panel
        /// </summary>
        private void SourceColumnStackPanel_Clear()
        {
            foreach (ComboBox TempCombo in TargetColumnStackPanel.Children)
            {
                TempCombo.SelectionChanged -= new SelectionChangedEventHandler(SourceColumnComboBox_SelectionChanged);
            }
            // Callers clear the sample-data panel right after this, keeping the three stacks the
            // same length.
            SourceColumnStackPanel.Children.Clear();
        }

        #endregion

        #region Analyze of destinations functions

        /// <summary>
        /// Tries to guess type of source column according to it's data.
        /// </summary>
        /// <param name="ColumnIdx">The index of column that have to be analyzed</param>
        /// <returns></returns>
        private SPFieldType GetColumnType(int ColumnIdx)
        {
            Boolean TempLogicValue = true;
            Boolean TempLogicResult;
            // Checks run in a fixed order on up to the first ten data rows, and the first type
            // that every sampled cell satisfies wins, so order settles ambiguous values: "1"
            // becomes Number, not Choice or Currency. With no data rows every loop is skipped and
            // Boolean is returned. Each sampled row needs a cell at ColumnIdx, or the first checks
            // throw.
            for (int DataIdx = 0; DataIdx < Math.Min(DeserializedCSVFile.Count, 10); DataIdx++)
            {
                // Boolean.TryParse accepts only true or false, in any letter case and with
                // surrounding white space.
                if (!Boolean.TryParse(DeserializedCSVFile[DataIdx][ColumnIdx], out TempLogicResult))
                {
                    TempLogicValue = false;
                    break;
                }
            }
            if (TempLogicValue) { return sh.SPFieldType.Boolean; }

            TempLogicValue = true;
            Double TempDoubleResult;
            for (int DataIdx = 0; DataIdx < Math.Min(DeserializedCSVFile.Count, 10); DataIdx++)
            {
                // A cell counts as a number if it parses in the current culture, or after '.' is
                // replaced by ','; so "2.5" passes even where ',' is the decimal separator.
                if (!Double.TryParse(DeserializedCSVFile[DataIdx][ColumnIdx], out TempDoubleResult) && !Double.TryParse(DeserializedCSVFile[DataIdx][ColumnIdx].Replace('.', ','), out TempDoubleResult))
                {
                    TempLogicValue = false;
                    break;
                }
            }
            if (TempLogicValue) { return sh.SPFieldType.Number; }

            TempLogicValue = true;
            DateTime TempDateTimeResult;
            for (int DataIdx = 0; DataIdx < Math.Min(DeserializedCSVFile.Count, 10); DataIdx++)
            {
                // DateTime.TryParse reads the cell with the current culture's formats.
                if (!DateTime.TryParse(DeserializedCSVFile[DataIdx][ColumnIdx], out TempDateTimeResult))
                {
                    TempLogicValue = false;
                    break;
                }
            }
            if (TempLogicValue) { return sh.SPFieldType.DateTime; }

            TempLogicValue = true;
            int TempIntegerResult;
            for (int DataIdx = 0; DataIdx < Math.Min(DeserializedCSVFile.Count, 10); DataIdx++)
            {
                // Choice: the text after the first '#' must be a whole number; "Red#3" passes,
                // while "Red" and "Red#x" fail.
                if (DeserializedCSVFile[DataIdx][ColumnIdx].IndexOf('#') < 0)
                {
                    TempLogicValue = false;
                    break;
                }
                if (!Int32.TryParse(DeserializedCSVFile[DataIdx][ColumnIdx].Remove(0, DeserializedCSVFile[DataIdx][ColumnIdx].IndexOf('#') + 1), out TempIntegerResult))
                {
                    TempLogicValue = false;
                    break;
                }
            }
            if (TempLogicValue) { return sh.SPFieldType.Choice; }

            TempLogicValue = true;
            for (int DataIdx = 0; DataIdx < Math.Min(DeserializedCSVFile.Count, 10); DataIdx++)
            {
                try
                {
                    // Attachments: every sampled cell must be the path of an existing file on this
                    // machine.
                    if (!System.IO.File.Exists(DeserializedCSVFile[DataIdx][ColumnIdx]))
                    {
                        TempLogicValue = false;
                        break;
                    }
                }
                catch
                {
                    TempLogicValue = false;
                    break;
                }
            }
            if (TempLogicValue) { return sh.SPFieldType.Attachments; }

            TempLogicValue = true;
            for (int DataIdx = 0; DataIdx < Math.Min(DeserializedCSVFile.Count, 10); DataIdx++)
            {
                try
                {
                    new Uri(DeserializedCSVFile[DataIdx][ColumnIdx]);
                }
                catch
                {
                    TempLogicValue = false;
                    break;
                }
            }
            if (TempLogicValue) { return sh.SPFieldType.URL; }

            TempLogicValue = true;
            String TempWorkWith;
            for (int DataIdx = 0; DataIdx < Math.Min(DeserializedCSVFile.Count, 10); DataIdx++)
            {
                TempWorkWith = DeserializedCSVFile[DataIdx][ColumnIdx];
                try
                {
                    while (TempWorkWith != "")
                    {
                        // Int32.Parse throws when the part before ";#" is not a number, and
                        // Substring throws when ";#" is missing; the catch turns both into a
                        // failed check.
                        Int32.Parse(TempWorkWith.Substring(0, TempWorkWith.IndexOf(";#")));
                        TempWorkWith = TempWorkWith.Remove(0, TempWorkWith.IndexOf(";#") + 2);
                        if (TempWorkWith.Substring(0, ((TempWorkWith.IndexOf(";#") < 0) ? (TempWorkWith.Length) : (TempWorkWith.IndexOf(";#")))).IndexOf('\\') < 0)
                        {
                            TempLogicValue = false;
                            break;
                        }
                        // Removes the text along with the ";#" that follows it, or the rest of the
                        // cell when no further separator exists.
                        TempWorkWith = TempWorkWith.Remove(0, ((TempWorkWith.IndexOf(";#") < 0) ? (TempWorkWith.Length) : (TempWorkWith.IndexOf(";#")) + 2));
                    }
                }
                catch
                {
                    TempLogicValue = false;
                    break;
                }
            }
            if (TempLogicValue) { return sh.SPFieldType.User; }

            TempLogicValue = true;
            System.Globalization.NumberStyles TempParseStyle = System.Globalization.NumberStyles.Currency;
            for (int DataIdx = 0; DataIdx < Math.Min(DeserializedCSVFile.Count, 10); DataIdx++)
            {
                Boolean IsFound = false;
                // Currency: a cell passes if at least one Windows culture parses it with the
                // Currency number style, so "$5.00" passes through a culture that uses "$"; every
                // culture is tried for every sampled cell.
                foreach (System.Globalization.CultureInfo TempCultureInfo in System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.WindowsOnlyCultures))
                {
                    try
                    {
                        Decimal.Parse(DeserializedCSVFile[DataIdx][ColumnIdx], TempParseStyle, TempCultureInfo);
                        IsFound = true;
                    }
                    catch { }
                }
                if (!IsFound)
                {
                    TempLogicValue = false;
                    break;
                }
            }
            if (TempLogicValue) { return sh.SPFieldType.Currency; }

            // Anything that passed none of the checks is treated as Text.
            return sh.SPFieldType.Text;
        }

        /// <summary>
        /// Analyzes source CSV file as well as target list columns in order to find
        /// correlations in target and source columns. This function matches columns names as well as
        /// it matches columns that are most similar to target columns by tries to guess their type.
        /// </summary>
        private void TryToMatchSourceVSTarget()
        {
            // Flags for which target rows and source columns are already paired, sized like the
            // name lists.
            List<Boolean> StartTargetListDataVerificationList = new List<Boolean>();
            List<Boolean> StartSourceListDataVerificationList = new List<Boolean>();

            #region Setting new arrays size 
            for (int i = 0; i < StartTargetListFieldsNames.Count; i++)
            {
                StartTargetListDataVerificationList.Add(false);
            }
            for (int i = 0; i < StartSourceListFieldsNames.Count; i++)
            {
                StartSourceListDataVerificationList.Add(false);
            }
            #endregion

            #region Try to match columns by names
            // Name matching only applies when the file has a header row.
            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsCSVFileContainsHeadings)
            {
                int NameIdx;
                for (NameIdx = 0; NameIdx < StartSourceListFieldsNames.Count; NameIdx++)
                {
                    Action TempDelegate = null;
                    for (int TargetNameIdx = 0; TargetNameIdx < StartTargetListFieldsNames.Count; TargetNameIdx++)
                    {
                        // A target name matches when it equals the source name, or equals it after
                        // dropping the target's last character, which strips the "*" of a required
                        // field: "Title*" matches "Title". The same rule also pairs target
                        // "Titles" with source "Title".
                        if (StartTargetListFieldsNames[TargetNameIdx] == StartSourceListFieldsNames[NameIdx] || StartTargetListFieldsNames[TargetNameIdx].Remove(StartTargetListFieldsNames[TargetNameIdx].Length - 1) == StartSourceListFieldsNames[NameIdx])
                        {
                            // Selecting the source raises SourceColumnComboBox_SelectionChanged,
                            // which fills the sample. Row TargetNameIdx holds target TargetNameIdx
                            // because each row started on its own index. Invoke is synchronous, so
                            // the captured loop variables still hold this pass's values.
                            Dispatcher.Invoke(DispatcherPriority.Normal, (TempDelegate = delegate { ((ComboBox)SourceColumnStackPanel.Children[TargetNameIdx]).SelectedIndex = NameIdx; }));
                            StartTargetListDataVerificationList[TargetNameIdx] = true;
                            StartSourceListDataVerificationList[NameIdx] = true;
                            break;
                        }
                    }
                }
            }
            #endregion

            #region Try to match Columns by Type
            SPFieldType SourceColumnType;
            for (int NameIdx = 0; NameIdx < StartSourceListFieldsNames.Count; NameIdx++)
            {
                // Sources not matched by name, other than "Empty", are paired by guessed type with
                // the first target row not yet taken.
                if (!StartSourceListDataVerificationList[NameIdx] && StartSourceListFieldsNames[NameIdx] != "Empty")
                {
                    Action TempDelegate = null;
                    SourceColumnType = GetColumnType(NameIdx);
                    // A Text guess also accepts Note targets; every other type must match exactly.
                    // A guessed Number column goes to the first untaken Number field, and a Text
                    // column to the first untaken Text or Note field.
                    for (int TargetTypeIdx = 0; TargetTypeIdx < StartTargetListFieldsNames.Count; TargetTypeIdx++)
                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes[TargetTypeIdx] == SourceColumnType || (SourceColumnType == sh.SPFieldType.Text && (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes[TargetTypeIdx] == sh.SPFieldType.Text || ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes[TargetTypeIdx] == sh.SPFieldType.Note)))
                        {
                            if (!StartTargetListDataVerificationList[TargetTypeIdx])
                            {
                                // SystemIdle is the lowest priority, but Invoke still waits for
                                // the delegate, so the selection is made before the loop
                                // continues.
                                Dispatcher.Invoke(DispatcherPriority.SystemIdle, (TempDelegate = delegate { ((ComboBox)SourceColumnStackPanel.Children[TargetTypeIdx]).SelectedIndex = NameIdx; }));
                                StartTargetListDataVerificationList[TargetTypeIdx] = true;
                                break;
                            }
                        }
                }
            }
            #endregion
        }

        #endregion

        #region All Change event handlers

        /// <summary>
        /// Event handler for changes in the target column combo box object
        /// </summary>
        private void TargetColumnComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any change made outside a file load means the mapping has to be gathered and
            // validated again.
            if (!IsDataLoading)
                IsDataLoaded = false;

            if (((ComboBox)sender).SelectedItem != null)
            {
                // DataContext holds the index this box showed before the change.
                int ComboContext = (int)((ComboBox)sender).DataContext;

                if (ComboContext >= 0)
                {
                    // Keeps targets unique by swapping: if another row already shows the new
                    // target, it takes this row's previous one. Row A on 0 and row B on 2:
                    // choosing 2 in A sets B to 0. That re-enters this handler for B, which finds
                    // no other row on 0 and only records 0 in B's DataContext.
                    for (int i = 0; i < TargetColumnStackPanel.Children.Count; i++)
                    {
                        if (TargetColumnStackPanel.Children[i] != sender && ((ComboBox)TargetColumnStackPanel.Children[i]).SelectedIndex == ((ComboBox)sender).SelectedIndex)
                        {
                            ((ComboBox)TargetColumnStackPanel.Children[i]).SelectedIndex = ComboContext;
                        }
                    }
                }
            }

            ((ComboBox)sender).DataContext = ((ComboBox)sender).SelectedIndex;

            // Reported to the dialog only outside a file load.
            if (ProceedureDialog.ProceedureDialogObject != null && !IsDataLoading) { ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(ParentControl); }

            CheckIfReadyForContinue();
        }

        /// <summary>
        /// Event handler for changes in the source column combo box object.
        /// </summary>
        private void SourceColumnComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsDataLoading)
                IsDataLoaded = false;

            // The row is found by the box's position in the source panel; a box not in the panel
            // gets -1, and no sample text changes.
            int ComboIdx = SourceColumnStackPanel.Children.IndexOf((ComboBox)sender);
            if (ComboIdx >= 0)
            {
                if (((ComboBox)sender).SelectedItem != null && ((ComboBox)sender).SelectedItem.ToString() != "Empty")
                {
                    // The selected index doubles as a column index into SampleDataList; "Empty",
                    // or a column beyond the end of the first data row, shows an empty sample.
                    // With 3 columns "Empty" is index 3, and the outer check already blanks it.
                    if (((ComboBox)sender).SelectedIndex < SampleDataList.Count)
                    {
                        ((TextBlock)SampleDataColumnStackPanel.Children[ComboIdx]).Text = SampleDataList[((ComboBox)sender).SelectedIndex];
                    }
                    else
                    {
                        ((TextBlock)SampleDataColumnStackPanel.Children[ComboIdx]).Text = "";
                    }
                }
                else
                {
                    ((TextBlock)SampleDataColumnStackPanel.Children[ComboIdx]).Text = "";
                }
            }
            if (ProceedureDialog.ProceedureDialogObject != null && !IsDataLoading) { ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(ParentControl); }

            CheckIfReadyForContinue();
        }

        #endregion

        #region Check all correct data functions

        /// <summary>
        /// Depending on the content of lists checks if all conditions of list association were satisfied
        /// </summary>
        /// <returns>true if all conditions are satisfied else false</returns>
        private Boolean CheckIfDataWasSetCorrectly(List<String> RealTargetListFieldsNames, List<String> RealSourceListFieldsNames)
        {
            // Receives the rows' target internal names and source names as GatherDataFromGUI
            // stored them; both must be non-null and of equal length.
            if (RealTargetListFieldsNames == null || RealSourceListFieldsNames == null || RealTargetListFieldsNames.Count != RealSourceListFieldsNames.Count)
            {
                return false;
            }
            // There must be exactly one row per target field.
            if (StartTargetListFieldsNames.Count != RealTargetListFieldsNames.Count)
            {
                return false;
            }
            #region Check if Collection of target columns is well
            // Each target field's internal name must be used by exactly one row; entries are
            // paired off in copies of the lists, and a row may also hold the expected name without
            // its last character. Internal names [Title, Body] against rows [Title, Title] fail at
            // Body; a row holding "Invalid Field Name" takes a slot no field fills, so a field is
            // left over.
            List<String> TempStartList = new List<String>(StartTargetListFieldsInternalNames);
            List<String> TempRealList = new List<String>(RealTargetListFieldsNames);
            for (int i = 0; i < StartTargetListFieldsNames.Count; i++)
            {
                if (TempRealList.IndexOf(TempStartList[0]) != -1)
                {
                    TempRealList.RemoveAt(TempRealList.IndexOf(TempStartList[0]));
                    TempStartList.RemoveAt(0);
                    continue;
                }
                if (TempRealList.IndexOf(TempStartList[0].Remove(TempStartList[0].Length - 1)) != -1)
                {
                    TempRealList.RemoveAt(TempRealList.IndexOf(TempStartList[0].Remove(TempStartList[0].Length - 1)));
                    TempStartList.RemoveAt(0);
                    continue;
                }
                return false;
            }
            #endregion

            #region Check if Collection of source columns is well

            // Every row's source must be one of the offered names, "Empty" included; removing all
            // occurrences lets two rows share a source column. An unselected box contributes null,
            // which no name removes, so it fails the check.
            TempStartList = new List<String>(StartSourceListFieldsNames);
            TempRealList = new List<String>(RealSourceListFieldsNames);
            for (int i = 0; i < TempStartList.Count; i++)
            {
                while (TempRealList.IndexOf(TempStartList[i]) >= 0)
                {
                    TempRealList.RemoveAt(TempRealList.IndexOf(TempStartList[i]));
                }
            }
            if (TempRealList.Count != 0)
            {
                return false;
            }
            #endregion

            #region Check if required field are mapped to the source column
            // Each required field must sit in a row whose source is not "Empty"; the field is
            // found through its display name with "*" appended, then by internal name among the
            // rows.
            for (int i = 0; i < TargetListNessesaryFields.Count; i++)
            {
                int Indx = -1;
                for (int j = 0; j < RealTargetListFieldsNames.Count; j++)
                {
                    int NessessaryFieldIndx = StartTargetListFieldsNames.IndexOf(TargetListNessesaryFields[i] + "*");
                    if (RealTargetListFieldsNames[j] == StartTargetListFieldsInternalNames[NessessaryFieldIndx] || RealTargetListFieldsNames[j].Remove(RealTargetListFieldsNames[j].Length - 1) == StartTargetListFieldsInternalNames[NessessaryFieldIndx])
                    {
                        Indx = j;
                        break;
                    }
                }
                if (Indx < 0 || (Indx >= 0 && RealSourceListFieldsNames[Indx] == "Empty"))
                {
                    return false;
                }
            }
            #endregion

            return true;
        }

        /// <summary>
        /// Gathers info from Target and Source Column Mapping grid objects 
        /// </summary>
        private void GatherDataFromGUI()
        {
            #region Setting target columns data
            // Target rows are stored by internal name, found through the display name's index.
            // FieldTypes is overwritten in place, so it must already hold one slot per row, as
            // TargetListReadingData or a loaded file provides.
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns = new List<string>();
            for (int i = 0; i < TargetColumnStackPanel.Children.Count; i++)
            {
                String TempString = ((String)((ComboBox)TargetColumnStackPanel.Children[i]).SelectedItem);
                if (TempString != null)
                {
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes[i] = StartListFieldsTypes[StartTargetListFieldsNames.IndexOf(TempString)];
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns.Add(StartTargetListFieldsInternalNames[StartTargetListFieldsNames.IndexOf(TempString)]);
                }
                else
                {
                    // An empty target row is stored as the placeholder "Invalid Field Name" with
                    // type Error, which CheckIfDataWasSetCorrectly then rejects.
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns.Add("Invalid Field Name");
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes[i] = sh.SPFieldType.Error;
                }
            }
            #endregion

            #region Setting source columns data
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns = new List<string>();
            for (int i = 0; i < SourceColumnStackPanel.Children.Count; i++)
            {
                // The selected source name is stored as is; an unselected box stores null.
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns.Add((String)((ComboBox)SourceColumnStackPanel.Children[i]).SelectedItem);
            }
            #endregion

            // The Start... lists are stored by reference, not copied, so SetLoadedData later works
            // on these same instances.
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartTargetListFieldsNames_ConfigSavedInfo = StartTargetListFieldsNames;
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartSourceListFieldsNames_ConfigSavedInfo = StartSourceListFieldsNames;
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.SampleDataListContent_ConfigSavedInfo = SampleDataList;
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartListFieldsTypes_ConfigSavedInfo = StartListFieldsTypes;
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListNessesaryFields_ConfigSavedInfo = TargetListNessesaryFields;
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartTargetListFieldsInternalNames_ConfigSavedInfo = StartTargetListFieldsInternalNames;
        }

        /// <summary>
        /// Checks if the file was corrupted by user
        /// </summary>
        /// <returns></returns>
        private Boolean CheckIfSaveFileIsCorrect()
        {
            // Checks the mapping a loaded save file put into CurrentInfo, stopping at the first
            // inconsistency, which is logged and shown; all lists read here must be non-null.
            InfoForShare TempInfo = ProceedureDialog.ProceedureDialogObject.CurrentInfo;
            if (TempInfo.TargetColumns.Count != TempInfo.SourceColumns.Count)
            {
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Invalid input file: Number of target columns differs from number of source columns");
                MessageBox.Show("Invalid input file: Number of target columns differs from number of source columns", "Loading error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            if (TempInfo.TargetColumns.Count != TempInfo.FieldTypes.Count)
            {
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Invalid input file: Number of target columns differs from number of field types elements");
                MessageBox.Show("Invalid input file: Number of target columns differs from number of field types elements", "Loading error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            // The saved source names must be one longer than the saved samples, the extra entry
            // being "Empty"; 3 samples require 4 names.
            if (TempInfo.StartSourceListFieldsNames_ConfigSavedInfo.Count != TempInfo.SampleDataListContent_ConfigSavedInfo.Count + 1)
            {
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Invalid input file: Number of source columns differs from number of sample data elements");
                MessageBox.Show("Invalid input file: Number of source columns differs from number of sample data elements", "Loading error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            // Every stored target and source entry must appear among the saved names, so an entry
            // edited to anything else is rejected.
            for (int i = 0; i < TempInfo.TargetColumns.Count; i++)
            {
                if (TempInfo.StartTargetListFieldsInternalNames_ConfigSavedInfo.IndexOf(TempInfo.TargetColumns[i]) < 0)
                {
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Invalid input file: One or more target columns has invalid type");
                    MessageBox.Show("Invalid input file: One or more target columns has invalid type", "Loading error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            for (int i = 0; i < TempInfo.SourceColumns.Count; i++)
            {
                if (TempInfo.StartSourceListFieldsNames_ConfigSavedInfo.IndexOf(TempInfo.SourceColumns[i]) < 0)
                {
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Invalid input file: One or more source columns has invalid type");
                    MessageBox.Show("Invalid input file: One or more source columns has invalid type", "Loading error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region Miscellaneous functions

        /// <summary>
        /// Checks if the data was read correctly, and sets it to GUI.
        /// </summary>
        /// <returns>False if saved file is corrupted</returns>
        public Boolean CheckIfLoadedCorrectly()
        {
            // A bad save file still brings this page up, with the failed image and the rows
            // hidden, and the method returns false.
            if (!CheckIfSaveFileIsCorrect())
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                {
                    // Clears the snapshot SetData compares CurrentInfo against.
                    Component_SaveLoadedSettings();
                    ParentControl.SetCSVAssocConfigVisibile();
                    #region Loading image 
                    try
                    {
                        Uri uri = new Uri(@"icons\Failed.png", UriKind.RelativeOrAbsolute);
                        System.IO.Stream stream = Application.GetResourceStream(uri).Stream;
                        pictureBoxLoading.Image = new System.Drawing.Bitmap(stream);
                        pictureBoxLoading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
                        StatusTB.Text = "Error";
                    }
                    catch (Exception Er)
                    {
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + @"Loading image 'Failed.png' failed with exception: '" + Er.Message + "'");
                        MessageBox.Show("Error loading image 'Failed.png'. See log file for details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    #endregion

                    TargetColumnStackPanel.Visibility = System.Windows.Visibility.Hidden;
                    SourceColumnStackPanel.Visibility = System.Windows.Visibility.Hidden;
                    SampleDataColumnStackPanel.Visibility = System.Windows.Visibility.Hidden;
                    Splitter1.IsEnabled = false;
                    Splitter2.IsEnabled = false;
                    Splitter3.IsEnabled = false;
                    StatusGrid.Visibility = System.Windows.Visibility.Visible;
                    LoadingImage.UpdateLayout();
                    LoadingImage.InvalidateVisual();
                }));
                return false;
            }
            // IsDataLoaded lets CheckIfReadyForContinue accept the loaded mapping without
            // gathering it again, and IsDataLoading silences change reports while the rows are
            // rebuilt.
            IsDataLoaded = true;
            IsDataLoading = true;
            Boolean TempToReturn = true;
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                {
                    try
                    {
                        HideStatusShowContent();
                        Component_SaveLoadedSettings();
                        ParentControl.SetCSVAssocConfigVisibile();
                        // Here SetData takes the SetLoadedData path, and during loading it passes
                        // any error on to the catch below.
                        SetData();

                        // Queued at SystemIdle, the lowest priority, so IsDataLoading stays true
                        // until the work the rebuild queued at higher priorities has run.
                        Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new Action(delegate { IsDataLoading = false; }));
                    }
                    catch (Exception Er)
                    {
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + @"Loading ListAssociates Data failed with exception: '" + Er.Message + "'");
                        MessageBox.Show("There are some errors occured while loading lists association data. Please check your save File or contact system administrator. Also you can refresh lists association information", "Loading error", MessageBoxButton.OK, MessageBoxImage.Error);
                        TempToReturn = false;
                    }
                }));
            return TempToReturn;
        }

        /// <summary>
        /// Checks if all information is setted correctly. If so then Next button is activated.
        /// </summary>
        public void CheckIfReadyForContinue()
        {
            // Next stays disabled during a build.
            if (IsSettingData)
            {
                ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                return;
            }
            // Parent is the control's logical parent; until the page is placed in the dialog,
            // nothing is checked.
            if (Parent != null)
            {
                // An untouched, just-loaded mapping is neither gathered nor validated; any other
                // state is copied into CurrentInfo and checked.
                if (!IsDataLoaded)
                {
                    GatherDataFromGUI();
                }

                if (!IsDataLoaded && !CheckIfDataWasSetCorrectly(ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns, ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns))
                {
                    ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                }
                else
                {
                    // While loading, Next is left as it is, even when the mapping is valid.
                    if (!IsDataLoading)
                        ProceedureDialog.ProceedureDialogObject.MakeNextButEnabled();
                }
            }
        }

        /// <summary>
        /// Simple procedure that removes prevInfo variable as a sign of the change
        /// </summary>
        public void Component_SaveLoadedSettings()
        {
            // CheckIfLoadedCorrectly calls this before SetData, whose equality check reads
            // prevInfo.
            prevInfo = null;
        }

        #endregion

        #region Managing columns width by double click on separators
        private void GridSplitter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A splitter sits one column to the right of the data column it resizes, so Index - 1
            // is 0, 2 or 4 for the target, source and sample columns.
            int Index = Grid.GetColumn((GridSplitter)sender);
            // The width starts at 2, which is what a column with no controls and a narrower
            // heading gets; any other Index skips the switch and sets that column to 2. Unlike
            // AutomaticallySetWidthOfColumns, no 10-unit padding is added.
            Double MaxSize = 2;
            switch (Index - 1)
            {
                case 0:
                    for (int i = 0; i < TargetColumnStackPanel.Children.Count; i++)
                    {
                        ((ComboBox)TargetColumnStackPanel.Children[i]).Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                        MaxSize = Math.Max(MaxSize, ((ComboBox)TargetColumnStackPanel.Children[i]).DesiredSize.Width);
                    }
                    TargetColumnTB.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    MaxSize = Math.Max(MaxSize, TargetColumnTB.DesiredSize.Width);
                    break;
                case 2:
                    for (int i = 0; i < SourceColumnStackPanel.Children.Count; i++)
                    {
                        ((ComboBox)SourceColumnStackPanel.Children[i]).Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                        MaxSize = Math.Max(MaxSize, ((ComboBox)SourceColumnStackPanel.Children[i]).DesiredSize.Width);
                    }
                    SourceColumnTB.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    MaxSize = Math.Max(MaxSize, SourceColumnTB.DesiredSize.Width);
                    break;
                case 4:
                    for (int i = 0; i < SampleDataColumnStackPanel.Children.Count; i++)
                    {
                        ((TextBlock)SampleDataColumnStackPanel.Children[i]).Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                        MaxSize = Math.Max(MaxSize, ((TextBlock)SampleDataColumnStackPanel.Children[i]).DesiredSize.Width);
                    }
                    SampleDataColumnTB.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    MaxSize = Math.Max(MaxSize, SampleDataColumnTB.DesiredSize.Width);
                    break;
            }
            MappingGrid.ColumnDefinitions[Index - 1].Width=new GridLength(MaxSize);
        }
        #endregion
    }
}
