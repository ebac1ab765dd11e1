/*
 * Builds a page that maps fields from an exported XML file onto the columns of a SharePoint target
 * list, and writes the chosen mapping into the shared dialog state in
 * ProceedureDialog.ProceedureDialogObject.CurrentInfo. SetData is the entry point. It skips the
 * rebuild when CurrentInfo still equals the last snapshot. Otherwise it either parses the XML and
 * reads the target list (AnalyzeAndSetData) or rebuilds rows from a saved configuration
 * (SetLoadedData). Each row is a sample-data TextBlock, a target ComboBox and a source ComboBox at
 * the same index in three panels, backed by index-aligned field lists. The IsSettingData,
 * IsDataLoading and IsDataLoaded flags decide whether selection changes gather data, report
 * changes and enable the Next button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Microsoft.SharePoint;
using System.DirectoryServices.AccountManagement;
using System.Windows.Input;
using System.Windows.Threading;
using System.Linq;

using Microsoft.SharePoint.Client;

namespace JaldaFen.ProceedureDialog.Config_Pages
{
    /// <summary>
    /// Interaction logic for ListAssociatesXMLConfiguration.xaml
    /// </summary>
    public partial class ListAssociatesXMLConfiguration : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Backing store for CheckIfLoadedCorrectlyResult; it is only touched inside a lock on
        /// CheckIfLoadedCorrectlyResult_Locker.
        /// </summary>
        bool _CheckIfLoadedCorrectlyResult;
        /// <summary>
        /// Serialises reads and writes under CheckIfLoadedCorrectlyResult_Locker.
        /// CheckIfLoadedCorrectly declares a local variable of the same name, so inside that method
        /// the name refers to the local, not to this property.
        /// </summary>
        bool CheckIfLoadedCorrectlyResult
        {
            get { lock (CheckIfLoadedCorrectlyResult_Locker) { return _CheckIfLoadedCorrectlyResult; } }
            set { lock (CheckIfLoadedCorrectlyResult_Locker) { _CheckIfLoadedCorrectlyResult = value; } }
        }
        /// <summary>
        /// Per-instance lock object for the property above; it is never exposed, so only that
        /// property takes this lock.
        /// </summary>
        object CheckIfLoadedCorrectlyResult_Locker = new object();

        /// <summary>
        /// Display names of the target rows, with "*" appended to required fields. Every target
        /// ComboBox shares this list as its ItemsSource. It is index-aligned with
        /// StartTargetListFieldsInternalNames and StartTargetListFieldsTypes.
        /// </summary>
        List<string> StartTargetListFieldsNames;
        /// <summary>
        /// Display titles of the source fields read from the XML, with "Empty" appended last. It is
        /// the ItemsSource of every source ComboBox. Up to "Empty", its indexes line up with
        /// SampleDataList, StartSourceListFieldsTypes and StartSourceListFieldsInternalNames.
        /// </summary>
        List<string> StartSourceListFieldsNames;
        /// <summary>
        /// Internal names parallel to StartTargetListFieldsNames. CurrentInfo.TargetColumns stores
        /// these, not the starred display names.
        /// </summary>
        List<string> StartTargetListFieldsInternalNames;
        /// <summary>
        /// Internal names parallel to StartSourceListFieldsNames, including the trailing "Empty".
        /// GatherDataFromGUI and SetLoadedData translate between these and display indexes.
        /// </summary>
        List<string> StartSourceListFieldsInternalNames;
        /// <summary>
        /// Field types of the target rows, copied from CurrentInfo.FieldTypes once
        /// TargetListReadingData has run. GatherDataFromGUI looks up the type of the chosen target
        /// field here.
        /// </summary>
        List<SPFieldType> StartTargetListFieldsTypes;
        /// <summary>
        /// One type per source field, with no entry for "Empty". The third, type-based pass of
        /// TryToMatchSourceVSTarget uses it.
        /// </summary>
        List<SPFieldType> StartSourceListFieldsTypes;
        /// <summary>
        /// Text content of each source Field element, index-aligned with the source names. It has
        /// one entry fewer than StartSourceListFieldsNames, so "Empty" sits at index
        /// SampleDataList.Count and has no sample.
        /// </summary>
        List<string> SampleDataList;
        /// <summary>
        /// Titles, without "*", of required fields. They come from the XML Required attribute, but
        /// reading an existing target list replaces them with that list's own required fields.
        /// </summary>
        List<string> TargetListNessesaryFields;
        /// <summary>
        /// Snapshot taken with GetNewObjectFromThis after a successful build. SetData compares
        /// CurrentInfo against it to avoid rebuilding, and Component_SaveLoadedSettings clears it
        /// to force a rebuild.
        /// </summary>
        InfoForShare prevInfo = null;
        /// <summary>
        /// True while SetData is building rows. In that state CheckIfReadyForContinue only disables
        /// Next, so the SelectionChanged events raised during construction do not gather half-built
        /// rows into CurrentInfo.
        /// </summary>
        bool IsSettingData = false;
        /// <summary>
        /// Set true once CheckIfLoadedCorrectly accepts a saved configuration; while true,
        /// CheckIfReadyForContinue neither gathers nor validates. Any selection change made outside
        /// a load resets it to false.
        /// </summary>
        bool IsDataLoaded = false;
        /// <summary>
        /// True from CheckIfLoadedCorrectly until a SystemIdle dispatcher callback clears it. It
        /// routes SetData to SetLoadedData and suppresses ReportCriticalChanges and the enabling of
        /// Next.
        /// </summary>
        bool IsDataLoading = false;
        /// <summary>
        /// Owner page. It is passed to ReportCriticalChanges and asked to SetXMLAssocConfigVisibile
        /// during loads, so it must be assigned before SetData or CheckIfLoadedCorrectly runs.
        /// </summary>
        public ListAssociatesConfiguration ParentControl;

        public ListAssociatesXMLConfiguration()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Walks down the first XFolder child at each level until it finds an element with a File
        /// child, and returns that File. If the element has neither child, the element itself is
        /// returned, so a non-null argument never yields null. Example: root &gt; XFolder &gt;
        /// XFolder &gt; File returns the File; a root with no such children returns the root.
        /// </summary>
        private XElement SearchForFileXElement(XElement CurXElement)
        {
            // File is checked before XFolder, so a File at this level wins over any folder beside
            // it.
            XElement ReturnVar = CurXElement.Element(XName.Get("File", ""));
            if (ReturnVar != null) { return ReturnVar; }
            
            // Only the first XFolder child is followed; sibling folders are never examined.
            ReturnVar = CurXElement.Element(XName.Get("XFolder", ""));
            if (ReturnVar != null)
            {
                return SearchForFileXElement(ReturnVar);
            }
            return CurXElement;
        }

        /// <summary>
        /// Fills the target-side lists. For an existing list it reads that list's fields through
        /// the server object model or the client object model. For each kept field it appends a
        /// null to TargetColumns and SourceColumns and the field type to FieldTypes, giving those
        /// three lists one slot per row. For a list still to be created, the target rows mirror the
        /// source fields, so this must run after the XML has been parsed.
        /// </summary>
        private void TargetListReadingData()
        {
            // The existing-list branch reads the real list; the else branch copies the source
            // fields.
            if (!ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated)
            {
                string TargetSiteUrl = ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl;
                ConnectionTypes TargetConnectionType = ProceedureDialog.ProceedureDialogObject.FirstSiteConnectionType;
                // SPSiteConnection opens the site in-process with the stored user token; every
                // other connection type uses a ClientContext over the site URL.
                if (TargetConnectionType == ConnectionTypes.SPSiteConnection)
                {
                    SPUserToken TargetSiteToken = ProceedureDialog.ProceedureDialogObject.CurrentFirstUserToken;
                    // Both using blocks dispose the SPSite and SPWeb as soon as the field names
                    // have been read.
                    using(SPSite TargetSite = new SPSite(TargetSiteUrl, TargetSiteToken))
                    {
                        using(SPWeb TargetWeb = TargetSite.OpenWeb())
                        {
                            // Resetting the required list here discards the XML Required flags, so
                            // stars and required checks follow the target list itself.
                            TargetListNessesaryFields = new List<string>();
                            StartTargetListFieldsInternalNames = new List<string>();
                            StartTargetListFieldsNames = new List<string>();
                            // Any exception from the lookup or enumeration propagates to the outer
                            // catch in AnalyzeAndSetData, which shows the error state.
                            SPList TargetList = TargetWeb.Lists[ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName];

                            foreach (SPField TargetField in TargetList.Fields)
                            {
                                // Keeps visible, writable fields other than ContentType and
                                // lookups, keeps Attachments regardless of those tests, and drops
                                // FileLeafRef only in document libraries. Example: a hidden
                                // Attachments field is kept, while a required Lookup field is
                                // excluded.
                                if (((!TargetField.Hidden && !TargetField.ReadOnlyField && TargetField.InternalName != "ContentType" && TargetField.Type != SPFieldType.Lookup) || TargetField.Type == SPFieldType.Attachments) &&
                                    (TargetField.InternalName != "FileLeafRef" || TargetList.BaseType != SPBaseType.DocumentLibrary))
                                {
                                    // A required field is shown as "Title*" and its plain title
                                    // recorded. Other methods strip that last character again when
                                    // comparing names.
                                    if (TargetField.Required)
                                    {
                                        StartTargetListFieldsNames.Add(TargetField.Title + "*");
                                        TargetListNessesaryFields.Add(TargetField.Title);
                                        StartTargetListFieldsInternalNames.Add(TargetField.InternalName);
                                    }
                                    else
                                    {
                                        StartTargetListFieldsNames.Add(TargetField.Title);
                                        StartTargetListFieldsInternalNames.Add(TargetField.InternalName);
                                    }
                                    // Placeholders keep TargetColumns, SourceColumns and
                                    // FieldTypes the same length as the number of rows, which
                                    // GatherDataFromGUI relies on when it writes FieldTypes[i].
                                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns.Add(null);
                                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns.Add(null);
                                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes.Add(TargetField.Type);
                                }
                            }
                        }
                    }
                }
                else //ClientOM
                {
                    // The ClientContext is disposed when the using block ends, after the fields
                    // have been copied into the lists.
                    using(ClientContext TargetSiteContext = new ClientContext(TargetSiteUrl))
                    {
                        // With the generic type only the credentials are set. Otherwise the
                        // helper's clientContext_ExecutingWebRequest handler is attached before
                        // the first query, so it runs for every request this context sends.
                        if (ProceedureDialog.ProceedureDialogObject.IsFirstSiteHasGenericType)
                        {
                            TargetSiteContext.Credentials = ProceedureDialog.ProceedureDialogObject.CurrentFirstUserCredentials;
                            // This query sends a request before anything is loaded, so a
                            // connection or credential failure throws here, before any list is
                            // touched.
                            TargetSiteContext.ExecuteQuery();
                        }
                        else
                        {
                            // The helper is built from the same URL, user name and password that
                            // are also assigned as the context credentials below.
                            MsOnlineClaims.MsOnlineClaimsHelper MyHelper = new MsOnlineClaims.MsOnlineClaimsHelper(
                                TargetSiteUrl,
                                ProceedureDialog.ProceedureDialogObject.CurrentFirstUserCredentials.UserName,
                                ProceedureDialog.ProceedureDialogObject.CurrentFirstUserCredentials.Password);
                            TargetSiteContext.ExecutingWebRequest += new EventHandler<WebRequestEventArgs>(MyHelper.clientContext_ExecutingWebRequest);
                            TargetSiteContext.Credentials = ProceedureDialog.ProceedureDialogObject.CurrentFirstUserCredentials;
                            TargetSiteContext.ExecuteQuery();
                        }

                        TargetListNessesaryFields = new List<string>();
                        StartTargetListFieldsInternalNames = new List<string>();
                        StartTargetListFieldsNames = new List<string>();
                        // GetByTitle is lazy. The two Load calls and ExecuteQuery fetch the list
                        // and its Fields collection together, and enumerating Fields before that
                        // query would throw.
                        Microsoft.SharePoint.Client.List TargetList = TargetSiteContext.Web.Lists.GetByTitle(ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName);
                        TargetSiteContext.Load(TargetList);
                        TargetSiteContext.Load(TargetList.Fields);
                        TargetSiteContext.ExecuteQuery();

                        foreach (Field TargetField in TargetList.Fields)
                        {
                            // The same filter as the server branch, expressed with the client-side
                            // FieldType and BaseType enums.
                            if (((!TargetField.Hidden && !TargetField.ReadOnlyField && TargetField.InternalName != "ContentType" && TargetField.FieldTypeKind != FieldType.Lookup) || TargetField.FieldTypeKind == FieldType.Attachments) &&
                                (TargetField.InternalName != "FileLeafRef" || TargetList.BaseType != BaseType.DocumentLibrary))
                            {
                                if (TargetField.Required)
                                {
                                    StartTargetListFieldsNames.Add(TargetField.Title + "*");
                                    TargetListNessesaryFields.Add(TargetField.Title);
                                    StartTargetListFieldsInternalNames.Add(TargetField.InternalName);
                                }
                                else
                                {
                                    StartTargetListFieldsNames.Add(TargetField.Title);
                                    StartTargetListFieldsInternalNames.Add(TargetField.InternalName);
                                }
                                ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns.Add(null);
                                ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns.Add(null);
                                // The client FieldTypeKind is mapped to SPFieldType through its
                                // name, so Enum.Parse throws for any kind that has no member of
                                // the same name.
                                ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes.Add((SPFieldType)Enum.Parse(typeof(SPFieldType), TargetField.FieldTypeKind.ToString()));
                            }
                        }
                    }
                }
            }
            else
            {
                // For a new list, TargetColumns is replaced by the source display names.
                // FieldTypes was already filled while the XML was parsed, because
                // IsNewDestinationListShouldBeCreated is true.
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns = new List<string>(StartSourceListFieldsNames);
                // Copies are taken so that appending "*" below does not alter the source names
                // shown in the source combo boxes.
                StartTargetListFieldsNames = new List<string>(StartSourceListFieldsNames);
                StartTargetListFieldsInternalNames = new List<string>(StartSourceListFieldsInternalNames);
                // Each required title gets "*" on its first matching display name. Example: source
                // titles [Title, Status] with required [Title] give target names [Title*, Status].
                for (int i = 0; i < TargetListNessesaryFields.Count; i++)
                {
                    StartTargetListFieldsNames[StartTargetListFieldsNames.IndexOf(TargetListNessesaryFields[i])] += "*";
                }
            }
        }

        /// <summary>
        /// Builds the page from scratch. It shows the loading state and headers, resets all lists,
        /// parses the XML, reads the target list, appends "Empty", creates one row per target field
        /// and auto-matches sources. It then defaults unmatched rows to "Empty", snapshots
        /// CurrentInfo and finally re-checks readiness on the dispatcher. Either failure path nulls
        /// the mapping lists and shows the Failed image.
        /// </summary>
        private void AnalyzeAndSetData()
        {
            // Cleared for the duration of the build. Both the success path and the outer catch set
            // it back to true, while the XML-parse catch returns with it still false.
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsHaveAccessToChangeRegisry = false;
            try
            {
                // Invoke is synchronous, so the panels are empty and the headers updated before
                // the lists below are rebuilt.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action
                (
                    delegate
                    {
                        ShowStatusHideContent();
                        StatusTB.Text = "Loading data...";
                        TargetColumnStackPanel_Clear();
                        SourceColumnStackPanel_Clear();
                        SampleDataColumnStackPanel.Children.Clear();
                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName == null ||
                            ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName == "")
                        {
                            TargetTextBlock.Text = "Target List: None";
                        }
                        else
                        {
                            TargetTextBlock.Text = "Target List: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName;
                        }
                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath == null ||
                            ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath == "")
                        {
                            SourceTextBlock.Text = "Source: None";
                        }
                        else
                        {
                            SourceTextBlock.Text = "Source: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath;
                        }
                    }
                ));

                // Every list starts empty, so a repeated analysis never appends to rows left over
                // from an earlier run.
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns = new List<string>();
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns = new List<string>();
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes = new List<SPFieldType>();
                StartSourceListFieldsNames = new List<string>();
                SampleDataList = new List<string>();
                StartSourceListFieldsInternalNames = new List<string>();
                StartSourceListFieldsTypes = new List<SPFieldType>();
                TargetListNessesaryFields = new List<string>();

                XElement ResultXML;
                //Try to parse xml
                try
                {
                    // Reading the whole file and every later step share one catch. A missing file,
                    // malformed XML, an absent attribute (null .Value), an unparsable Required
                    // flag or an unknown Type name all reject the file.
                    ResultXML = XElement.Parse(System.IO.File.ReadAllText(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath));

                    // The root's TypeOfOperation attribute chooses between the item layout and the
                    // document-library layout; any other value adds no source fields, leaving only
                    // "Empty".
                    var typeOfOperation = ResultXML.Attribute(XName.Get("TypeOfOperation", "")).Value;
                    // For list and discussion exports, the fields are the children of the first
                    // ListItem element.
                    if (typeOfOperation == "List" || typeOfOperation == "DiscussionBoard")
                    {
                        ResultXML = ResultXML.Element(XName.Get("ListItem", ""));
                        // Each child node is cast to XElement, so the ListItem must hold only
                        // elements; a text or comment node makes the cast throw and the file is
                        // rejected.
                        foreach (XNode CurXMLNode in ResultXML.Nodes())
                        {
                            XElement CurXMLElement = (XElement)CurXMLNode;
                            // Skips the system fields ContentTypeId, FileDirRef, FileLeafRef and
                            // ThreadIndex; every Field element must carry an InternalName
                            // attribute.
                            if(
                                CurXMLElement.Name == XName.Get("Field", "") &&
                                (CurXMLElement.Attribute(XName.Get("InternalName", "")).Value != "ContentTypeId") && 
                                (CurXMLElement.Attribute(XName.Get("InternalName", "")).Value != "FileDirRef") &&
                                (CurXMLElement.Attribute(XName.Get("InternalName", "")).Value != "FileLeafRef") &&
                                (CurXMLElement.Attribute(XName.Get("InternalName", "")).Value != "ThreadIndex"))
                            {
                                StartSourceListFieldsNames.Add(CurXMLElement.Attribute(XName.Get("Title", "")).Value);
                                StartSourceListFieldsInternalNames.Add(CurXMLElement.Attribute(XName.Get("InternalName", "")).Value);
                                // bool.Parse accepts only "true" or "false", ignoring case;
                                // anything else rejects the file.
                                if (bool.Parse(CurXMLElement.Attribute(XName.Get("Required", "")).Value)) { TargetListNessesaryFields.Add(CurXMLElement.Attribute(XName.Get("Title", "")).Value); }
                                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated)
                                {
                                    // FieldTypes is filled from the XML only for a new list; for
                                    // an existing list, TargetListReadingData fills it from the
                                    // real fields.
                                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes.Add((SPFieldType)Enum.Parse(typeof(SPFieldType), CurXMLElement.Attribute(XName.Get("Type", "")).Value));
                                }
                                StartSourceListFieldsTypes.Add((SPFieldType)Enum.Parse(typeof(SPFieldType), CurXMLElement.Attribute(XName.Get("Type", "")).Value));
                                // Value concatenates all descendant text of the Field element; it
                                // becomes the sample shown when this source is picked.
                                SampleDataList.Add(CurXMLElement.Value);
                            }
                        }
                    }
                    else if (typeOfOperation == "DocumentLibrary")
                    {
                        // Returns the first File reached through the first XFolder chain, or the
                        // root itself when neither is present.
                        XElement FilesInfo = SearchForFileXElement(ResultXML);
                        if (FilesInfo == null)
                        {
                            FilesInfo = ResultXML.Element(XName.Get("XFolder", ""));
                        }
                        if (FilesInfo != null)
                        {
                            // Elements returns only direct children named Field; nested elements
                            // are ignored.
                            foreach (XElement CurXMLElement in FilesInfo.Elements(XName.Get("Field", "")))
                            {
                                StartSourceListFieldsNames.Add(CurXMLElement.Attribute(XName.Get("Title", "")).Value);
                                StartSourceListFieldsInternalNames.Add(CurXMLElement.Attribute(XName.Get("InternalName", "")).Value);
                                if (bool.Parse(CurXMLElement.Attribute(XName.Get("Required", "")).Value)) { TargetListNessesaryFields.Add(CurXMLElement.Attribute(XName.Get("Title", "")).Value); }
                                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated)
                                {
                                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes.Add((SPFieldType)Enum.Parse(typeof(SPFieldType), CurXMLElement.Attribute(XName.Get("Type", "")).Value));
                                }
                                StartSourceListFieldsTypes.Add((SPFieldType)Enum.Parse(typeof(SPFieldType), CurXMLElement.Attribute(XName.Get("Type", "")).Value));
                                SampleDataList.Add(CurXMLElement.Value);
                            }
                        }
                    }
                }
                catch
                {
                    // The file is rejected: the mapping lists become null, Back is re-enabled and
                    // the Failed image replaces the spinner, leaving Next disabled from SetData.
                    IsSettingData = false;
                    MessageBox.Show("You have selected wrong XML File on the Authorization Config Page. Please choose another XML File.", "Wrong Data", MessageBoxButton.OK,MessageBoxImage.Hand);
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns = null;
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns = null;
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes = null;
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action
                    (
                        delegate
                        {
                            ProceedureDialog.ProceedureDialogObject.MakeBackButEnabled();
                            try
                            {
                                Uri uriResult = new Uri("icons\\Failed.png", UriKind.RelativeOrAbsolute);
                                Stream stream = Application.GetResourceStream(uriResult).Stream;
                                pictureBoxLoading.Image = new System.Drawing.Bitmap(stream);
                                pictureBoxLoading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
                                StatusTB.Text = "Error";
                            }
                            catch (Exception exc)
                            {
                                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Loading image 'Failed.png' failed with exception: '" + exc.Message + "'");
                                MessageBox.Show("Error loading image 'Failed.png'. See log file for details.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                        }));
                    return;
                }
                // Runs only after the source lists are complete, because the new-list branch
                // copies them into the target lists.
                TargetListReadingData();
                // A copy is taken, so later writes by GatherDataFromGUI into
                // CurrentInfo.FieldTypes[i] do not change the type table used for lookups.
                StartTargetListFieldsTypes = new List<SPFieldType>(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes);

                // "Empty" must be appended after every per-field list, so that its index equals
                // SampleDataList.Count and it has no sample value. It goes into both the display
                // and the internal names, as on the List page.
                StartSourceListFieldsInternalNames.Add("Empty");
                StartSourceListFieldsNames.Add("Empty");
                // Creates one row per target field: a sample TextBlock, a target ComboBox
                // preselected to its own index, and a source ComboBox with no selection.
                // DataContext -1 stores "no previous index" for the swap logic in
                // TargetColumnComboBox_SelectionChanged.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action
                (
                    delegate
                    {
                        for (int i = 0; i < StartTargetListFieldsNames.Count; i++)
                        {
                            TextBlock SampleDataTextBlock = new TextBlock();
                            SampleDataTextBlock.DataContext = -1;
                            SampleDataTextBlock.Height = 18;
                            SampleDataTextBlock.TextAlignment = TextAlignment.Center;
                            if (i == 0) { SampleDataTextBlock.Margin = new Thickness(5, 2, 5, 5); }
                            else { SampleDataTextBlock.Margin = new Thickness(5, 3, 5, 5); }
                            SampleDataColumnStackPanel.Children.Add(SampleDataTextBlock);

                            ComboBox TargetComboBox = new ComboBox();
                            TargetComboBox.DataContext = -1;
                            // All target combo boxes share one list instance as ItemsSource, so
                            // selected indexes mean the same entries in every row.
                            TargetComboBox.ItemsSource = StartTargetListFieldsNames;
                            TargetComboBox.SelectionChanged += new SelectionChangedEventHandler(TargetColumnComboBox_SelectionChanged);
                            // Setting SelectedIndex fires TargetColumnComboBox_SelectionChanged.
                            // Because DataContext is still -1 no swap happens, and because
                            // IsSettingData is true the readiness check only disables Next.
                            TargetComboBox.SelectedIndex = i;
                            TargetComboBox.Height = 23;
                            TargetComboBox.Margin = new Thickness(3, 3, 5, 0);
                            TargetColumnStackPanel.Children.Add(TargetComboBox);

                            TargetComboBox = new ComboBox();
                            TargetComboBox.DataContext = -1;
                            TargetComboBox.ItemsSource = StartSourceListFieldsNames;
                            TargetComboBox.SelectionChanged += new SelectionChangedEventHandler(SourceColumnComboBox_SelectionChanged);
                            // Starts empty; TryToMatchSourceVSTarget or the "Empty" fallback below
                            // fills it.
                            TargetComboBox.SelectedIndex = -1;
                            TargetComboBox.Height = 23;
                            TargetComboBox.Margin = new Thickness(3, 3, 5, 0);
                            SourceColumnStackPanel.Children.Add(TargetComboBox);
                        }
                    }
                ));
            }
            catch (Exception exc)
            {
                // The outer catch handles target-reading and row-building failures. It also nulls
                // the saved-config copies, so a later load cannot reuse lists from a failed run.
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString()+"\t"+DateTime.Now.ToLongTimeString()+"\t"+"There is an error in SetData method of ListAssociatesConfiguration class occured: '" + exc.Message + "'");
                IsSettingData = false;
                MessageBox.Show("There is some error occured during initialization of List Associates Configuration Page. Please contact system administrator for more information.", "Wrong Data", MessageBoxButton.OK, MessageBoxImage.Hand);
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
                
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action
                (
                    delegate
                    {
                        ProceedureDialog.ProceedureDialogObject.MakeBackButEnabled();
                        try
                        {
                            Uri uriResult = new Uri("icons\\Failed.png", UriKind.RelativeOrAbsolute);
                            Stream stream = Application.GetResourceStream(uriResult).Stream;
                            pictureBoxLoading.Image = new System.Drawing.Bitmap(stream);
                            pictureBoxLoading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
                            StatusTB.Text = "Error";
                        }
                        catch (Exception exc1)
                        {
                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Loading image 'Failed.png' failed with exception: '" + exc1.Message + "'");
                            MessageBox.Show("Error loading image 'Failed.png'. See log file for details.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                ));
                // After an error the flag is restored, and the queued check below runs with
                // IsSettingData forced true, which makes CheckIfReadyForContinue keep Next
                // disabled.
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsHaveAccessToChangeRegisry = true;
                IsSettingData = false;
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action
                (
                    () =>
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => { AutomaticallySetWidthOfColumns(); }));
                        IsSettingData = true;
                        CheckIfReadyForContinue();
                        IsSettingData = false;
                    }
                ));
                return;
            }

            // Changes are reported to the dialog for a fresh analysis, but not while a saved
            // configuration is being loaded.
            if (ProceedureDialog.ProceedureDialogObject != null && !IsDataLoading)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action
                (
                    delegate { ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(ParentControl); }
                ));
            }

            Dispatcher.Invoke(DispatcherPriority.Normal, new Action
            (
                delegate { StatusTB.Text = "Analyzing fields..."; }
            ));
            // Must run after the rows exist, since it selects items in SourceColumnStackPanel by
            // target row index.
            TryToMatchSourceVSTarget();
            // Rows left without a match get "Empty", which is the last source entry. Invoke is
            // synchronous, so each lambda reads the current value of i.
            for (int i = 0; i < StartTargetListFieldsNames.Count; i++)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (((ComboBox)SourceColumnStackPanel.Children[i]).SelectedItem == null)
                    {
                        ((ComboBox)SourceColumnStackPanel.Children[i]).SelectedIndex = StartSourceListFieldsNames.IndexOf("Empty");
                    }
                }));
            }
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsHaveAccessToChangeRegisry = true;
            // The snapshot is taken after all automatic selections, so an unchanged CurrentInfo on
            // the next SetData skips the rebuild.
            prevInfo = ProceedureDialog.ProceedureDialogObject.CurrentInfo.GetNewObjectFromThis();

            // Queued at Background priority, so it runs after pending dispatcher work. Clearing
            // IsSettingData first lets CheckIfReadyForContinue gather the final selections into
            // CurrentInfo and validate them.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action
            (
                () =>
                {
                    HideStatusShowContent();
                    // The width pass is queued at Render priority, after the content panels have
                    // been made visible.
                    Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => { AutomaticallySetWidthOfColumns(); }));
                    IsSettingData = false;
                    CheckIfReadyForContinue();
                }
            ));
        }

        /// <summary>
        /// Rebuilds rows from a saved configuration instead of reading the XML or SharePoint. The
        /// field lists come from the *_ConfigSavedInfo properties, and each row's selection comes
        /// from the saved TargetColumns and SourceColumns internal names. CheckIfSaveFileIsCorrect
        /// is the check run on these lists before this path.
        /// </summary>
        private void SetLoadedData()
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action
            (
                delegate
                {
                    TargetColumnStackPanel_Clear();
                    SourceColumnStackPanel_Clear();
                    SampleDataColumnStackPanel.Children.Clear();
                    if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName == null ||
                        ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName == "")
                    {
                        TargetTextBlock.Text = "Target List: None";
                    }
                    else
                    {
                        TargetTextBlock.Text = "Target List: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName;
                    }
                    if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath == null ||
                        ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath == "")
                    {
                        SourceTextBlock.Text = "Source: None";
                    }
                    else
                    {
                        SourceTextBlock.Text = "Source: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath;
                    }
                }
            ));

            // These are the same lists GatherDataFromGUI published, so their indexes line up
            // exactly as after an analysis.
            StartTargetListFieldsTypes = ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartListFieldsTypes_ConfigSavedInfo;
            StartTargetListFieldsNames = ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartTargetListFieldsNames_ConfigSavedInfo;
            StartSourceListFieldsNames = ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartSourceListFieldsNames_ConfigSavedInfo;
            SampleDataList = ProceedureDialog.ProceedureDialogObject.CurrentInfo.SampleDataListContent_ConfigSavedInfo;
            TargetListNessesaryFields = ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListNessesaryFields_ConfigSavedInfo;
            StartTargetListFieldsInternalNames = ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartTargetListFieldsInternalNames_ConfigSavedInfo;
            StartSourceListFieldsInternalNames = ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartSourceListFieldsInternalNames_ConfigSavedInfo;
            
            // Cleared while rows are rebuilt and set back to true once the "Empty" defaults are
            // applied.
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsHaveAccessToChangeRegisry = false;
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action
            (
                delegate
                {
                    try
                    {
                        for (int i = 0; i < StartTargetListFieldsNames.Count; i++)
                        {
                            TextBlock SampleDataTextBlock = new TextBlock();
                            SampleDataTextBlock.DataContext = -1;
                            SampleDataTextBlock.Height = 18;
                            SampleDataTextBlock.TextAlignment = TextAlignment.Center;
                            if (i == 0) { SampleDataTextBlock.Margin = new Thickness(5, 2, 5, 5); }
                            else { SampleDataTextBlock.Margin = new Thickness(5, 3, 5, 5); }
                            SampleDataColumnStackPanel.Children.Add(SampleDataTextBlock);

                            ComboBox TargetComboBox = new ComboBox();
                            // Here each combo box is added to its panel before its selection is
                            // set, so SourceColumnStackPanel.Children.IndexOf finds the row and
                            // the sample text is filled when the saved source is selected.
                            TargetColumnStackPanel.Children.Add(TargetComboBox);
                            TargetComboBox.DataContext = -1;
                            TargetComboBox.ItemsSource = StartTargetListFieldsNames;
                            TargetComboBox.SelectionChanged += new SelectionChangedEventHandler(TargetColumnComboBox_SelectionChanged);
                            // Saved targets are internal names, so the display index is found
                            // through the internal-name list. Example: saved "Title" with internal
                            // names [Title, Status] and display names [Title*, Status] selects
                            // index 0, "Title*". An unknown name gives -1, which means no
                            // selection.
                            int InternalNameIndex = StartTargetListFieldsInternalNames.IndexOf(ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns[i]);
                            TargetComboBox.SelectedIndex = InternalNameIndex;
                            TargetComboBox.Height = 23;
                            TargetComboBox.Margin = new Thickness(3, 3, 5, 0);

                            TargetComboBox = new ComboBox();
                            SourceColumnStackPanel.Children.Add(TargetComboBox);
                            TargetComboBox.DataContext = -1;
                            TargetComboBox.ItemsSource = StartSourceListFieldsNames;
                            TargetComboBox.SelectionChanged += new SelectionChangedEventHandler(SourceColumnComboBox_SelectionChanged);
                            // Saved source columns are internal names too ("Empty" is in both
                            // lists), so the display index is found the same way as for targets.
                            TargetComboBox.SelectedIndex = StartSourceListFieldsInternalNames.IndexOf(ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns[i]);
                            TargetComboBox.Height = 23;
                            TargetComboBox.Margin = new Thickness(3, 3, 5, 0);
                        }
                    }
                    catch (Exception exc)
                    {
                        // On failure the mapping lists are nulled and an error is shown, but the
                        // method continues with the steps below.
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "There is an error in SetData method of ListAssociatesConfiguration class occured: '" + exc.Message + "'");
                        IsSettingData = false;
                        MessageBox.Show("There is some error occured during initialization of List Associates Configuration Page. Please contact system administrator for more information.", "Wrong Data", MessageBoxButton.OK, MessageBoxImage.Hand);
                        ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns = null;
                        ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns = null;
                        ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes = null;
                    }
                }
            ));

            // Any row whose saved source was not found gets "Empty", so every source ComboBox has
            // a selection before data is gathered.
            for (int i = 0; i < StartTargetListFieldsNames.Count; i++)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (((ComboBox)SourceColumnStackPanel.Children[i]).SelectedItem == null)
                    {
                        ((ComboBox)SourceColumnStackPanel.Children[i]).SelectedIndex = StartSourceListFieldsNames.IndexOf("Empty");
                    }
                }));
            }
            // Snapshot of the loaded state; the next SetData with unchanged info reuses these
            // rows.
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsHaveAccessToChangeRegisry = true;
            prevInfo = ProceedureDialog.ProceedureDialogObject.CurrentInfo.GetNewObjectFromThis();

            // Cleared before the queued check, so CheckIfReadyForContinue is no longer held in its
            // "disable only" branch.
            IsSettingData = false;
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action
            (
                () =>
                {
                    HideStatusShowContent();
                    Dispatcher.BeginInvoke(
                        DispatcherPriority.Render,
                        new Action(
                            () => {
                                // During a load started by CheckIfLoadedCorrectly, IsDataLoading
                                // is cleared by a SystemIdle callback, which runs after Render
                                // work, so this width pass is skipped then.
                                if (!IsDataLoading)
                                {
                                    AutomaticallySetWidthOfColumns();
                                }
                            }));
                    // During a load IsDataLoaded is true, so the saved mapping is neither
                    // regathered nor revalidated, and Next is not enabled while IsDataLoading is
                    // still set.
                    CheckIfReadyForContinue();
                }
            ));
        }

        /// <summary>
        /// Entry point for showing the page. It disables Next and marks the build in progress. It
        /// returns early when CurrentInfo still equals the last snapshot; otherwise it rebuilds
        /// from saved settings when loading, or from the XML and target list.
        /// </summary>
        public void SetData()
        {
            // Every path below clears IsSettingData again when it finishes, directly or in a
            // queued callback.
            IsSettingData = true;
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action
            (
                delegate
                {
                    ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                }
            ));

            // The comparison uses Equals(prevInfo, true) against the snapshot taken after the last
            // build. Component_SaveLoadedSettings clears that snapshot to force the rebuild below.
            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.Equals(prevInfo, true))
            {
                IsSettingData = false;
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action
                (
                    () => 
                    {
                        HideStatusShowContent();
                        CheckIfReadyForContinue();
                    }
                ));
                return;
            }

            // IsDataLoading is set only by CheckIfLoadedCorrectly, so plain page visits always go
            // to AnalyzeAndSetData.
            if (IsDataLoading)
            {
                SetLoadedData();
            }
            else
            {
                AnalyzeAndSetData();
            }
        }

        /// <summary>
        /// Shows the loading.gif in pictureBoxLoading, hides the three panels, disables the
        /// splitters and Back, and forces the image to redraw. It touches controls directly, so
        /// callers run it on the UI thread, as the Dispatcher.Invoke in AnalyzeAndSetData does.
        /// </summary>
        public void ShowStatusHideContent()
        {
            try
            {
                Uri uriResult = new Uri("icons\\loading.gif", UriKind.RelativeOrAbsolute);
                Stream stream = Application.GetResourceStream(uriResult).Stream;
                pictureBoxLoading.Image = new System.Drawing.Bitmap(stream);
                pictureBoxLoading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            }
            catch (Exception exc)
            {
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Loading image 'loading.gif' failed with exception: '" + exc.Message + "'");
                MessageBox.Show("Error loading image 'loading.gif'. See log file for details.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            TargetColumnStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            SourceColumnStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            SampleDataColumnStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            Splitter1.IsEnabled = false;
            Splitter2.IsEnabled = false;
            Splitter3.IsEnabled = false;
            AutomaticallySetWidthOfColumns();
            StatusGrid.Visibility = System.Windows.Visibility.Visible;
            ProceedureDialog.ProceedureDialogObject.MakeBackButDisabled();
            // UpdateLayout and InvalidateVisual make the status area redraw at once, before the
            // long-running load that follows.
            LoadingImage.UpdateLayout();
            LoadingImage.InvalidateVisual();
        }

        /// <summary>
        /// Hides both the content and the status area and locks the splitters, without changing the
        /// dialog buttons.
        /// </summary>
        public void HideAll()
        {
            TargetColumnStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            SourceColumnStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            SampleDataColumnStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            StatusGrid.Visibility = System.Windows.Visibility.Collapsed;
            Splitter1.IsEnabled = false;
            Splitter2.IsEnabled = false;
            Splitter3.IsEnabled = false;
        }

        /// <summary>
        /// Reverses ShowStatusHideContent: it hides the status area, shows the three panels,
        /// unlocks the splitters and re-enables Back.
        /// </summary>
        public void HideStatusShowContent()
        {
            StatusGrid.Visibility = System.Windows.Visibility.Collapsed;
            Splitter1.IsEnabled = true;
            Splitter2.IsEnabled = true;
            Splitter3.IsEnabled = true;
            TargetColumnStackPanel.Visibility = System.Windows.Visibility.Visible;
            SourceColumnStackPanel.Visibility = System.Windows.Visibility.Visible;
            SampleDataColumnStackPanel.Visibility = System.Windows.Visibility.Visible;
            ProceedureDialog.ProceedureDialogObject.MakeBackButEnabled();
        }

        /// <summary>
        /// Measures each column's content at unlimited size to get its natural width, adding 10 for
        /// the header and padding. If the three columns fit in ActualWidth minus 80 they share it
        /// equally. If not, a narrow target column keeps its natural width and gives its spare
        /// third equally to the other two, then a narrow source column passes its surplus to the
        /// sample column.
        /// </summary>
        private void AutomaticallySetWidthOfColumns()
        {
            double TargetColumnWidth = 0;
            int i;
            for (i = 0; i < TargetColumnStackPanel.Children.Count; i++)
            {
                ((ComboBox)TargetColumnStackPanel.Children[i]).Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                TargetColumnWidth = Math.Max(TargetColumnWidth, ((ComboBox)TargetColumnStackPanel.Children[i]).DesiredSize.Width);
            }
            TargetColumnTB.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            // The header TextBlock takes part in the maximum, so a column is never narrower than
            // its title plus 10.
            TargetColumnWidth = Math.Max(TargetColumnWidth, TargetColumnTB.DesiredSize.Width) + 10;

            double SourceColumnWidth = 0;
            for (i = 0; i < SourceColumnStackPanel.Children.Count; i++)
            {
                ((ComboBox)SourceColumnStackPanel.Children[i]).Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                SourceColumnWidth = Math.Max(SourceColumnWidth, ((ComboBox)SourceColumnStackPanel.Children[i]).DesiredSize.Width);
            }
            SourceColumnTB.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

            SourceColumnWidth = Math.Max(SourceColumnWidth, SourceColumnTB.DesiredSize.Width) + 10;

            double SampleDataColumnWidth = 0;
            for (i = 0; i < SampleDataColumnStackPanel.Children.Count; i++)
            {
                ((TextBlock)SampleDataColumnStackPanel.Children[i]).Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                SampleDataColumnWidth = Math.Max(SampleDataColumnWidth, ((TextBlock)SampleDataColumnStackPanel.Children[i]).DesiredSize.Width);
            }
            SampleDataColumnTB.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

            SampleDataColumnWidth = Math.Max(SampleDataColumnWidth, SampleDataColumnTB.DesiredSize.Width) + 10;

            this.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

            // 80 is held back from the control's width; the rest is split among grid columns 0, 2
            // and 4.
            double ParentWidth = this.ActualWidth - 80;

            double StandardWidth = ParentWidth / 3;
            double CurrentSourceWidth = StandardWidth;
            double CurrentSampleDataWidth = StandardWidth;

            // Example: ParentWidth 600 gives thirds of 200, with natural widths target 150, source
            // 300 and sample 400 (sum 850). The target keeps 150, and source and sample each grow
            // to 225; source 225 is below 300, so it stays 225.
            if (TargetColumnWidth + SourceColumnWidth + SampleDataColumnWidth > ParentWidth)
            {
                // Only a target column narrower than a third is shrunk; a wider one keeps the full
                // third.
                if (StandardWidth > TargetColumnWidth)
                {
                    CurrentSourceWidth = CurrentSourceWidth + (StandardWidth - TargetColumnWidth) / 2;
                    CurrentSampleDataWidth = CurrentSampleDataWidth + (StandardWidth - TargetColumnWidth) / 2;
                    StandardWidth = TargetColumnWidth;
                }

                // Example: with source natural 180 and current 225, source shrinks to 180 and the
                // sample column grows by 45, from 225 to 270.
                if (CurrentSourceWidth > SourceColumnWidth)
                {
                    CurrentSampleDataWidth += CurrentSourceWidth - SourceColumnWidth;
                    CurrentSourceWidth = SourceColumnWidth;
                }

                MappingGrid.ColumnDefinitions[0].Width = new GridLength(StandardWidth);
                MappingGrid.ColumnDefinitions[2].Width = new GridLength(CurrentSourceWidth);
                MappingGrid.ColumnDefinitions[4].Width = new GridLength(CurrentSampleDataWidth);
            }
            else
            {
                // When everything fits, the three content columns are reset to equal thirds,
                // whatever earlier splitter drags set.
                StandardWidth = ParentWidth / 3;
                CurrentSourceWidth = StandardWidth;
                CurrentSampleDataWidth = StandardWidth;

                MappingGrid.ColumnDefinitions[0].Width = new GridLength(StandardWidth);
                MappingGrid.ColumnDefinitions[2].Width = new GridLength(CurrentSourceWidth);
                MappingGrid.ColumnDefinitions[4].Width = new GridLength(CurrentSampleDataWidth);
            }
        }

        /// <summary>
        /// Detaches the handler from every target combo box before removing them. A new delegate
        /// for the same method and instance compares equal, so the -= removes the earlier
        /// subscription.
        /// </summary>
        private void TargetColumnStackPanel_Clear()
        {
            foreach (ComboBox TargetColumn in TargetColumnStackPanel.Children)
            {
                // Once detached, a removed combo box no longer calls
                // TargetColumnComboBox_SelectionChanged, so its later events cannot reach the
                // rebuilt rows.
                TargetColumn.SelectionChanged -= new SelectionChangedEventHandler(TargetColumnComboBox_SelectionChanged);
            }
            TargetColumnStackPanel.Children.Clear();
        }

        /// <summary>
        /// Empties the source column panel; both build paths call it straight after
        /// TargetColumnStackPanel_Clear.
        /// </summary>
        private void SourceColumnStackPanel_Clear()
        {
            foreach (ComboBox TargetColumn in TargetColumnStackPanel.Children)
            {
                TargetColumn.SelectionChanged -= new SelectionChangedEventHandler(SourceColumnComboBox_SelectionChanged);
            }
            SourceColumnStackPanel.Children.Clear();
        }

        /// <summary>
        /// Preselects a source for target rows in three passes over the source fields. The first
        /// pass matches internal names, the second display titles (also a required title against
        /// its starred target name), and the third compatible field types for target rows still
        /// free. A source matched in the first two passes is marked and skipped later; "Empty" is
        /// never matched.
        /// </summary>
        private void TryToMatchSourceVSTarget()
        {
            // Flags per target row and per source field; only the third pass consults the target
            // flags before assigning.
            List<bool> IsTargetColumnAdded = new List<bool>();
            List<bool> IsSourceColumnAdded = new List<bool>();
            for (int i = 0; i < StartTargetListFieldsNames.Count; i++) { IsTargetColumnAdded.Add(false); }
            for (int i = 0; i < StartSourceListFieldsNames.Count; i++) { IsSourceColumnAdded.Add(false); }

            for (int i = 0; i < StartSourceListFieldsNames.Count; i++)
            {
                if (!IsSourceColumnAdded[i] && StartSourceListFieldsNames[i] != "Empty")
                {
                    for (int j = 0; j < StartTargetListFieldsNames.Count; j++)
                    {
                        // The internal name is found through IndexOf of the display name, which is
                        // j itself when display names are unique; with duplicates, the first
                        // entry's internal name is used. Example: source internal "Status" equal
                        // to target internal "Status" at row 3 selects source i in row 3.
                        if (StartTargetListFieldsInternalNames[StartTargetListFieldsNames.IndexOf(StartTargetListFieldsNames[j])] ==
                            StartSourceListFieldsInternalNames[StartSourceListFieldsNames.IndexOf(StartSourceListFieldsNames[i])])
                        {
                            // Invoke is synchronous, so i and j captured by the delegate still
                            // hold the current values when it runs.
                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action
                                (
                                    delegate
                                    {
                                        ((ComboBox)SourceColumnStackPanel.Children[j]).SelectedIndex = i;
                                    }
                                ));
                            IsTargetColumnAdded[j] = true;
                            IsSourceColumnAdded[i] = true;
                            break;
                        }
                    }
                }
            }

            for (int i = 0; i < StartSourceListFieldsNames.Count; i++)
            {
                if (!IsSourceColumnAdded[i] && StartSourceListFieldsNames[i] != "Empty")
                {
                    for (int j = 0; j < StartTargetListFieldsNames.Count; j++)
                    {
                        // Example: source "Title" listed as required matches target "Title*",
                        // because Remove(Length - 1) drops the final "*". Non-required titles
                        // match only exactly.
                        if (StartSourceListFieldsNames[i] == StartTargetListFieldsNames[j] ||
                            (TargetListNessesaryFields.IndexOf(StartSourceListFieldsNames[i]) >= 0 && StartSourceListFieldsNames[i] == StartTargetListFieldsNames[j].Remove(StartTargetListFieldsNames[j].Length - 1)))
                        {
                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action
                                (
                                    delegate
                                    {
                                        ((ComboBox)SourceColumnStackPanel.Children[j]).SelectedIndex = i;
                                    }
                                ));
                            IsTargetColumnAdded[j] = true;
                            IsSourceColumnAdded[i] = true;
                            break;
                        }
                    }
                }
            }

            for (int i = 0; i < StartSourceListFieldsNames.Count; i++)
            {
                if (!IsSourceColumnAdded[i] && StartSourceListFieldsNames[i] != "Empty")
                {
                    // The type comes from the parallel StartSourceListFieldsTypes entry of the
                    // first source with this display name.
                    SPFieldType Type = StartSourceListFieldsTypes[StartSourceListFieldsNames.IndexOf(StartSourceListFieldsNames[i])];
                    for (int j = 0; j < StartTargetListFieldsNames.Count; j++)
                    {
                        // The rule is the same type, or a Text source against a Note target, so
                        // plain text may go into multi-line fields.
                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes[j] == Type ||
                            (Type == SPFieldType.Text &&
                            (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes[j] == SPFieldType.Text || ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes[j] == SPFieldType.Note)))
                        {
                            // Only rows untouched by earlier passes are filled, and break takes
                            // the first free compatible row, so each source fills at most one row
                            // here.
                            if (!IsTargetColumnAdded[j])
                            {
                                // SystemIdle priority only orders this call behind other queued
                                // work; Invoke still waits until the selection is applied.
                                Dispatcher.Invoke(DispatcherPriority.SystemIdle, new Action
                                    (
                                        delegate
                                        {
                                            ((ComboBox)SourceColumnStackPanel.Children[j]).SelectedIndex = i;
                                        }
                                    ));
                                IsTargetColumnAdded[j] = true;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps target choices unique by swapping them. DataContext holds the combo box's previous
        /// index, and when another row already has the new index, that row gets the previous one.
        /// Example: rows 0 and 1 hold 0 and 1; choosing 1 in row 0 sets row 1 to 0, whose nested
        /// event finds no other row on 0.
        /// </summary>
        private void TargetColumnComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        { 
            if(!IsDataLoading) IsDataLoaded = false;
            if (((ComboBox)sender).SelectedItem != null)
            {
                // Previous index -1 (a freshly created row) means no swap, so initial selections
                // during building never move other rows.
                int PreviousSelectedIndex = (int)((ComboBox)sender).DataContext;
                if (PreviousSelectedIndex >= 0)
                {
                    for (int i = 0; i < TargetColumnStackPanel.Children.Count; i++)
                    {
                        // The sender itself is skipped, since it always holds the new index.
                        if (TargetColumnStackPanel.Children[i] == sender) continue;
                        if (((ComboBox)TargetColumnStackPanel.Children[i]).SelectedIndex == ((ComboBox)sender).SelectedIndex)
                        {
                            ((ComboBox)TargetColumnStackPanel.Children[i]).SelectedIndex = PreviousSelectedIndex;
                        }
                    }
                }
            }
            
            ((ComboBox)sender).DataContext = ((ComboBox)sender).SelectedIndex;

            // The stored index is updated before reporting, so a nested event raised by the swap
            // sees the right previous value.
            if (ProceedureDialog.ProceedureDialogObject != null && !IsDataLoading) ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(ParentControl);
            CheckIfReadyForContinue();
        }

        /// <summary>
        /// Shows the sample value of the chosen source in the same row, then reports the change and
        /// re-checks readiness. Source choices are not kept unique, so one source may feed several
        /// target rows.
        /// </summary>
        private void SourceColumnComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsDataLoading) IsDataLoaded = false;
            // The row is the combo box's position in the panel. It is -1 when the combo box is not
            // in the panel yet, and then no sample text is written.
            int Index = SourceColumnStackPanel.Children.IndexOf((System.Windows.UIElement)sender);
            if (Index >= 0)
            {
                if (
                    ((ComboBox)sender).SelectedItem != null &&
                    ((ComboBox)sender).SelectedItem.ToString() != "Empty" 
                    )
                {
                    // "Empty" sits at index SampleDataList.Count, so it falls into the blank-text
                    // branch just like a null selection.
                    if(((ComboBox)sender).SelectedIndex < SampleDataList.Count)
                    {
                        ((TextBlock)SampleDataColumnStackPanel.Children[Index]).Text = SampleDataList[((ComboBox)sender).SelectedIndex];
                    }
                    else
                    {
                        ((TextBlock)SampleDataColumnStackPanel.Children[Index]).Text = "";
                    }
                }
                else
                {
                    ((TextBlock)SampleDataColumnStackPanel.Children[Index]).Text = "";
                }
            }
            if (ProceedureDialog.ProceedureDialogObject != null && !IsDataLoading) ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(ParentControl);
            CheckIfReadyForContinue();
        }

        /// <summary>
        /// Validates the gathered mapping of internal names. Both lists must be non-null and of
        /// equal length, and there must be exactly one entry per target field. Each target entry
        /// must match a different known target internal name, every source entry must be a known
        /// source internal name, and every required target row must have a source other than
        /// "Empty".
        /// </summary>
        private bool CheckIfDataWasSetCorrectly(List<string> RealTargetListFieldsNames, List<string> RealSourceListFieldsNames)
        {
            if (RealTargetListFieldsNames == null ||
                RealSourceListFieldsNames == null ||
                RealTargetListFieldsNames.Count != RealSourceListFieldsNames.Count)
            {
                return false;
            }

            // The count must equal the number of target fields, so a row marked "Invalid Field
            // Name" can only pass if the name check below matches it.
            if (StartTargetListFieldsInternalNames.Count != RealTargetListFieldsNames.Count)
            {
                return false;
            }

            // Multiset matching: each known name removes one occurrence from the copy. The loop
            // runs exactly Count times, because every iteration either removes the head or
            // returns. Example: known [Title, Status] with real [Status, Title] passes, while real
            // [Title, Title] fails on Status.
            List<string> tmpListTarget = new List<string>(StartTargetListFieldsInternalNames);
            List<string> tmpListTarget2 = new List<string>(RealTargetListFieldsNames);
            for (int i = 0; i < StartTargetListFieldsInternalNames.Count; i++)
            {
                if (tmpListTarget2.IndexOf(tmpListTarget[0]) != -1)
                {
                    tmpListTarget2.RemoveAt(tmpListTarget2.IndexOf(tmpListTarget[0]));
                    tmpListTarget.RemoveAt(0);
                    continue;
                }
                // A second try drops the last character of the known name, so an entry that lacks
                // a trailing character still counts.
                if (tmpListTarget2.IndexOf(tmpListTarget[0].Remove(tmpListTarget[0].Length - 1)) != -1)
                {
                    tmpListTarget2.RemoveAt(tmpListTarget2.IndexOf(tmpListTarget[0].Remove(tmpListTarget[0].Length - 1)));
                    tmpListTarget.RemoveAt(0);
                    continue;
                }
                return false;
            }

            // Every occurrence of each known source internal name is removed. Whatever stays is
            // unknown; "Empty" is among the internal names, so a row left "Empty" passes here.
            List<string> tmpListSource = new List<string>(StartSourceListFieldsInternalNames);
            List<string> tmpListSource2 = new List<string>(RealSourceListFieldsNames);
            // Each known source name, including "Empty", removes all of its occurrences, so
            // duplicated sources are accepted.
            for(int i = 0; i < tmpListSource.Count;i++)
            {
                while (tmpListSource2.IndexOf(tmpListSource[i])>=0)
                {
                    tmpListSource2.RemoveAt(tmpListSource2.IndexOf(tmpListSource[i]));
                }
            }
            if (tmpListSource2.Count > 0) return false;

            // Example: required "Title" whose display name "Title*" is at index 0 with internal
            // name "Title", and gathered targets [Status, Title] with sources [Status, Empty]. Row
            // 1 is found, its source is "Empty", so the check fails.
            for (int i = 0; i < TargetListNessesaryFields.Count; i++)
            {
                int IndexOfCurrentFieldInRealTarget = -1;
                for (int j = 0; j < RealTargetListFieldsNames.Count; j++)
                {
                    // The starred display name is resolved to its internal name, which is then
                    // searched in the gathered target list; the value is the same on every pass of
                    // the inner loop.
                    int IndexOfStartTargetListToGetInternalName = StartTargetListFieldsNames.IndexOf(TargetListNessesaryFields[i] + "*");
                    if (RealTargetListFieldsNames[j] == StartTargetListFieldsInternalNames[IndexOfStartTargetListToGetInternalName] ||
                        RealTargetListFieldsNames[j].Remove(RealTargetListFieldsNames[j].Length - 1) == StartTargetListFieldsInternalNames[IndexOfStartTargetListToGetInternalName])
                    {
                        IndexOfCurrentFieldInRealTarget = j;
                        break;
                    }
                }
                // A required field absent from the gathered targets also fails the check.
                if (IndexOfCurrentFieldInRealTarget < 0 || (IndexOfCurrentFieldInRealTarget >= 0 && RealSourceListFieldsNames[IndexOfCurrentFieldInRealTarget] == "Empty")) { return false; }
            }

            return true;
        }

        /// <summary>
        /// Copies the UI selections into CurrentInfo. Targets and sources are stored as internal
        /// names and FieldTypes[i] gets the type of the chosen target, so FieldTypes must already
        /// hold one entry per row. The working lists are then published into the *_ConfigSavedInfo
        /// properties, which SetLoadedData and CheckIfSaveFileIsCorrect later read.
        /// </summary>
        private void GatherDataFromGUI()
        {
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns = new List<string>();
            // Rows are read in panel order, so index i in TargetColumns, SourceColumns and
            // FieldTypes always refers to the same row.
            for (int i = 0; i < TargetColumnStackPanel.Children.Count; i++)
            {
                string TargetListColName = (string)((ComboBox)TargetColumnStackPanel.Children[i]).SelectedItem;
                if (TargetListColName != null)
                {
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes[i] = StartTargetListFieldsTypes[StartTargetListFieldsNames.IndexOf(TargetListColName)];
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns.Add(StartTargetListFieldsInternalNames[StartTargetListFieldsNames.IndexOf(TargetListColName)]);
                }
                else
                {
                    // An unselected target is stored under a name that matches no known internal
                    // name, together with SPFieldType.Error.
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns.Add("Invalid Field Name");
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes[i] = SPFieldType.Error;
                }
            }

            // Every source row needs a selection, because a null display name is not found in the
            // list. The "Empty" defaults applied after each build provide that selection.
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns = new List<string>();
            for (int i = 0; i < SourceColumnStackPanel.Children.Count; i++)
            {
                string SourceListColName = (string)((ComboBox)SourceColumnStackPanel.Children[i]).SelectedItem;
                // "Empty" is stored unchanged, and it is also an entry in the source internal-name
                // list.
                if (SourceListColName == "Empty")
                {
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns.Add(SourceListColName);
                }
                else
                {
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns.Add(StartSourceListFieldsInternalNames[StartSourceListFieldsNames.IndexOf(SourceListColName)]);
                }
            }
            // The working lists are assigned to the saved slots, so a later SetLoadedData rebuilds
            // rows from them.
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartTargetListFieldsNames_ConfigSavedInfo = StartTargetListFieldsNames;
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartSourceListFieldsNames_ConfigSavedInfo = StartSourceListFieldsNames;
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.SampleDataListContent_ConfigSavedInfo = SampleDataList;
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartListFieldsTypes_ConfigSavedInfo = StartTargetListFieldsTypes;
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListNessesaryFields_ConfigSavedInfo = TargetListNessesaryFields;
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartTargetListFieldsInternalNames_ConfigSavedInfo = StartTargetListFieldsInternalNames;
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartSourceListFieldsInternalNames_ConfigSavedInfo = StartSourceListFieldsInternalNames;
        }

        /// <summary>
        /// Checks the consistency of a loaded configuration before it is shown. Target, source and
        /// type lists must have equal counts, and the saved source names must number exactly one
        /// more than the samples. Each target and source entry must be a saved internal name. Only
        /// the first failing check is logged and shown.
        /// </summary>
        private bool CheckIfSaveFileIsCorrect()
        {
            InfoForShare CurInfo = ProceedureDialog.ProceedureDialogObject.CurrentInfo;
            if (CurInfo.TargetColumns.Count != CurInfo.SourceColumns.Count)
            {
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Invalid input file: Number of target columns differs from number of source columns");
                MessageBox.Show("Invalid input file: Number of target columns differs from number of source columns", "Loading error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            if (CurInfo.TargetColumns.Count != CurInfo.FieldTypes.Count)
            {
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Invalid input file: Number of target columns differs from number of field types elements");
                MessageBox.Show("Invalid input file: Number of target columns differs from number of field types elements", "Loading error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            // The extra entry is the appended "Empty". Example: three source fields give four
            // names and three samples.
            if (CurInfo.StartSourceListFieldsNames_ConfigSavedInfo.Count != CurInfo.SampleDataListContent_ConfigSavedInfo.Count + 1)
            {
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Invalid input file: Number of source columns differs from number of sample data elements");
                MessageBox.Show("Invalid input file: Number of source columns differs from number of sample data elements", "Loading error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            // Each saved target must be one of the saved target internal names, for example
            // "Title" rather than "Title*".
            for (int i = 0; i < CurInfo.TargetColumns.Count; i++)
            {
                if (CurInfo.StartTargetListFieldsInternalNames_ConfigSavedInfo.IndexOf(CurInfo.TargetColumns[i]) < 0)
                {
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Invalid input file: One or more target columns has invalid type");
                    MessageBox.Show("Invalid input file: One or more target columns has invalid type", "Loading error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
            }
            // Saved source columns are internal names, as GatherDataFromGUI stores them.
            for (int i = 0; i < CurInfo.SourceColumns.Count; i++)
            {
                if (CurInfo.StartSourceListFieldsInternalNames_ConfigSavedInfo.IndexOf(CurInfo.SourceColumns[i]) < 0)
                {
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Invalid input file: One or more source columns has invalid type");
                    MessageBox.Show("Invalid input file: One or more source columns has invalid type", "Loading error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Loads a saved configuration into the page. If it fails CheckIfSaveFileIsCorrect, the
        /// page is made visible with the Failed status and panels hidden, and false is returned.
        /// Otherwise it sets IsDataLoaded and IsDataLoading, and on the dispatcher clears the
        /// snapshot and calls SetData, which takes the SetLoadedData path. It returns false only if
        /// that block throws.
        /// </summary>
        public bool CheckIfLoadedCorrectly()
        {
            // Component_SaveLoadedSettings also runs in the failure branch, so a later visit to
            // the page rebuilds it.
            if(!CheckIfSaveFileIsCorrect())
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    Component_SaveLoadedSettings();
                    ParentControl.SetXMLAssocConfigVisibile();
                    try
                    {
                        Uri uriResult = new Uri("icons\\Failed.png", UriKind.RelativeOrAbsolute);
                        Stream stream = Application.GetResourceStream(uriResult).Stream;
                        pictureBoxLoading.Image = new System.Drawing.Bitmap(stream);
                        pictureBoxLoading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
                        StatusTB.Text = "Error";
                    }
                    catch (Exception exc)
                    {
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Loading image 'Failed.png' failed with exception: '" + exc.Message + "'");
                        MessageBox.Show("Error loading image 'Failed.png'. See log file for details.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    TargetColumnStackPanel.Visibility = System.Windows.Visibility.Collapsed;
                    SourceColumnStackPanel.Visibility = System.Windows.Visibility.Collapsed;
                    SampleDataColumnStackPanel.Visibility = System.Windows.Visibility.Collapsed;
                    Splitter1.IsEnabled = false;
                    Splitter2.IsEnabled = false;
                    Splitter3.IsEnabled = false;
                    StatusGrid.Visibility = System.Windows.Visibility.Visible;
                    LoadingImage.UpdateLayout();
                    LoadingImage.InvalidateVisual();
                }));
                return false;
            }

            // Both flags are set before SetData, so the selection events fired while rows are
            // rebuilt neither gather, validate nor report changes.
            IsDataLoaded = true;
            IsDataLoading = true;
            // This local, not the locked property of the same name, is what the callback sets and
            // the method returns; Invoke is synchronous, so the value is final by then.
            bool CheckIfLoadedCorrectlyResult = true;
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        HideStatusShowContent();
                        Component_SaveLoadedSettings();
                        ParentControl.SetXMLAssocConfigVisibile();
                        SetData();
                        // IsDataLoading is cleared only at SystemIdle, after pending layout and
                        // input work, so events still queued from the rebuild are still treated as
                        // part of the load.
                        Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new Action(() =>
                        {
                            IsDataLoading = false;
                        }));
                    }
                    catch (Exception exc)
                    {
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Loading ListAssociates Data failed with exception: '" + exc.Message + "'");
                        MessageBox.Show("There are some errors occured while loading lists association data. Please check your save File or contact system administrator. " +
                                                    "Also you can refresh lists association information", "Loading error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        CheckIfLoadedCorrectlyResult = false;
                    }
                }
            ));
            return CheckIfLoadedCorrectlyResult;
        }

        /// <summary>
        /// Decides the state of Next. While a build is in progress Next is disabled. When the
        /// control is in the tree, the selections are gathered and validated unless a loaded
        /// configuration is still untouched. Next is then enabled unless a load is still in
        /// progress.
        /// </summary>
        public void CheckIfReadyForContinue()
        {
            // This is the branch that keeps the events raised while rows are built from gathering
            // incomplete data.
            if (IsSettingData)
            {
                ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                return;
            }
            // Does nothing while the control has no parent, so Next is left as it was.
            if (this.Parent != null)
            {
                if(!IsDataLoaded)
                {
                    GatherDataFromGUI();
                }

                // After a successful load, the mapping accepted by CheckIfSaveFileIsCorrect is
                // kept as is, without regathering, until the user changes a selection.
                if (!IsDataLoaded && !CheckIfDataWasSetCorrectly(ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns, ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns))
                {
                    ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                    return;
                }
                else
                {
                    // While a load is in progress Next is neither enabled nor disabled here.
                    if(!IsDataLoading)
                    {
                        ProceedureDialog.ProceedureDialogObject.MakeNextButEnabled();
                    }
                }
            }
        }

        /// <summary>
        /// Clears the snapshot, so the next SetData cannot match it and rebuilds the rows.
        /// </summary>
        public void Component_SaveLoadedSettings()
        {
            prevInfo = null;
        }

        /// <summary>
        /// On a splitter double-click, sizes the column to the splitter's left to its widest
        /// content, headers included, with a floor of 2 and no padding. A splitter in column 3
        /// resizes column 2 to fit the source combo boxes.
        /// </summary>
        private void GridSplitter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
                int TargetedColumn = Grid.GetColumn((GridSplitter)sender);
                double MaxElementWidth = 2;
                // Only columns 0, 2 and 4 are measured; any other column number skips every case
                // and is set to width 2.
                switch (TargetedColumn - 1)
                {
                    case 0:
                        {
                            for (int i = 0; i < TargetColumnStackPanel.Children.Count; i++)
                            {
                                ((ComboBox)TargetColumnStackPanel.Children[i]).Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                                MaxElementWidth = Math.Max(MaxElementWidth, ((ComboBox)TargetColumnStackPanel.Children[i]).DesiredSize.Width);
                            }
                            TargetColumnTB.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                            MaxElementWidth = Math.Max(MaxElementWidth, TargetColumnTB.DesiredSize.Width);
                            break;
                        }
                    case 2:
                        {
                            for (int i = 0; i < SourceColumnStackPanel.Children.Count; i++)
                            {
                                ((ComboBox)SourceColumnStackPanel.Children[i]).Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                                MaxElementWidth = Math.Max(MaxElementWidth, ((ComboBox)SourceColumnStackPanel.Children[i]).DesiredSize.Width);
                            }
                            SourceColumnTB.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                            MaxElementWidth = Math.Max(MaxElementWidth, SourceColumnTB.DesiredSize.Width);
                            break;
                        }
                    case 4:
                        {
                            for (int i = 0; i < SampleDataColumnStackPanel.Children.Count; i++)
                            {
                                ((TextBlock)SampleDataColumnStackPanel.Children[i]).Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                                MaxElementWidth = Math.Max(MaxElementWidth, ((TextBlock)SampleDataColumnStackPanel.Children[i]).DesiredSize.Width);
                            }
                            SampleDataColumnTB.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                            MaxElementWidth = Math.Max(MaxElementWidth, SampleDataColumnTB.DesiredSize.Width);
                            break;
                        }
                }
                // This assigns a fixed pixel width, which stays until the next automatic width
                // pass or another double-click.
                MappingGrid.ColumnDefinitions[TargetedColumn - 1].Width = new GridLength(MaxElementWidth);
        }
    }
}
