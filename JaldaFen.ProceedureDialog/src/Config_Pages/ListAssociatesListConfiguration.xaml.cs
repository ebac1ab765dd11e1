using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client;
using System.DirectoryServices.AccountManagement;
using System.Windows.Threading;
using JaldaFen.ProceedureDialog.MsOnlineClaims;


//
//  UserControl for Mapping Fields
//

namespace JaldaFen.ProceedureDialog.Config_Pages
{
    public partial class ListAssociatesListConfiguration : UserControl
    {
        /// <summary>
        /// Backing field for the property below; it is read and written only while holding
        /// CheckIfLoadedCorrectlyResult_Locker.
        /// </summary>
        private bool _CheckIfLoadedCorrectlyResult;
        /// <summary>
        /// Wraps each get and set in a lock, so a value written on one thread is read consistently
        /// on another.
        /// </summary>
        private bool CheckIfLoadedCorrectlyResult
        {
            get
            {
                bool res;
                lock (CheckIfLoadedCorrectlyResult_Locker)
                {
                    res = _CheckIfLoadedCorrectlyResult;
                }
                return res;
            }
            set
            {
                lock (CheckIfLoadedCorrectlyResult_Locker)
                {
                    _CheckIfLoadedCorrectlyResult = value;
                }
            }
        }
        /// <summary>
        /// Per-instance lock object, so separate instances of this control do not block each other;
        /// it is initialized before any code can reach the property.
        /// </summary>
        private object CheckIfLoadedCorrectlyResult_Locker = new object();
         //***********************************************
        private List<string> StartTargetListFieldsNames;
        /// <summary>
        /// Display titles of the readable source fields in the order they were read, with "Empty"
        /// appended last by AnalyzeAndSetData; index j pairs with
        /// StartSourceListFieldsInternalNames[j] and with SampleDataList[j].
        /// </summary>
        private List<string> StartSourceListFieldsNames;
        /// <summary>
        /// Internal names parallel to StartTargetListFieldsNames; GatherDataFromGUI translates a
        /// selected display title into the entry at the same index.
        /// </summary>
        private List<string> StartTargetListFieldsInternalNames;
        private List<string> StartSourceListFieldsInternalNames;
        /// <summary>
        /// One field type per target entry, in StartTargetListFieldsNames order; it is kept apart
        /// from CurrentInfo.FieldTypes, which GatherDataFromGUI rewrites by row.
        /// </summary>
        private List<SPFieldType> StartListFieldsTypes;
        /// <summary>
        /// One sample value per source field before "Empty" was appended, so it holds one entry
        /// fewer than StartSourceListFieldsNames; CheckIfSaveFileIsCorrect enforces that difference
        /// of one.
        /// </summary>
        private List<string> SampleDataList;
        /// <summary>
        /// Titles of required target fields without the "*" suffix; CheckIfDataWasSetCorrectly
        /// appends "*" to find them among the display titles.
        /// </summary>
        private List<string> TargetListNessesaryFields;

        /// <summary>
        /// Copy of CurrentInfo taken after a successful fill; SetData compares CurrentInfo against
        /// it to decide whether the existing table can be shown again without rebuilding.
        /// </summary>
        private InfoForShare prevInfo;

        /// <summary>
        /// While true, CheckIfReadyForContinue only disables Next and does not gather or validate,
        /// so the half-built table is never read.
        /// </summary>
        private bool IsSettingData;
        /// <summary>
        /// Set when a saved configuration passed CheckIfSaveFileIsCorrect; while true,
        /// CheckIfReadyForContinue skips gathering and validation, and any selection change made
        /// outside loading clears it.
        /// </summary>
        private bool IsDataLoaded;
        /// <summary>
        /// True while a saved configuration is being restored: SetData takes the SetLoadedData
        /// path, changes are not reported to the dialog and Next is not enabled.
        /// </summary>
        private bool IsDataLoading;
        // Parent Control for synchronization with its containing class
        public ListAssociatesConfiguration ParentControl;
        //***********************************************
        public ListAssociatesListConfiguration() 
        {
            // The animated loading image is loaded once here; a failure is logged and shown to the
            // user but construction continues.
            InitializeComponent();
            try
            {
                // A relative Uri is resolved by Application.GetResourceStream against the
                // application's resources.
                Uri resourceLocater = new Uri("icons\\loading.gif", System.UriKind.RelativeOrAbsolute);
                System.IO.Stream resourcestream = System.Windows.Application.GetResourceStream(resourceLocater).Stream;

                // pictureBoxLoading is a Windows Forms PictureBox, so it takes a
                // System.Drawing.Bitmap and not a WPF image source.
                pictureBoxLoading.Image = new System.Drawing.Bitmap(resourcestream);
                pictureBoxLoading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            }
            catch (Exception e)
            {
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Loading image 'loading.gif' failed with exception: '" + e.Message + "'");
                System.Windows.MessageBox.Show("Error loading image 'loading.gif'. See log file for details.", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }
        /// <summary>
        /// Fills StartSourceListFieldsNames, StartSourceListFieldsInternalNames and SampleDataList
        /// from the source list; in new-list mode it also appends to CurrentInfo.FieldTypes and
        /// TargetListNessesaryFields, so both must already exist when this runs.
        /// </summary>
        private void SourceListReadingData()
        {
            // In import mode the source is the second site and the target is the first; otherwise
            // the roles are reversed, and TargetListReadingData mirrors this choice.
            string RequiredSiteUrl = ((ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation == true) ? ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl : ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl);
            ConnectionTypes RequiredConnectionType = (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation == true) ? ProceedureDialog.ProceedureDialogObject.SecondSiteConnectionType : ProceedureDialog.ProceedureDialogObject.FirstSiteConnectionType;


            // SPSiteConnection uses the server object model with a user token. Every other
            // connection type goes through the client object model.
            if (RequiredConnectionType == ConnectionTypes.SPSiteConnection)
            {
                // The user token follows the same site rule as the URL above.
                SPUserToken RequiredUserToken = (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation == true) ? ProceedureDialog.ProceedureDialogObject.CurrentSecondUserToken : ProceedureDialog.ProceedureDialogObject.CurrentFirstUserToken;

                // SPSite and SPWeb are disposed by the using blocks even if a lookup throws.
                using (SPSite CurrentSite = new SPSite(RequiredSiteUrl, RequiredUserToken))
                {
                    using (SPWeb CurrentWeb = CurrentSite.OpenWeb())
                    {
                        // The three lists are recreated, so any earlier read is discarded and
                        // their indexes stay in step.
                        StartSourceListFieldsNames = new List<string>();
                        StartSourceListFieldsInternalNames = new List<string>();
                        SampleDataList = new List<string>();

                        // Lists are looked up by title; a missing title throws and ends up in
                        // AnalyzeAndSetData's catch.
                        SPList SourceList = CurrentWeb.Lists[ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName];

                        foreach (SPField field in SourceList.Fields)
                        {
                            // && binds tighter than ||, so an Attachments field passes even when
                            // hidden or read-only, while every other field must be visible,
                            // writable, not ContentType and not a Lookup.
                            if (field.Hidden == false && field.ReadOnlyField == false && field.InternalName != "ContentType" && field.Type != SPFieldType.Lookup || field.Type == SPFieldType.Attachments)
                                if (field.InternalName != "FileLeafRef" || SourceList.BaseType != SPBaseType.DocumentLibrary)
                                {
                                    StartSourceListFieldsNames.Add(field.Title);
                                    StartSourceListFieldsInternalNames.Add(field.InternalName);
                                    


                            

                                    // For a list that is still to be created, the source field
                                    // types become the target types and required source fields
                                    // become required target fields.
                                    if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated == true)
                                    {
                                        ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes.Add(field.Type);

                                        if (field.Required)
                                            TargetListNessesaryFields.Add(field.Title);
                                    }

                                    // Sample comes from the first list item. A missing item gives
                                    // an empty sample instead of failing the page, as on the
                                    // client model.
                                    object DataValue;
                                    try
                                    {
                                        // Items[0] is the first list item; on an empty list the
                                        // indexer throws and the catch below turns that into an
                                        // empty sample.
                                        DataValue = CurrentWeb.Lists[ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName].Items[0][field.Title];
                                    }
                                    catch
                                    {
                                        DataValue = null;
                                    }
                                    
                                    // A sample is added for every field that passed the filters,
                                    // keeping SampleDataList the same length as the source name
                                    // lists.
                                    if (DataValue != null)
                                        SampleDataList.Add(DataValue.ToString());
                                    else
                                        SampleDataList.Add("");
                                }
                        }
                    }
                }
            }
            else // CSOM
            {
                // Chooses between plain network credentials and the MsOnline claims helper, using
                // the same site rule as the URL.
                bool IsHavingGenericType = (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation == true) ? ProceedureDialog.ProceedureDialogObject.IsSecondSiteHasGenericType : ProceedureDialog.ProceedureDialogObject.IsFirstSiteHasGenericType;

                NetworkCredential RequiredUserCredentials = (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation == true) ? ProceedureDialog.ProceedureDialogObject.CurrentSecondUserCredentials : ProceedureDialog.ProceedureDialogObject.CurrentFirstUserCredentials;

                // The context is created outside the try, and the finally below disposes it on
                // both success and failure.
                ClientContext clientContext = new ClientContext(RequiredSiteUrl);
                try
                {
                    // With the generic site type only the credentials are set; otherwise the
                    // claims helper's handler is attached to ExecutingWebRequest, so it runs for
                    // every request this context sends.
                    if (IsHavingGenericType == true)
                    {
                        clientContext.Credentials = RequiredUserCredentials;
                        clientContext.ExecuteQuery();
                    }
                    else
                    {   // MsOnline token
                        // Setup the onlineCredetials variable for MSOnline Authentication
                        MsOnlineClaimsHelper onlineCredentials = new MsOnlineClaimsHelper(RequiredSiteUrl, RequiredUserCredentials.UserName, RequiredUserCredentials.Password);
                        clientContext.ExecutingWebRequest += new EventHandler<WebRequestEventArgs>(onlineCredentials.clientContext_ExecutingWebRequest);
                        clientContext.Credentials = RequiredUserCredentials;
                        clientContext.ExecuteQuery();
                    }

                    // Created only after the connection step, so a failed connection leaves the
                    // lists reset by AnalyzeAndSetData untouched.
                    StartSourceListFieldsNames = new List<string>();
                    StartSourceListFieldsInternalNames = new List<string>();
                    SampleDataList = new List<string>();


                    // GetByTitle, the item query and the field collection are only queued here;
                    // the single ExecuteQuery below fetches all three in one round trip.
                    List SourceList = clientContext.Web.Lists.GetByTitle(ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName);
                    clientContext.Load(SourceList);
                    
                    CamlQuery SourcelistEmptyQuery = new CamlQuery();
                    // An empty View element applies no CAML filter to the items returned.
                    SourcelistEmptyQuery.ViewXml = "<View/>";

                    ListItemCollection SourceListItems = SourceList.GetItems(SourcelistEmptyQuery);
                    clientContext.Load(SourceListItems);

                    // Field properties such as Hidden, ReadOnlyField and Required are read only
                    // after the ExecuteQuery below has filled this collection.
                    clientContext.Load(SourceList.Fields);
                    
                    // Throws if the list title does not exist, which ends up in
                    // AnalyzeAndSetData's catch.
                    clientContext.ExecuteQuery();

                    foreach (Microsoft.SharePoint.Client.Field field in SourceList.Fields)
                    {
                        // Same filter as the server branch: && binds tighter than ||, so
                        // Attachments fields pass regardless of the other checks.
                        if (field.Hidden == false && field.ReadOnlyField == false && field.InternalName != "ContentType" && field.FieldTypeKind != FieldType.Lookup || field.FieldTypeKind == FieldType.Attachments)
                            if (field.InternalName != "FileLeafRef" || SourceList.BaseType != BaseType.DocumentLibrary)
                            {
                                StartSourceListFieldsNames.Add(field.Title);
                                StartSourceListFieldsInternalNames.Add(field.InternalName);



                                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated == true)
                                {
                                    // The client FieldType is mapped to SPFieldType by enum name;
                                    // a name that SPFieldType lacks makes Enum.Parse throw
                                    // ArgumentException.
                                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes.Add((SPFieldType)Enum.Parse(typeof(SPFieldType), field.FieldTypeKind.ToString()));

                                    if (field.Required)
                                        TargetListNessesaryFields.Add(field.Title);
                                }


                                object DataValue;
                                try
                                {
                                    // An empty item collection makes the indexer throw, and the
                                    // catch turns that into an empty sample as in the server
                                    // branch.
                                    DataValue = SourceListItems[0][field.Title];
                                }
                                catch
                                {
                                    DataValue = null;
                                }

                                if (DataValue != null)
                                    SampleDataList.Add(DataValue.ToString());
                                else
                                    SampleDataList.Add("");
                            }
                    }
                }
                finally
                {
                    // Disposes the client context whether the reads succeeded or threw.
                    if (clientContext != null)
                        clientContext.Dispose();
                }
            }
        }
        /// <summary>
        /// For an existing target list, reads its fields and adds one placeholder row per field to
        /// CurrentInfo; for a list still to be created, copies the target lists from the source
        /// lists that SourceListReadingData filled, so it must run after that method.
        /// </summary>
        private void TargetListReadingData()
        {
            // The existing-target branch ends at the else marked New List.
            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated == false)
            {
                // The target is the first site in import mode and the second otherwise, the
                // reverse of SourceListReadingData.
                string RequiredSiteUrl = ((ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation == true) ? ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl : ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl);
                ConnectionTypes RequiredConnectionType = (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation == true) ? ProceedureDialog.ProceedureDialogObject.FirstSiteConnectionType : ProceedureDialog.ProceedureDialogObject.SecondSiteConnectionType;;
                if (RequiredConnectionType == ConnectionTypes.SPSiteConnection)
                {
                    // The token comes from the same site as the target URL.
                    SPUserToken RequiredUserToken = (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation == true) ? ProceedureDialog.ProceedureDialogObject.CurrentFirstUserToken : ProceedureDialog.ProceedureDialogObject.CurrentSecondUserToken;

                    using (SPSite CurrentSite = new SPSite(RequiredSiteUrl, RequiredUserToken))
                    {
                        using (SPWeb CurrentWeb = CurrentSite.OpenWeb())
                        {
                            // TargetListNessesaryFields is recreated here; that is safe because
                            // SourceListReadingData adds to it only in new-list mode, which skips
                            // this branch.
                            TargetListNessesaryFields = new List<string>();
                            StartTargetListFieldsInternalNames = new List<string>();

                            StartTargetListFieldsNames = new List<string>();

                            // Looked up by title; a missing list throws into AnalyzeAndSetData's
                            // catch.
                            SPList TargetList = CurrentWeb.Lists[ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName];

                            foreach (SPField field in TargetList.Fields)
                            {
                                // The same visible, writable, non-Lookup filter as for the source,
                                // with the same precedence that admits Attachments fields.
                                if (field.Hidden == false && field.ReadOnlyField == false && field.InternalName != "ContentType" && field.Type != SPFieldType.Lookup || field.Type == SPFieldType.Attachments)
                                    if (field.InternalName != "FileLeafRef" || TargetList.BaseType != SPBaseType.DocumentLibrary)
                                    {

                                        // A required field is shown with a trailing "*" and
                                        // recorded without it, e.g. "Title" becomes "Title*" in
                                        // the combo items and "Title" in
                                        // TargetListNessesaryFields.
                                        if (field.Required)
                                        {
                                            StartTargetListFieldsNames.Add(field.Title + "*");
                                            TargetListNessesaryFields.Add(field.Title);

                                            StartTargetListFieldsInternalNames.Add(field.InternalName);
                                        }
                                        else
                                        {
                                            StartTargetListFieldsNames.Add(field.Title);

                                            StartTargetListFieldsInternalNames.Add(field.InternalName);
                                        }

                                        // For each target field a null placeholder goes into
                                        // TargetColumns and SourceColumns and the type goes into
                                        // FieldTypes, so all three end up with one entry per
                                        // target row.
                                        ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns.Add(null);
                                        ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns.Add(null);
                                        ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes.Add(field.Type);
                                    }
                            }
                        }
                    }
                }
                else // CSOM
                {
                    // Credential choice for the target site, mirroring the source branch.
                    bool IsHavingGenericType = (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation == true) ? ProceedureDialog.ProceedureDialogObject.IsFirstSiteHasGenericType : ProceedureDialog.ProceedureDialogObject.IsSecondSiteHasGenericType;

                    NetworkCredential RequiredUserCredentials = (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation == true) ? ProceedureDialog.ProceedureDialogObject.CurrentFirstUserCredentials : ProceedureDialog.ProceedureDialogObject.CurrentSecondUserCredentials;

                    ClientContext clientContext = new ClientContext(RequiredSiteUrl);
                    try
                    {
                        if (IsHavingGenericType == true)
                        {
                            clientContext.Credentials = RequiredUserCredentials;
                            clientContext.ExecuteQuery();
                        }
                        else
                        {   // MsOnline token
                            // Setup the onlineCredetials variable for MSOnline Authentication
                            MsOnlineClaimsHelper onlineCredentials = new MsOnlineClaimsHelper(RequiredSiteUrl, RequiredUserCredentials.UserName, RequiredUserCredentials.Password);
                            clientContext.ExecutingWebRequest += new EventHandler<WebRequestEventArgs>(onlineCredentials.clientContext_ExecutingWebRequest);
                            clientContext.Credentials = RequiredUserCredentials;
                            clientContext.ExecuteQuery();
                        }

                        // Created after the connection step, as in the source reader.
                        TargetListNessesaryFields = new List<string>();

                        StartTargetListFieldsNames = new List<string>();
                        StartTargetListFieldsInternalNames = new List<string>();

                        // List and fields are queued and fetched together by the ExecuteQuery
                        // below.
                        List TargetList = clientContext.Web.Lists.GetByTitle(ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName);
                        clientContext.Load(TargetList);
                        // Handler for each field property
                        clientContext.Load(TargetList.Fields);
                        // Throws if the target title does not exist.
                        clientContext.ExecuteQuery();

                        foreach (Microsoft.SharePoint.Client.Field field in TargetList.Fields)
                        {
                            // Same filter as the server branch above.
                            if (field.Hidden == false && field.ReadOnlyField == false && field.InternalName != "ContentType" && field.FieldTypeKind != FieldType.Lookup || field.FieldTypeKind == Microsoft.SharePoint.Client.FieldType.Attachments)
                                if (field.InternalName != "FileLeafRef" || TargetList.BaseType != Microsoft.SharePoint.Client.BaseType.DocumentLibrary)
                                {

                                    // Same "*" marking as the server branch, keeping the display
                                    // names and the required list in step.
                                    if (field.Required)
                                    {
                                        StartTargetListFieldsNames.Add(field.Title + "*");
                                        TargetListNessesaryFields.Add(field.Title);

                                        StartTargetListFieldsInternalNames.Add(field.InternalName);
                                    }
                                    else
                                    {
                                        StartTargetListFieldsNames.Add(field.Title);

                                        StartTargetListFieldsInternalNames.Add(field.InternalName);
                                    }

                                    // One placeholder per target row, as in the server branch;
                                    // FieldTypes is converted by enum name and throws for a name
                                    // SPFieldType lacks.
                                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns.Add(null);
                                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns.Add(null);
                                    // FieldTypes must hold one entry per target row, because
                                    // GatherDataFromGUI overwrites it by row index.
                                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes.Add((SPFieldType)Enum.Parse(typeof(SPFieldType), field.FieldTypeKind.ToString()));
                                }
                        }
                    }
                    finally
                    {
                        if (clientContext != null)
                            clientContext.Dispose();
                    }
                }
            }
            else // New List
            {
                // "Empty" has not been appended yet at this point, so the copied lists hold
                // exactly the source fields; FieldTypes already has one entry per field from
                // SourceListReadingData.
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns = new List<string>(StartSourceListFieldsNames);
                StartTargetListFieldsNames = new List<string>(StartSourceListFieldsNames);
                StartTargetListFieldsInternalNames = new List<string>(StartSourceListFieldsInternalNames);

                // Adds "*" to the first display title matching each required title, e.g. names
                // ["Title","Due"] with required ["Title"] become ["Title*","Due"]; IndexOf returns
                // -1 for a title that is absent, which makes the indexer throw.
                for (int i = 0; i < TargetListNessesaryFields.Count; ++i)
                    StartTargetListFieldsNames[StartTargetListFieldsNames.IndexOf(TargetListNessesaryFields[i])] = StartTargetListFieldsNames[StartTargetListFieldsNames.IndexOf(TargetListNessesaryFields[i])] + "*";
            }
        }
        /// <summary>
        /// Full rebuild: clears the table, resets the shared lists, reads both lists, builds one
        /// row per target field, auto-matches source columns, defaults unmatched rows to "Empty",
        /// snapshots CurrentInfo and finally re-evaluates Next; any exception invalidates
        /// CurrentInfo and leaves Next disabled.
        /// </summary>
        private void AnalyzeAndSetData()
        {
            // Held false for the whole rebuild and set back to true on both the failure and
            // success paths.
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsHaveAccessToChangeRegisry = false;

            try
            {
                // Invoke is synchronous, so the status view is shown and the old rows are removed
                // before any reading starts.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
                {
                    // Switches to the loading view and disables Back until HideStatusShowContent
                    // runs.
                    ShowStatusHideContent();

                    StatusTB.Text = "Loading data...";
                    // ------------ DROP Two previous visible prameters ----------
                    TargetColumnStackPanel_Clear();
                    SourceColumnStackPanel_Clear();


                    SampleDataColumnStackPanel.Children.Clear();
                    // ------------ Target List Header --------------
                    if ((ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName == null) || (ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName == ""))
                        this.TargetTextBlock.Text = "Target List: None";
                    else
                        this.TargetTextBlock.Text = "Target List: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName;
                    // ------------ Source List Header --------------
                    if ((ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath == null) || (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath == ""))
                        this.SourceTextBlock.Text = "Source List: None";
                    else
                        this.SourceTextBlock.Text = "Source List: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName;
                });
                // ------------ DROP Two previous visible prameters ----------
                // Refresh parameters
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns = new List<string>();
                // The shared lists are reset before reading because TargetListReadingData appends
                // placeholders and types to them.
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns = new List<string>();
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes = new List<SPFieldType>();

                // TargetListNessesaryFields must exist before SourceListReadingData, which appends
                // to it in new-list mode.
                StartTargetListFieldsNames = new List<string>();
                StartSourceListFieldsNames = new List<string>();
                SampleDataList = new List<string>();
                TargetListNessesaryFields = new List<string>();
           
                // -----------------------------------------------------
                // Source Table analyzing
                SourceListReadingData();
                // Target Table analyzing
                TargetListReadingData();
            
                // A copy of CurrentInfo.FieldTypes, which GatherDataFromGUI overwrites by row. It keeps
                // one type per target row, in target name order.
                StartListFieldsTypes = new List<SPFieldType>(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes);

                // Add one empty item to Source column table (At the END per all Target Tables)
                StartSourceListFieldsInternalNames.Add("Empty");
                // The internal-name and display-name lists both get "Empty", so their indexes stay
                // in step; SampleDataList gets no entry, so an "Empty" selection shows no sample.
                StartSourceListFieldsNames.Add("Empty");

                // Filling the table with at least SOMETHING
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
                {
                    // Fill parameters without invalidating them
                    // The next fill will try with 'SetLoadedData()'
                    for (int i = 0; i < StartTargetListFieldsNames.Count; ++i)
                    {
                        // Adding a row for Target Column
                        TextBlock newTextBlockInTargetColumnStack = new TextBlock();
                        // The sample text block is not a combo box, and -1 marks it as having no
                        // previous selection.
                        newTextBlockInTargetColumnStack.DataContext = -1;
                        newTextBlockInTargetColumnStack.Height = 18;
                        newTextBlockInTargetColumnStack.TextAlignment = TextAlignment.Center;


                        // Row heights line up across the three columns: 18 + 3 + 5 = 26 for a text
                        // block and 23 + 3 + 0 = 26 for a combo; the first text block uses a top
                        // margin of 2 to match the header offset.
                        if (i == 0)
                            newTextBlockInTargetColumnStack.Margin = new Thickness(5, 2, 5, 5);
                        else
                            newTextBlockInTargetColumnStack.Margin = new Thickness(5, 3, 5, 5);
                        // Text blocks are added in the same order as the combos below, so child i
                        // of each panel belongs to row i.
                        SampleDataColumnStackPanel.Children.Add(newTextBlockInTargetColumnStack);

                        ComboBox newComboBoxForTargetColumnStack = new ComboBox();
                        // Mark that Value of the Newly created element changed to Equivalence of Source column
                        newComboBoxForTargetColumnStack.DataContext = -1;
                        // Adding Items to the newly created element
                        newComboBoxForTargetColumnStack.ItemsSource = StartTargetListFieldsNames;
                        // Set-up the selection handler
                        newComboBoxForTargetColumnStack.SelectionChanged += this.TargetColumnComboBox_SelectionChanged;
                        // The handler is attached first, so this selection runs
                        // TargetColumnComboBox_SelectionChanged; with DataContext still -1 no swap
                        // happens and DataContext becomes i, giving row i target entry i.
                        newComboBoxForTargetColumnStack.SelectedIndex = i;

                        newComboBoxForTargetColumnStack.Height = 23;
                        // All target combos share one ItemsSource list instance, so each of them
                        // sees the same items.
                        newComboBoxForTargetColumnStack.Margin = new Thickness(3, 3, 5, 0);
                        // Go Add it
                        TargetColumnStackPanel.Children.Add(newComboBoxForTargetColumnStack);
                        // ---------------- SOURCE COLUMN PROCESSING ------------------
                        // Analogically
                        newComboBoxForTargetColumnStack = new ComboBox();
                        // Range of the Items that could be SELECTED in THIS combo box (COMBO BOX - NOT STACK!!)
                        newComboBoxForTargetColumnStack.DataContext = -1;
                        // Adding Items to COMBO BOX that could be SELECTED
                        newComboBoxForTargetColumnStack.ItemsSource = StartSourceListFieldsNames;
                        // Set-up the selection handler
                        newComboBoxForTargetColumnStack.SelectionChanged += this.SourceColumnComboBox_SelectionChanged;
                        // NOT use default Selection - to be avoided by correct and not correct changing
                        newComboBoxForTargetColumnStack.SelectedIndex = -1;

                        // This source combo keeps no selection here; TryToMatchSourceVSTarget and
                        // the "Empty" loop below fill it later.
                        newComboBoxForTargetColumnStack.Height = 23;
                        newComboBoxForTargetColumnStack.Margin = new Thickness(3, 3, 5, 0);
                        // Go Add it
                        SourceColumnStackPanel.Children.Add(newComboBoxForTargetColumnStack);
                    }
                });
            }
            catch (Exception e)
            {
                // Covers failures anywhere in the reading and row building above, including
                // network and lookup errors.
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "There is an error in SetData method of ListAssociatesConfiguration class occured: '" + e.Message + "'");

                IsSettingData = false;
                System.Windows.MessageBox.Show("There is some error occured during initialization of List Associates Configuration Page. Please contact system administrator for more information.", "Wrong Data", MessageBoxButton.OK, MessageBoxImage.Stop);

                // Save INVALID input
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns = null;
                // CurrentInfo's mapping and all saved-info lists are set to null, so a later save
                // cannot carry a partial mapping.
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns = null;
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes = null;
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartTargetListFieldsNames_ConfigSavedInfo = null;
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartSourceListFieldsNames_ConfigSavedInfo = null;
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.SampleDataListContent_ConfigSavedInfo = null;
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartListFieldsTypes_ConfigSavedInfo = null;
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListNessesaryFields_ConfigSavedInfo = null;
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartTargetListFieldsInternalNames_ConfigSavedInfo = null;
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartSourceListFieldsInternalNames_ConfigSavedInfo = null;


                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
                {
                    // Back is enabled again because ShowStatusHideContent disabled it and the
                    // content will not be shown.
                    ProceedureDialog.ProceedureDialogObject.MakeBackButEnabled();

                    try
                    {
                        // The loading image is replaced by the failure image;
                        // ShowStatusHideContent reloads the loading image on the next attempt.
                        Uri resourceLocater = new Uri("icons\\Failed.png", System.UriKind.RelativeOrAbsolute);
                        System.IO.Stream resourcestream = System.Windows.Application.GetResourceStream(resourceLocater).Stream;

                        pictureBoxLoading.Image = new System.Drawing.Bitmap(resourcestream);
                        pictureBoxLoading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;

                        StatusTB.Text = "Error";
                    }
                    catch (Exception imageException)
                    {
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Loading image 'Failed.png' failed with exception: '" + imageException.Message + "'");
                        System.Windows.MessageBox.Show("Error loading image 'Failed.png'. See log file for details.", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                    }

                });


                // Restores the flag that was cleared at the start of this method.
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsHaveAccessToChangeRegisry = true;

                // Cleared here and set true again inside the queued callback below.
                IsSettingData = false;
                // Queued at Background priority, so it runs after the pending higher-priority work
                // on the dispatcher.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)delegate()
                {
                    // Queued from inside the Background callback, so width measuring runs after
                    // that callback has returned.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (Action)delegate()
                    {
                        this.AutomaticallySetWidthOfColumns();
                    });

                    // IsSettingData is set around the call so CheckIfReadyForContinue takes its
                    // first branch and only disables Next, without gathering from the table that
                    // failed to load.
                    IsSettingData = true;
                    CheckIfReadyForContinue();
                    IsSettingData = false;
                });
                return;
            }


            // Changes are reported to the dialog only outside a restore from a saved file.
            if (ProceedureDialog.ProceedureDialogObject != null && IsDataLoading == false)
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
                {
                    ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this.ParentControl);
                });

            // Status text update for the matching phase; TryToMatchSourceVSTarget then marshals
            // its own selections.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
            {
                StatusTB.Text = "Analyzing fields...";
            });
            // Runs on the calling thread and sets each selection through the dispatcher; with the
            // site reads in its third pass it can take one round trip per unmatched source field.
            TryToMatchSourceVSTarget();

            // Unmatched source columns are set to "Empty"
            for (int i = 0; i < StartTargetListFieldsNames.Count; ++i)
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate() 
                {
                    // Invoke is synchronous, so the lambda reads the current i before the loop
                    // moves on; "Empty" is the last source entry, e.g. index 4 when there are four
                    // source fields.
                    if (((ComboBox)SourceColumnStackPanel.Children[i]).SelectedItem == null)
                        ((ComboBox)SourceColumnStackPanel.Children[i]).SelectedIndex = StartSourceListFieldsNames.IndexOf("Empty");
                });

            // Restores the flag that was cleared at the start of this method.
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsHaveAccessToChangeRegisry = true;

            // The snapshot is taken after matching, so an unchanged CurrentInfo lets SetData skip
            // the rebuild next time.
            prevInfo = ProceedureDialog.ProceedureDialogObject.CurrentInfo.GetNewObjectFromThis();

            // Cleared before queuing, so the CheckIfReadyForContinue below really gathers and
            // validates the table.
            IsSettingData = false;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)delegate()
            {

                // Shows the table and enables Back, then queues the width calculation after the
                // layout pass.
                HideStatusShowContent();

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (Action)delegate()
                {
                    this.AutomaticallySetWidthOfColumns();
                });

                
                // Only in the end - try to Enable moving from this Page
                CheckIfReadyForContinue();
            });
        }
        /// <summary>
        /// Rebuilds the table from the lists saved in CurrentInfo instead of reading the sites;
        /// CurrentInfo.TargetColumns and SourceColumns must hold one internal name per row, in the
        /// same order as the saved display names.
        /// </summary>
        private void SetLoadedData()
        {
            // Clears the old rows and sets the headers synchronously before the new rows are
            // built.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
            {
                // Visible parameters drop for refresh
                TargetColumnStackPanel_Clear();
                SourceColumnStackPanel_Clear();

                // Refresh data header
                SampleDataColumnStackPanel.Children.Clear();

                // ------------ Target List Header --------------
                if ((ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName == null) || (ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName == ""))
                    this.TargetTextBlock.Text = "Target List: None";
                else
                    this.TargetTextBlock.Text = "Target List: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName;
                // ------------ Source List Header --------------
                if ((ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath == null) || (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath == ""))
                    this.SourceTextBlock.Text = "Source List: None";
                else
                    this.SourceTextBlock.Text = "Source List: " + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName;
            });
            
            
            // These are reference assignments, so this control and CurrentInfo share the same list
            // instances, and the GatherDataFromGUI writes land in the saved info too.
            StartListFieldsTypes = ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartListFieldsTypes_ConfigSavedInfo;
            StartTargetListFieldsNames = ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartTargetListFieldsNames_ConfigSavedInfo;
            StartSourceListFieldsNames = ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartSourceListFieldsNames_ConfigSavedInfo;
            SampleDataList = ProceedureDialog.ProceedureDialogObject.CurrentInfo.SampleDataListContent_ConfigSavedInfo;
            TargetListNessesaryFields = ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListNessesaryFields_ConfigSavedInfo;

            StartTargetListFieldsInternalNames = ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartTargetListFieldsInternalNames_ConfigSavedInfo;
            StartSourceListFieldsInternalNames = ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartSourceListFieldsInternalNames_ConfigSavedInfo;

            // Held false while restoring and set true after the rows are built.
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsHaveAccessToChangeRegisry = false;

            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
            {
                try
                {
                    // Filling the columns with the saved mapping
                    for (int i = 0; i < StartTargetListFieldsNames.Count; ++i)
                    {


                        // -----------------------------------
                        // Adding ROW 1: Sample Data
                        // Adding a Text to Sample Data Column 

                        // CREATE NEW TextBlock
                        TextBlock newTextBlockInTargetColumnStack = new TextBlock();
                        // Value can't Be Changed
                        newTextBlockInTargetColumnStack.DataContext = -1;
                        // Same sizes and margins as in AnalyzeAndSetData, keeping all three
                        // columns on a 26-unit row pitch.
                        newTextBlockInTargetColumnStack.Height = 18;
                        newTextBlockInTargetColumnStack.TextAlignment = TextAlignment.Center;


                        // Adding Margins (Space between) to the SPECIAL TOP and SPECIAL BOTTOM cells in Column
                        if (i == 0)
                            newTextBlockInTargetColumnStack.Margin = new Thickness(5, 2, 5, 5);
                        else
                            newTextBlockInTargetColumnStack.Margin = new Thickness(5, 3, 5, 5);
                        // The text block for row i is added before the row's source combo, so the
                        // source selection handler below can write its sample into it.
                        SampleDataColumnStackPanel.Children.Add(newTextBlockInTargetColumnStack);


                        // ---------------- TARGET COLUMN PROCESSING -----------------
                        // Adding ROW 2: Combo Box - containing every target column
                        
                        ComboBox newComboBoxForTargetColumnStack = new ComboBox();
                        // Add The Combo Box to the stack 
                                                TargetColumnStackPanel.Children.Add(newComboBoxForTargetColumnStack);
                        // Mark that Value of the Newly created element changed to Equivalence of Source column
                        newComboBoxForTargetColumnStack.DataContext = -1;
                        // ItemsSource is assigned after the combo was added to the panel, unlike
                        // in AnalyzeAndSetData.
                        newComboBoxForTargetColumnStack.ItemsSource = StartTargetListFieldsNames;
                        // Set-up the selection handler
                        newComboBoxForTargetColumnStack.SelectionChanged += this.TargetColumnComboBox_SelectionChanged;
                        // Get The Corresponding Element from the saved Target Columns
                        int index = StartTargetListFieldsInternalNames.IndexOf(ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns[i]);
                        // Fires TargetColumnComboBox_SelectionChanged; with IsDataLoading set,
                        // IsDataLoaded stays true and nothing is reported to the dialog.
                        newComboBoxForTargetColumnStack.SelectedIndex = index;
                        newComboBoxForTargetColumnStack.Height = 23;
                        newComboBoxForTargetColumnStack.Margin = new Thickness(3, 3, 5, 0);
                        
                        // ---------------- SOURCE COLUMN PROCESSING ------------------
                        // Adding ROW 3: Combo Box - containing every source column (or Empty)
                        
                        newComboBoxForTargetColumnStack = new ComboBox();
                        // Add The Combo Box to the stack 
                        SourceColumnStackPanel.Children.Add(newComboBoxForTargetColumnStack);
                        // Range of the Items that could be SELECTED in THIS combo box (COMBO BOX - NOT STACK!!)
                        newComboBoxForTargetColumnStack.DataContext = -1;
                        // All source combos share the restored source name list, which ends with
                        // "Empty".
                        newComboBoxForTargetColumnStack.ItemsSource = StartSourceListFieldsNames;
                        // Set-up the selection handler
                        newComboBoxForTargetColumnStack.SelectionChanged += this.SourceColumnComboBox_SelectionChanged;
                        // Get The Corresponding Element from the saved Source Columns
                        index = StartSourceListFieldsInternalNames.IndexOf(ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns[i]);
                        // A saved "Empty" is found because "Empty" is also in the internal-name
                        // list; since the combo is already in the panel, the handler finds its row
                        // and fills the sample text.
                        newComboBoxForTargetColumnStack.SelectedIndex = index;
                        newComboBoxForTargetColumnStack.Height = 23;
                        newComboBoxForTargetColumnStack.Margin = new Thickness(3, 3, 5, 0);
                    }
                }
                catch (Exception e)
                {
                    // Errors while building rows are handled inside the Invoke callback, so they
                    // do not reach the SetLoadedData fallback in SetData.
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "There is an error in SetData method of ListAssociatesConfiguration class occured: '" + e.Message + "'");

                    // Only the three mapping lists of CurrentInfo are invalidated here; the
                    // saved-info lists are left as they are.
                    IsSettingData = false;
                    System.Windows.MessageBox.Show("There is some error occured during initialization of List Associates Configuration Page. Please contact system administrator for more information.", "Wrong Data", MessageBoxButton.OK, MessageBoxImage.Stop);

                    // Save INVALID input
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns = null;
                    // Only the mapping lists are cleared here, which is less than the failure path
                    // in AnalyzeAndSetData clears.
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns = null;
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes = null;
                }
            });

            // Unmatched source columns are set to "Empty"
            for (int i = 0; i < StartTargetListFieldsNames.Count; ++i)
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate() 
                {
                    // Same "Empty" default as in AnalyzeAndSetData for rows whose saved source
                    // could not be found.
                    if (((ComboBox)SourceColumnStackPanel.Children[i]).SelectedItem == null)
                        ((ComboBox)SourceColumnStackPanel.Children[i]).SelectedIndex = StartSourceListFieldsNames.IndexOf("Empty");
                });

            // Restores the flag that was cleared above.
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsHaveAccessToChangeRegisry = true;

            // Snapshot after the restore, compared by SetData on later calls.
            prevInfo = ProceedureDialog.ProceedureDialogObject.CurrentInfo.GetNewObjectFromThis();

            // Cleared before queuing so the final CheckIfReadyForContinue is not forced to disable
            // Next.
            IsSettingData = false;
            // Queued at Normal priority, ahead of the SystemIdle callback that clears
            // IsDataLoading, so this callback still runs with IsDataLoading true.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate() 
            {
                HideStatusShowContent();

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (Action)delegate()
                {
                    // Width measuring is skipped while a saved configuration is still loading.
                    if(!IsDataLoading)
                        this.AutomaticallySetWidthOfColumns();
                });
                

                
                // Only in the end - try to Enable moving from this Page
                CheckIfReadyForContinue();

            });
        }
        /// <summary>
        /// Public entry point; the order below is snapshot check, then restore when loading, then
        /// full analysis.
        /// </summary>
        public void SetData()
        {
            // Set first so every selection handler fired while building rows only disables Next.
            IsSettingData = true;

            // Compares by InfoForShare.Equals with its second argument set to true; prevInfo is
            // null after Component_SaveLoadedSettings.
            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.Equals(prevInfo, true))
            {
                IsSettingData = false;
                // Nothing is rebuilt; the existing rows are shown again and Next is re-evaluated.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate() 
                {
                    HideStatusShowContent();
                    CheckIfReadyForContinue(); 
                });
                return;
            }

            // When restoring fails with an exception outside its own catch, the page falls back to
            // reading both lists from the sites.
            if (IsDataLoading)
            {
                try
                {
                    SetLoadedData();
                }
                catch
                {
                    // The fallback runs with IsDataLoading still set, so changes are not reported
                    // to the dialog.
                    AnalyzeAndSetData();
                }
            }
            else
                AnalyzeAndSetData();
        }
        /// <summary>
        /// Switches to the loading view: reloads the spinner, collapses the table, locks the
        /// splitters and disables Back; HideStatusShowContent undoes the visibility, splitter and
        /// Back changes.
        /// </summary>
        public void ShowStatusHideContent()
        {
                try 
                {
                    // The image is reloaded every time because the failure paths replace it with
                    // Failed.png.
                    Uri resourceLocater = new Uri("icons\\loading.gif", System.UriKind.RelativeOrAbsolute);
                    System.IO.Stream resourcestream = System.Windows.Application.GetResourceStream(resourceLocater).Stream;

                    pictureBoxLoading.Image = new System.Drawing.Bitmap(resourcestream);
                    pictureBoxLoading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
                }
                catch (Exception e)
                {
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Loading image 'loading.gif' failed with exception: '" + e.Message + "'");
                    System.Windows.MessageBox.Show("Error loading image 'loading.gif'. See log file for details.", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                }

            // The three panels are collapsed together so the rows stay aligned when they are shown
            // again.
            TargetColumnStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            SourceColumnStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            SampleDataColumnStackPanel.Visibility = System.Windows.Visibility.Collapsed;

            Splitter1.IsEnabled = false;
            Splitter2.IsEnabled = false;
            Splitter3.IsEnabled = false;

            // Column widths are recomputed with the panels collapsed.
            AutomaticallySetWidthOfColumns();

            StatusGrid.Visibility = System.Windows.Visibility.Visible;

            // Back stays disabled until HideStatusShowContent or a failure path enables it again.
            ProceedureDialog.ProceedureDialogObject.MakeBackButDisabled();

            // Forces the loading image to lay out and redraw right away.
            LoadingImage.UpdateLayout();
            LoadingImage.InvalidateVisual();
        }

        /// <summary>
        /// Hides both the table and the status view, unlike the two methods around it, which show
        /// one of them.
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
        /// Shows the table, enables the splitters and re-enables Back; it does not touch the Next
        /// button.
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

                // Back is enabled here, balancing the disable in ShowStatusHideContent.
                ProceedureDialog.ProceedureDialogObject.MakeBackButEnabled();
        }

        /// <summary>
        /// Measures each column's natural width (widest row or header plus 10) and splits the width
        /// left after 80 units for the splitters between grid columns 0, 2 and 4; defaultSize ends
        /// as column 0's width, TargetSize as column 2's and SampleColumn as column 4's.
        /// </summary>
        private void AutomaticallySetWidthOfColumns()
        {
            // Measuring with infinite space gives each element's natural, unclipped width in
            // DesiredSize.
            double Target = 0;
            for (int i = 0; i < TargetColumnStackPanel.Children.Count; ++i)
            {
                ((ComboBox)TargetColumnStackPanel.Children[i]).Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                Target = Math.Max(Target, ((ComboBox)TargetColumnStackPanel.Children[i]).DesiredSize.Width);
            }
            TargetColumnTB.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            // Natural width of the target combos in grid column 0, at least as wide as the header.
            Target = Math.Max(Target, TargetColumnTB.DesiredSize.Width) + 10; //make sure you fit comfortably

            double Source = 0;
            for (int i = 0; i < SourceColumnStackPanel.Children.Count; ++i)
            {
                ((ComboBox)SourceColumnStackPanel.Children[i]).Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                Source = Math.Max(Source, ((ComboBox)SourceColumnStackPanel.Children[i]).DesiredSize.Width);
            }
            SourceColumnTB.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            // Natural width of the source combos in grid column 2.
            Source = Math.Max(Source, SourceColumnTB.DesiredSize.Width) + 10; //make sure you fit comfortably

            double SampleData = 0;
            for (int i = 0; i < SampleDataColumnStackPanel.Children.Count; ++i)
            {
                ((TextBlock)SampleDataColumnStackPanel.Children[i]).Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                SampleData = Math.Max(SampleData, ((TextBlock)SampleDataColumnStackPanel.Children[i]).DesiredSize.Width);
            }
            SampleDataColumnTB.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            SampleData = Math.Max(SampleData, SampleDataColumnTB.DesiredSize.Width) + 10; //make sure you fit comfortably

            // WHEN ALL colums are visible 
            this.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            // ActualWidth comes from the last layout pass; the Measure call above does not change
            // it.
            double restWidth = this.ActualWidth - 80; // 80 == SUM of column splitter allocated space

            // Starting point: three equal shares of the remaining width.
            double defaultSize = restWidth / 3;

            double TargetSize = defaultSize, SampleColumn = defaultSize;

            // Only when the three natural widths do not fit together is the space redistributed;
            // otherwise each column gets an equal third.
            if (Target + Source + SampleData > restWidth)
            {
                // Example with restWidth 600 (share 200) and natural widths Target 120, Source
                // 150, SampleData 400: column 0 shrinks to 120 and each of the other two grows by
                // 40 to 240.
                if (defaultSize > Target)
                {
                    TargetSize += (defaultSize - Target) / 2;
                    SampleColumn += (defaultSize - Target) / 2;
                    defaultSize = Target;
                }

                // Continuing the example: column 2 at 240 is above Source 150, so the 90 surplus
                // moves to column 4, giving 120, 150 and 330, which add up to 600.
                if (TargetSize > Source)
                {
                    SampleColumn += TargetSize - Source;
                    TargetSize = Source;
                }

                // Columns 1 and 3 are left alone; the splitters live there.
                MappingGrid.ColumnDefinitions[0].Width = new System.Windows.GridLength(defaultSize);
                MappingGrid.ColumnDefinitions[2].Width = new System.Windows.GridLength(TargetSize);
                MappingGrid.ColumnDefinitions[4].Width = new System.Windows.GridLength(SampleColumn);
            }
            else
            {
                // Everything fits, so the three columns are set to equal thirds regardless of
                // their natural widths.
                defaultSize = restWidth / 3;

                TargetSize = defaultSize;
                SampleColumn = defaultSize;

                MappingGrid.ColumnDefinitions[0].Width = new System.Windows.GridLength(defaultSize);
                MappingGrid.ColumnDefinitions[2].Width = new System.Windows.GridLength(TargetSize);
                MappingGrid.ColumnDefinitions[4].Width = new System.Windows.GridLength(SampleColumn);
            }
        }


        /// <summary>
        /// Detaches the handler from every target combo before removing it, so discarded combos
        /// keep no subscription to this control.
        /// </summary>
        private void TargetColumnStackPanel_Clear()
        {
            // The cast in foreach assumes the panel holds only ComboBoxes, as the builders above
            // create.
            foreach (ComboBox cb in this.TargetColumnStackPanel.Children)
            {
                cb.SelectionChanged -= this.TargetColumnComboBox_SelectionChanged;
            }

            // The target panel is emptied here; the sample panel is cleared separately by the
            // callers.
            this.TargetColumnStackPanel.Children.Clear();
        }
        private void SourceColumnStackPanel_Clear()
        {
            foreach (ComboBox cb in this.SourceColumnStackPanel.Children)
            {
                cb.SelectionChanged -= this.SourceColumnComboBox_SelectionChanged;
            }

            this.SourceColumnStackPanel.Children.Clear();
        }
        /// <summary>
        /// Pre-selects source columns in three passes: equal internal names, then equal titles
        /// (allowing the "*" of required targets), then the first unclaimed target of a compatible
        /// type; "Empty" is never matched.
        /// </summary>
        private void TryToMatchSourceVSTarget()
        {
            // UNorm statement
            if (StartTargetListFieldsNames == null || StartSourceListFieldsNames == null)
                return;

            // Local effectity
            List<bool> TargetItemsWasChecked = new List<bool>();
            // One flag per target row and one per source entry, all starting false.
            List<bool> SourceItemsWasChecked = new List<bool>();
            // Changing to falses
            for (int i = 0; i < StartTargetListFieldsNames.Count; ++i)
                TargetItemsWasChecked.Add(false);
            // The source flags include the "Empty" entry, which every pass skips.
            for (int i = 0; i < StartSourceListFieldsNames.Count; ++i)
                SourceItemsWasChecked.Add(false);



            //  First Try - Try to SET ALL new columns with THE SAME NAMES
            for (int j = 0; j < StartSourceListFieldsNames.Count; ++j)
            {
                // IF it was not checked when HAVE TO BE checked
                if (SourceItemsWasChecked[j] == false && StartSourceListFieldsNames[j] != "Empty")
                {
                    // Pass one: the first target row whose internal name equals the source's gets
                    // source j; the IndexOf lookup resolves to row i itself unless an earlier
                    // entry has the same title.
                    for (int i = 0; i < StartTargetListFieldsNames.Count; ++i)
                    {
                        // fieldInternalName - Source and Target has a same InternalName
                        if (StartTargetListFieldsInternalNames[StartTargetListFieldsNames.IndexOf(StartTargetListFieldsNames[i])] == StartSourceListFieldsInternalNames[StartSourceListFieldsNames.IndexOf(StartSourceListFieldsNames[j])])
                        {
                            // Raise index = -1 to j
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate() 
                            {
                                ((ComboBox)SourceColumnStackPanel.Children[i]).SelectedIndex = j;
                            });

                            // Marks both sides so the later passes skip this source entry and the
                            // type pass skips this target row.
                            TargetItemsWasChecked[i] = true;
                            SourceItemsWasChecked[j] = true;
                            break;
                        }
                    }
                }
            }


            //  Second Try - match by title
            for (int j = 0; j < StartSourceListFieldsNames.Count; ++j)
            {
                // IF it was not checked when HAVE TO BE checked
                if (SourceItemsWasChecked[j] == false && StartSourceListFieldsNames[j] != "Empty")
                {
                    // Pass two: match by display title for source entries still unclaimed.
                    for (int i = 0; i < StartTargetListFieldsNames.Count; ++i)
                    {
                        // A required target is shown as "Title*"; when the source title "Title" is
                        // in TargetListNessesaryFields, the target name minus its last character
                        // ("Title") counts as a match.
                        if (StartTargetListFieldsNames[i] == StartSourceListFieldsNames[j] || (TargetListNessesaryFields.IndexOf(StartSourceListFieldsNames[j]) >= 0 && (StartTargetListFieldsNames[i].Remove(StartTargetListFieldsNames[i].Length - 1) == StartSourceListFieldsNames[j])))
                        {
                            // Raise index = -1 to j
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate() 
                            {
                                ((ComboBox)SourceColumnStackPanel.Children[i]).SelectedIndex = j;
                            });

                            // Marks both sides as matched, as in pass one.
                            TargetItemsWasChecked[i] = true;
                            SourceItemsWasChecked[j] = true;
                            break;
                        }
                    }
                }
            }




            // Pass three: each source entry still unclaimed is matched by field type, reading its
            // type from the source site.
            for (int j = 0; j < StartSourceListFieldsNames.Count; ++j)
            {
                // IF it was not checked when HAVE TO BE checked
                if (SourceItemsWasChecked[j] == false && StartSourceListFieldsNames[j] != "Empty")
                {
                    // Filled by whichever branch below matches the source connection type.
                    SPFieldType JSourceType;

                    {
                        // Same source-site rule as SourceListReadingData: the second site in
                        // import mode, the first otherwise.
                        string RequiredSiteUrl = ((ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation == true) ? ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl : ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl);
                        ConnectionTypes RequiredConnectionType = (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation == true) ? ProceedureDialog.ProceedureDialogObject.SecondSiteConnectionType : ProceedureDialog.ProceedureDialogObject.FirstSiteConnectionType;

                        // Each unclaimed source entry opens its own connection here, so this pass
                        // costs one site read per entry.
                        if (RequiredConnectionType == ConnectionTypes.SPSiteConnection)
                        {
                            SPUserToken RequiredUserToken = (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation == true) ? ProceedureDialog.ProceedureDialogObject.CurrentSecondUserToken : ProceedureDialog.ProceedureDialogObject.CurrentFirstUserToken;

                            using (SPSite CurrentSite = new SPSite(RequiredSiteUrl, RequiredUserToken))
                            {
                                using (SPWeb CurrentWeb = CurrentSite.OpenWeb())
                                {
                                    // Looks the field up by its display title in the source list.
                                    JSourceType = CurrentWeb.Lists[ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName].Fields[StartSourceListFieldsNames[j]].Type;
                                }
                            }
                        }
                        else
                        {
                            // Credential choice for the source site, mirroring
                            // SourceListReadingData.
                            bool IsHavingGenericType = (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation == true) ? ProceedureDialog.ProceedureDialogObject.IsSecondSiteHasGenericType : ProceedureDialog.ProceedureDialogObject.IsFirstSiteHasGenericType;

                            NetworkCredential RequiredUserCredentials = (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation == true) ? ProceedureDialog.ProceedureDialogObject.CurrentSecondUserCredentials : ProceedureDialog.ProceedureDialogObject.CurrentFirstUserCredentials;

                            ClientContext clientContext = new ClientContext(RequiredSiteUrl);
                            try
                            {
                                if (IsHavingGenericType == true)
                                {
                                    clientContext.Credentials = RequiredUserCredentials;
                                    clientContext.ExecuteQuery();
                                }
                                else
                                {   // MsOnline token
                                    // Setup the onlineCredetials variable for MSOnline Authentication
                                    MsOnlineClaimsHelper onlineCredentials = new MsOnlineClaimsHelper(RequiredSiteUrl, RequiredUserCredentials.UserName, RequiredUserCredentials.Password);
                                    clientContext.ExecutingWebRequest += new EventHandler<WebRequestEventArgs>(onlineCredentials.clientContext_ExecutingWebRequest);
                                    clientContext.Credentials = RequiredUserCredentials;
                                    clientContext.ExecuteQuery();
                                }

                                // List, field collection and field are all queued and fetched by
                                // the single ExecuteQuery below.
                                List SourceList = clientContext.Web.Lists.GetByTitle(ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName);
                                // The field is looked up by display title, as in the server
                                // branch.
                                Microsoft.SharePoint.Client.Field SourceField = SourceList.Fields.GetByTitle(StartSourceListFieldsNames[j]);
                                // Additional Handler on the internalType
                                clientContext.Load(SourceList);
                                // Handler for each field property
                                clientContext.Load(SourceList.Fields);
                                // Additional Handler on the type
                                clientContext.Load(SourceField);
                                // Info is returned
                                clientContext.ExecuteQuery();

                                // Converted by enum name as in the readers; a type name that
                                // SPFieldType lacks throws ArgumentException.
                                JSourceType = (SPFieldType)Enum.Parse(typeof(SPFieldType), SourceField.FieldTypeKind.ToString());
                            }
                            finally
                            {
                                if (clientContext != null)
                                    clientContext.Dispose();
                            }
                        }
                    }





                    // Scans target rows in order and takes the first one that is still unclaimed
                    // and type-compatible.
                    for (int i = 0; i < StartTargetListFieldsNames.Count; ++i)
                    {
                        // CurrentInfo.FieldTypes holds one type per target row here; a Text source
                        // also fits a Note target, e.g. a Text column can fill an unclaimed
                        // multi-line target.
                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes[i] == JSourceType || (JSourceType == SPFieldType.Text && (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes[i] == SPFieldType.Text || ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes[i] == SPFieldType.Note)))
                        {
                            // Only unclaimed target rows are taken in this pass.
                            if (TargetItemsWasChecked[i] == false)
                            {
                                // Raise index = -1 to j
                                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate() 
                                {
                                    ((ComboBox)SourceColumnStackPanel.Children[i]).SelectedIndex = j;
                                });

                                // Only the target side is marked; the loop over j moves on anyway,
                                // so the source entry is not offered again.
                                TargetItemsWasChecked[i] = true;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps each target entry shown in exactly one row: when a row picks an entry already
        /// shown in another row, that other row receives this row's previous entry, which
        /// DataContext holds.
        /// </summary>
        private void TargetColumnComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A user change clears IsDataLoaded so the next CheckIfReadyForContinue gathers and
            // validates again.
            if (IsDataLoading == false)
                IsDataLoaded = false;

            // A null selection, such as after the items were cleared, skips the swap.
            if (((ComboBox)sender).SelectedItem != null)
            {
                // Example: row 0 shows entry 0 and row 1 shows entry 1; choosing entry 1 in row 0
                // gives PrevValue 0, so row 1 is set to 0, which re-enters this handler for row 1,
                // where no swap is needed.
                int PrevValue = (int)((ComboBox)sender).DataContext;

                // -1 means the row had no previous selection, as during the initial fill, so there
                // is nothing to swap.
                if (PrevValue >= 0)
                {
                    // Setting the other row's index raises this handler again for that row before
                    // this row's DataContext is updated.
                    for (int i = 0; i < TargetColumnStackPanel.Children.Count; ++i)
                        if (TargetColumnStackPanel.Children[i] != sender && ((ComboBox)TargetColumnStackPanel.Children[i]).SelectedIndex == ((ComboBox)sender).SelectedIndex)
                            ((ComboBox)TargetColumnStackPanel.Children[i]).SelectedIndex = PrevValue;
                }
            }

            ((ComboBox)sender).DataContext = ((ComboBox)sender).SelectedIndex;

            // Report the critical Change (Values that are required to be Compared in the files
            if (ProceedureDialog.ProceedureDialogObject != null && IsDataLoading == false)
                ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this.ParentControl);

            // Runs on every change; while IsSettingData is true it only disables Next.
            CheckIfReadyForContinue();
        }
        /// <summary>
        /// Updates the sample text of the changed row, reports the change to the dialog and
        /// re-evaluates Next.
        /// </summary>
        private void SourceColumnComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changed !
            if (IsDataLoading == false)
            	IsDataLoaded = false;

            // Is important for sample data processing

            int CurrentIndex = SourceColumnStackPanel.Children.IndexOf(sender as ComboBox);
            // -1 when the combo is not in the panel, so no sample text is written.
            if (CurrentIndex >= 0)
            {
                // "Empty" or no selection leaves the row's sample text blank.
                if ((((ComboBox)sender).SelectedItem != null) && (((ComboBox)sender).SelectedItem.ToString() != "Empty"))
                {
                    // Source index j pairs with SampleDataList[j]; an index at or beyond its
                    // length, such as "Empty" at the end, gives a blank text.
                    if (((ComboBox)sender).SelectedIndex < SampleDataList.Count)
                        ((TextBlock)SampleDataColumnStackPanel.Children[CurrentIndex]).Text = SampleDataList[((ComboBox)sender).SelectedIndex];
                    else
                        ((TextBlock)SampleDataColumnStackPanel.Children[CurrentIndex]).Text = "";
                }
                else
                    ((TextBlock)SampleDataColumnStackPanel.Children[CurrentIndex]).Text = "";
            }

            // Report the critical Change (Values that are required to be Compared in the files
            if (ProceedureDialog.ProceedureDialogObject != null && IsDataLoading == false)
                ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this.ParentControl);

            // Re-evaluates Next after every source change.
            CheckIfReadyForContinue();
        }

        /// <summary>
        /// Validates the gathered mapping: it takes CurrentInfo.TargetColumns and SourceColumns
        /// (internal names per row) and returns true only when the counts agree, every target
        /// appears once, every source is known and every required target has a source other than
        /// "Empty".
        /// </summary>
        private bool CheckIfDataWasSetCorrectly(List<string> RealTargetListFieldsNames, List<string> RealSourceListFieldsNames)
        {
            // Null lists come from the failure paths that invalidate CurrentInfo.
            if (RealTargetListFieldsNames == null || RealSourceListFieldsNames == null)
                return false;

            // Missed element OF ONE IS MISSED
            if (RealTargetListFieldsNames.Count != RealSourceListFieldsNames.Count)
                return false;
            // -----------------------------------
            if (StartTargetListFieldsInternalNames.Count != RealTargetListFieldsNames.Count)
                return false;
            // Create a CLONE to remove information without DAMAGING the original List
            List<string> OriginalList = new List<string>(StartTargetListFieldsInternalNames), SubmittedList = new List<string>(RealTargetListFieldsNames);
            // Run trough the WHOLE List
            for (int i = 0; i < StartTargetListFieldsInternalNames.Count; ++i)
            {   // Element not contained -> LIST Invalid -> Terminate
                // Matches as multisets: each expected target internal name must appear in the
                // submitted list and is removed once found, so a duplicate leaves another name
                // unfound and fails.
                if (SubmittedList.IndexOf(OriginalList[0]) != -1)
                { // Everything is normal - Go further and remove the item from the list
                    // Removing from the copies leaves StartTargetListFieldsInternalNames and the
                    // CurrentInfo lists unchanged.
                    SubmittedList.RemoveAt(SubmittedList.IndexOf(OriginalList[0]));
                    OriginalList.RemoveAt(0);
                }
                else if (SubmittedList.IndexOf(OriginalList[0].Remove(OriginalList[0].Length - 1)) != -1)
                {
                    // Also accepts the expected name minus its last character, e.g. an expected
                    // "Title*" matches a submitted "Title".
                    SubmittedList.RemoveAt(SubmittedList.IndexOf(OriginalList[0].Remove(OriginalList[0].Length - 1)));
                    OriginalList.RemoveAt(0);
                }
                else
                {
                    // A target internal name with no counterpart, such as the "Invalid Field Name"
                    // written by GatherDataFromGUI, fails the check.
                    return false;
                }
            }
            
            // Source entries may repeat, so every occurrence of each known internal name, "Empty"
            // included, is removed.
            OriginalList = new List<string>(StartSourceListFieldsInternalNames);
            // The source column check uses internal names only; the sample text plays no part in
            // it.
            SubmittedList = new List<string>(RealSourceListFieldsNames);// Get Rid of the Sample data - so if it was Changedd - It's not a problem
            
            // Whatever stays in SubmittedList after these removals is not a known source field.
            for (int i = 0; i < OriginalList.Count; ++i)
            {
                // The while removes every duplicate of the same name, e.g. ["A","A","Empty"]
                // against known ["A","Empty"] leaves nothing.
                while (SubmittedList.IndexOf(OriginalList[i]) >= 0)
                    SubmittedList.RemoveAt(SubmittedList.IndexOf(OriginalList[i]));
            }
            // Or It's NOT a subset list or NOT a duplicate list
            if (SubmittedList.Count != 0)
                return false;

            // Every required target field must be mapped to a source column other than "Empty"
            for (int i = 0; i < TargetListNessesaryFields.Count; ++i)
            {
                // Row index of the required target in the submitted mapping, or -1 if it is not
                // found.
                int index = -1;
                // The required title plus "*" is looked up among the display names and translated
                // to its internal name, e.g. "Title" finds "Title*" and its internal name "Title".
                for (int currentId = 0; currentId < RealTargetListFieldsNames.Count; ++currentId)
                {
                    // Required fields for targetColumn are saved now in a InternalName naming style
                    if (RealTargetListFieldsNames[currentId] == StartTargetListFieldsInternalNames[StartTargetListFieldsNames.IndexOf(TargetListNessesaryFields[i] + "*")] || RealTargetListFieldsNames[currentId].Remove(RealTargetListFieldsNames[currentId].Length - 1) == StartTargetListFieldsInternalNames[StartTargetListFieldsNames.IndexOf(TargetListNessesaryFields[i] + "*")])
                    {
                        // Only the first row holding the required target is checked.
                        index = currentId;
                        break;
                    }
                }
                
                // Fails when the required target is missing or its row maps to "Empty", e.g. a
                // required "Title" row left on "Empty" keeps Next disabled.
                if (index < 0 || (index >= 0 && RealSourceListFieldsNames[index] == "Empty"))
                    return false;
            }
            
            // Every structural and required-field check passed.
            return true;    // good answer obtained
        }

        /// <summary>
        /// Copies the current selections into CurrentInfo as internal names, one per row, rewrites
        /// FieldTypes by row, and stores the shared lists as the saved configuration used by
        /// SetLoadedData and CheckIfSaveFileIsCorrect.
        /// </summary>
        private void GatherDataFromGUI()
        {
            // Refresh
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns = new List<string>();
            // Runs over the target panel rows; CurrentInfo.FieldTypes must already have at least
            // this many entries because it is written by index.
            for (int i = 0; i < TargetColumnStackPanel.Children.Count; ++i)
            {
                // Items are strings, so the selected item is a display title, possibly with "*".
                string CurrentVal = (string)((ComboBox)TargetColumnStackPanel.Children[i]).SelectedItem;

                if (CurrentVal != null)
                {
                    // The display title is translated to its internal name through its position in
                    // the parallel lists.
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns.Add(StartTargetListFieldsInternalNames[StartTargetListFieldsNames.IndexOf(CurrentVal)]);
                    // The type follows the chosen target, not the row, e.g. if row 0 shows target
                    // entry 1, FieldTypes[0] becomes StartListFieldsTypes[1]; reading from the
                    // separate copy keeps earlier rows' overwrites out of the lookup.
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes[i] = StartListFieldsTypes[StartTargetListFieldsNames.IndexOf(CurrentVal)];
                }
                else
                {
                    // A row without a selection is recorded under a name that
                    // CheckIfDataWasSetCorrectly does not find, so validation fails.
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns.Add("Invalid Field Name");
                    // SPFieldType.Error is recorded as the type of a row with no target selected.
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldTypes[i] = SPFieldType.Error;
                }
            }

            // Refresh
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns = new List<string>();
            // Runs over the source panel rows in the same row order as the target rows.
            for (int i = 0; i < SourceColumnStackPanel.Children.Count; ++i)
            {
                // The display title chosen for this row, or "Empty".
                string CurrentVal = (string)((ComboBox)SourceColumnStackPanel.Children[i]).SelectedItem;
                
                // "Empty" is stored as-is, which matches its own internal name.
                if (CurrentVal == "Empty")
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns.Add(CurrentVal);
                else
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns.Add(StartSourceListFieldsInternalNames[StartSourceListFieldsNames.IndexOf(CurrentVal)]);
            }
            // Add data
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartTargetListFieldsNames_ConfigSavedInfo = StartTargetListFieldsNames;
            // These are references, not copies, so later changes to the shared lists also appear
            // in the saved info.
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartSourceListFieldsNames_ConfigSavedInfo = StartSourceListFieldsNames;
            // The sample list holds one entry fewer than the source names, which
            // CheckIfSaveFileIsCorrect expects.
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.SampleDataListContent_ConfigSavedInfo = SampleDataList;
            // From SetData()
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartListFieldsTypes_ConfigSavedInfo = StartListFieldsTypes;
            // The required titles and both internal-name lists are saved as well, so SetLoadedData
            // can rebuild the table without reading the sites.
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListNessesaryFields_ConfigSavedInfo = TargetListNessesaryFields;
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartTargetListFieldsInternalNames_ConfigSavedInfo = StartTargetListFieldsInternalNames;
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.StartSourceListFieldsInternalNames_ConfigSavedInfo = StartSourceListFieldsInternalNames;
        }
        /// <summary>
        /// Checks a configuration loaded into CurrentInfo before it is restored; each failed check
        /// logs, shows a message box and returns false.
        /// </summary>
        private bool CheckIfSaveFileIsCorrect()
        {
            // A reference to CurrentInfo itself, so the checks read the loaded lists directly.
            InfoForShare InfoToCheck = ProceedureDialog.ProceedureDialogObject.CurrentInfo;

            // Target and source columns must pair up row by row.
            if (InfoToCheck.TargetColumns.Count != InfoToCheck.SourceColumns.Count)
            {
                // Log
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Invalid input file: Number of target columns differs from number of source columns");

                // Message
                System.Windows.MessageBox.Show("Invalid input file: Number of target columns differs from number of source columns", "Loading error", MessageBoxButton.OK, MessageBoxImage.Stop);
                return false;
            }

            // One field type is required per target row.
            if (InfoToCheck.TargetColumns.Count != InfoToCheck.FieldTypes.Count)
            {
                // Log
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Invalid input file: Number of target columns differs from number of field types elements");

                // Message
                System.Windows.MessageBox.Show("Invalid input file: Number of target columns differs from number of field types elements", "Loading error", MessageBoxButton.OK, MessageBoxImage.Stop);
                return false;
            }

            // The saved source names include the appended "Empty" entry and the samples do not,
            // e.g. 3 samples must come with 4 source names.
            if (InfoToCheck.StartSourceListFieldsNames_ConfigSavedInfo.Count != InfoToCheck.SampleDataListContent_ConfigSavedInfo.Count + 1) // MISSED EMPTY ELEMT
            {
                // Log
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Invalid input file: Number of source columns differs from number of sample data elements");

                // Message
                System.Windows.MessageBox.Show("Invalid input file: Number of source columns differs from number of sample data elements", "Loading error", MessageBoxButton.OK, MessageBoxImage.Stop);
                return false;
            }

            // Every saved target column must be a known target internal name.
            for (int i = 0; i < InfoToCheck.TargetColumns.Count; ++i)
            {
                if (InfoToCheck.StartTargetListFieldsInternalNames_ConfigSavedInfo.IndexOf(InfoToCheck.TargetColumns[i]) < 0)
                {
                    // Log
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Invalid input file: One or more target columns has invalid type");

                    // Message
                    System.Windows.MessageBox.Show("Invalid input file: One or more target columns has invalid type", "Loading error", MessageBoxButton.OK, MessageBoxImage.Stop);
                    return false;
                }
            }

            // Every saved source column must be a known source internal name, "Empty" included.
            for (int i = 0; i < InfoToCheck.SourceColumns.Count; ++i)
            {
                if (InfoToCheck.StartSourceListFieldsInternalNames_ConfigSavedInfo.IndexOf(InfoToCheck.SourceColumns[i]) < 0)
                {
                    // Log
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Invalid input file: One or more source columns has invalid type");

                    // Message
                    System.Windows.MessageBox.Show("Invalid input file: One or more source columns has invalid type", "Loading error", MessageBoxButton.OK, MessageBoxImage.Stop);
                    return false;
                }
            }



            // All structural checks passed; required-field coverage is checked later by
            // CheckIfDataWasSetCorrectly.
            return true;
        }
        /// <summary>
        /// Restores a configuration loaded into CurrentInfo: an invalid one shows the page in its
        /// error state and returns false, a valid one is rebuilt through SetData with IsDataLoading
        /// set; the result is whether that rebuild threw.
        /// </summary>
        public bool CheckIfLoadedCorrectly()
        {
            // Structural validation runs before any restore flag is set.
            if (CheckIfSaveFileIsCorrect() == false)
            {
                // Clears the snapshot, asks the parent to show the page and switches to the error
                // view with the table hidden, the same view as the analysis failure path.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate()
                {   // set flag as correct, when the load task has ended - the method should alert the user with corresponding message box
                    // Is needed for back button, when back button is pressed no correctnes checks are available and the default init message box has to be shown
                    // alert discoveres this
                    this.Component_SaveLoadedSettings();
                    ParentControl.SetListAssocConfigVisibile();

                    try
                    {
                        Uri resourceLocater = new Uri("icons\\Failed.png", System.UriKind.RelativeOrAbsolute);
                        System.IO.Stream resourcestream = System.Windows.Application.GetResourceStream(resourceLocater).Stream;

                        pictureBoxLoading.Image = new System.Drawing.Bitmap(resourcestream);
                        pictureBoxLoading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;

                        StatusTB.Text = "Error";
                    }
                    catch (Exception e)
                    {
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Loading image 'Failed.png' failed with exception: '" + e.Message + "'");
                        System.Windows.MessageBox.Show("Error loading image 'Failed.png'. See log file for details.", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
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
                });

                return false;
            }

            // IsDataLoaded set makes CheckIfReadyForContinue skip gathering and validation.
            this.IsDataLoaded = true;
            // IsDataLoading set makes SetData take the SetLoadedData path and stops changes from
            // being reported to the dialog.
            this.IsDataLoading = true;
            // Assigned inside the synchronous Invoke below, so its final value is known before the
            // return.
            bool LoadRes = true;

            // Everything runs on the UI thread through a synchronous Invoke.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate() 
            {
                bool res = true;
                try
                {
                    // Content is shown and the snapshot cleared before SetData runs.
                    HideStatusShowContent();
                    this.Component_SaveLoadedSettings();
                    ParentControl.SetListAssocConfigVisibile();
                    // SystemIdle is the lowest dispatcher priority, so IsDataLoading stays true
                    // until the Normal and Render callbacks queued during SetData have run.
                    SetData();

		            // Bugtracker 1955
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.SystemIdle, (Action)delegate { IsDataLoading = false; });
                }
                catch (Exception e)
               {
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Loading ListAssociates Data failed with exception: '" + e.Message + "'");
                    System.Windows.MessageBox.Show("There are some errors occured while loading lists association data. Please check your save File or contact system administrator. Also you can refresh lists association information", "Loading error", MessageBoxButton.OK, MessageBoxImage.Stop);
                    res = false;
                }

                // Passes the outcome out of the dispatcher callback.
                LoadRes = res;
            });

            // Invoke has finished, so LoadRes holds the result of the callback.
            return LoadRes;
        }

        /// <summary>
        /// Sets the Next button state from the current table; it disables Next while IsSettingData
        /// is true or the mapping fails validation, and enables it otherwise unless a load is in
        /// progress.
        /// </summary>
        public void CheckIfReadyForContinue()
        {
            // During a rebuild the table can be incomplete, so Next is disabled without reading
            // it.
            if (IsSettingData)
            {
                ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                return;
            }

            // Just to be safe - WHEN ALLREADY SWITCHED means Should NOT change ANY ENABLE CONDITIONS
            // SHOULD BE THE LAST THING IN EVERY THREAD
            if (this.Parent != null)
            {
                // IF Data was Loaded JUST DON'T CHECK IT
                if (!IsDataLoaded)
                    this.GatherDataFromGUI();
                // Have to check EVERY TIME 
                if (!IsDataLoaded && !this.CheckIfDataWasSetCorrectly(ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetColumns, ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceColumns))
                {
                    // Invalid mapping: Next is disabled.
                    ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                    return;
                }
                // While a saved configuration is loading, Next is neither enabled nor disabled
                // here.
                if (!IsDataLoading)
                    ProceedureDialog.ProceedureDialogObject.MakeNextButEnabled();

            }
        }

        /// <summary>
        /// Clears the snapshot taken after the last fill; SetData compares CurrentInfo against it
        /// to decide whether to rebuild.
        /// </summary>
        public void Component_SaveLoadedSettings()
        {
            // Setting it to null leaves no snapshot for SetData to compare against.
            prevInfo = null;
        }
        
        /// <summary>
        /// Double-clicking a splitter fits the grid column to its left to its widest row or header,
        /// without the 10-unit padding AutomaticallySetWidthOfColumns adds.
        /// </summary>
        private void GridSplitter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Splitters sit in the odd grid columns, so column - 1 is the content column to their
            // left.
            var column = Grid.GetColumn(sender as GridSplitter);
            // Width floor; a column whose measured content is narrower still gets at least 2.
            double width = 2;

            // Grid columns 0, 2 and 4 hold the target, source and sample panels; any other value
            // skips measuring and the column is set to the floor of 2.
            switch (column - 1)
            {   // Target Column section
                // The target column measures its combos and header.
                case 0:
                    for (int i = 0; i < TargetColumnStackPanel.Children.Count; ++i)
                    {
                        ((ComboBox)TargetColumnStackPanel.Children[i]).Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                        width = Math.Max(width, ((ComboBox)TargetColumnStackPanel.Children[i]).DesiredSize.Width);
                    }
                    TargetColumnTB.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                    width = Math.Max(width, TargetColumnTB.DesiredSize.Width);
                    break;//Source Column
                // The source column measures its combos and header.
                case 2:
                    for (int i = 0; i < SourceColumnStackPanel.Children.Count; ++i)
                    {
                        ((ComboBox)SourceColumnStackPanel.Children[i]).Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                        width = Math.Max(width, ((ComboBox)SourceColumnStackPanel.Children[i]).DesiredSize.Width);
                    }
                    SourceColumnTB.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                    width = Math.Max(width, SourceColumnTB.DesiredSize.Width);
                    break;//Sample Column
                // The sample column measures its text blocks and header.
                case 4:
                    for (int i = 0; i < SampleDataColumnStackPanel.Children.Count; ++i)
                    {
                        ((TextBlock)SampleDataColumnStackPanel.Children[i]).Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                        width = Math.Max(width, ((TextBlock)SampleDataColumnStackPanel.Children[i]).DesiredSize.Width);
                    }
                    SampleDataColumnTB.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                    width = Math.Max(width, SampleDataColumnTB.DesiredSize.Width);
                    break;
            }

            // Sets the width of the column left of the splitter, e.g. the splitter in grid column
            // 3 sizes the source column.
            MappingGrid.ColumnDefinitions[column - 1].Width = new System.Windows.GridLength(width);
        }
    }
}
