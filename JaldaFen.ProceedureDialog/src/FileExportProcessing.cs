using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint;
using OnlineClaims = JaldaFen.ProceedureDialog.MsOnlineClaims;
using ListItem = Microsoft.SharePoint.Client.ListItem;
using ListItemCollection = Microsoft.SharePoint.Client.ListItemCollection;

namespace JaldaFen.ProceedureDialog
    {
    /// <summary>
    /// Export counterpart of FileImportProcessing. ExportList writes a list to an XML or CSV file,
    /// and DownloadFilesFromLib writes a document library to a folder or to an XML package. What
    /// it writes is what FileImportProcessing reads back: the list XML of DeserializeFromXML, the
    /// CSV of DeserializeFromCSV and the package of ShareFilesInLib.
    /// </summary>
    public class FileExportProcessing
        {
        #region Singleton and state
        /// <summary>
        /// All access to the shared instance goes through this lock. The instance's own state is
        /// not guarded, so only one export should run at a time.
        /// </summary>
        private static Object FileExportProcessingObject_Locker = new Object();
        private static FileExportProcessing _FileExportProcessingObject = new FileExportProcessing();
        public static FileExportProcessing FileExportProcessingObject
            {
            get
                {
                lock (FileExportProcessingObject_Locker) return _FileExportProcessingObject;
                }
            }
        private DefaultProgress Progress;
        private bool IsConsoleMode = false;
        private bool IsErrorsSkipMode = true;
        private Dispatcher CurDispatcher;
        private InfoForShare CurrentInfo;
        private SPUserToken CurrentUserToken;
        private NetworkCredential CurrentUserCredentials;
        private bool IsCurrentSiteHasGenericType;
        private ConnectionTypes ConnectionType;
        private DateTime LastActionTime;
        private int SuccessItemsNum = 0;
        private int WithoutAttachmentsItemsNum = 0;
        private int FailedItems = 0;
        private int RenamedItems = 0;
        private int SkippedItems = 0;
        private int TotalItems = 0;
        public FileExportProcessing()
            {
            }
        #endregion

        #region Initialization
        /// <summary>
        /// GUI mode. The connection, credentials and source come from the first site chosen in the
        /// dialog, and progress is shown in the window through the dispatcher.
        /// </summary>
        public void Initialize(DefaultProgress _Progress, Dispatcher _CurDispatcher)
            {
            IsConsoleMode = false;
            Progress = _Progress;
            CurDispatcher = _CurDispatcher;
            CurrentUserToken = ProceedureDialog.ProceedureDialogObject.CurrentFirstUserToken;
            CurrentUserCredentials = ProceedureDialog.ProceedureDialogObject.CurrentFirstUserCredentials;
            IsCurrentSiteHasGenericType = ProceedureDialog.ProceedureDialogObject.IsFirstSiteHasGenericType;
            CurrentInfo = ProceedureDialog.ProceedureDialogObject.CurrentInfo;
            ConnectionType = ProceedureDialog.ProceedureDialogObject.FirstSiteConnectionType;
            }
        /// <summary>
        /// Console mode. Progress and the dispatcher are never touched, so they can stay null. With
        /// isErrorsSkipMode false (/abortonerror) the first file that fails ends the download.
        /// </summary>
        public void InitializeConsoleMode(SPUserToken _CurrentUserToken, NetworkCredential _CurrentUserCredentials, bool _IsCurrentSiteHasGenericType, ConnectionTypes _ConnectionType, InfoForShare _CurrentInfo, bool isErrorsSkipMode)
            {
            IsConsoleMode = true;
            CurrentUserToken = _CurrentUserToken;
            CurrentUserCredentials = _CurrentUserCredentials;
            IsCurrentSiteHasGenericType = _IsCurrentSiteHasGenericType;
            CurrentInfo = _CurrentInfo;
            IsErrorsSkipMode = isErrorsSkipMode;
            ConnectionType = _ConnectionType;
            }
        #endregion

        #region Messages and progress
        /// <summary>
        /// Writes one line to the console or to the progress log box, and to the log file.
        /// </summary>
        private void ShowMessage(string message)
            {
            if (IsConsoleMode)
                {
                Console.WriteLine(message);
                }
            else
                {
                CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                    Progress.ProgressLogTextBox.Text += "\n" + message;
                    Progress.ProgressLogScrollViewer.ScrollToBottom();
                    }));
                }
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + message);
            }
        /// <summary>
        /// Every downloaded or skipped file goes through here. The percentage is PassedFilesCount *
        /// 100 / FilesCount in integer math.
        /// </summary>
        private void CommonFileAddedActions()
            {
            SuccessItemsNum++;
            if (!IsConsoleMode)
                {
                DefaultProgress.SuccessItems++;
                Progress.Counter = Progress.PassedFilesCount * 100 / Progress.FilesCount;
                CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                    Progress.updateProgress();
                    }));
                }
            }
        private void SuccessFileAddedActions(string SourceFileName, string NewName)
            {
            CommonFileAddedActions();
            // The seconds are measured from LastActionTime, which is reset after each message.
            ShowMessage("File \"" + SourceFileName + "\" has been downloaded (" + SuccessItemsNum + " of " + TotalItems + ") in " + (DateTime.Now - LastActionTime).TotalSeconds.ToString("0.##") + " seconds. New name of the file - '" + NewName + "'");
            LastActionTime = DateTime.Now;
            }
        private void SkippedFileAddedActions(string SourceFileName)
            {
            CommonFileAddedActions();
            ShowMessage("File \"" + SourceFileName + "\" skipped, a local file with this name exists (" + SuccessItemsNum + " of " + TotalItems + ")");
            LastActionTime = DateTime.Now;
            }
        private void FilesStatisticWritingActions()
            {
            ShowMessage(SuccessItemsNum + " files processed, " + RenamedItems + " renamed, " + SkippedItems + " skipped. " + FailedItems + " errors. " + TotalItems + " total.");
            LastActionTime = DateTime.Now;
            }
        /// <summary>
        /// A file that could not be downloaded is logged and counted as failed. A cancel (thread
        /// abort) is only reported.
        /// </summary>
        private void FileErrorActions(string SourceFileName, Exception ex)
            {
            if (!ex.Message.Contains("Thread was being aborted."))
                {
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tFile \"" + SourceFileName + "\" was not processed due to error (" + SuccessItemsNum + " of " + TotalItems + "). Error message: '" + ex.Message + "'");
                FailedItems++;
                FilesStatisticWritingActions();
                if (!IsConsoleMode)
                    {
                    Progress.ShareErrors.Add(new ShareErrorsResult(-1, "File \"" + SourceFileName + "\" was not processed due to error. Error message: '" + ex.Message + "'"));
                    Progress.Counter = Progress.PassedFilesCount * 100 / Progress.FilesCount;
                    CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                        Progress.updateProgress();
                        }));
                    }
                }
            else
                {
                if (IsConsoleMode)
                    {
                    Console.WriteLine("You have canceled data transer. Some information may be exported incorrectly.");
                    }
                else
                    {
                    CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                        Progress.ProgressLogTextBox.Text += "\n" + "You have canceled data transer. Some information may be exported incorrectly.";
                        Progress.ProgressLogScrollViewer.ScrollToBottom();
                        }));
                    }
                }
            }
        private void ProgressTextActions(string Unit)
            {
            if (!IsConsoleMode)
                {
                CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                    Progress.updateProgressText(SuccessItemsNum + " of " + TotalItems + " " + Unit + " processed");
                    }));
                }
            }
        /// <summary>
        /// Sets the totals once the files are counted, before the first file is written.
        /// </summary>
        private void FilesCountedActions()
            {
            if (IsConsoleMode)
                {
                Console.WriteLine(TotalItems + " files found in the library '" + CurrentInfo.SourceListName + "'");
                }
            else
                {
                Progress.FilesCount = TotalItems;
                DefaultProgress.SuccessItems = 0;
                DefaultProgress.TotalItems = TotalItems;
                CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                    Progress.updateProgressText("0 of " + TotalItems + " files processed");
                    }));
                }
            }
        /// <summary>
        /// Reports the end of a run: the console gets the result (and the log path when something
        /// failed), the window gets the result page, and both get the result in the log.
        /// </summary>
        private void FinishedActions(bool IsSuccessful, string Result, DateTime StartTime)
            {
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + Result);
            if (IsConsoleMode)
                {
                if (!IsSuccessful)
                    {
                    Console.WriteLine("View log File at: " + Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + ProgrammInfo.ProgrammName + "\\" + ProgrammInfo.ProgrammName + ".log");
                    }
                Console.WriteLine(Result);
                }
            else
                {
                DefaultProgress.TotalExpendedSeconds = (DateTime.Now - StartTime).TotalSeconds;
                CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                    Progress.updateProgressText(Result);
                    Progress.updateFinished(Result, Progress.ShareErrors);
                    Progress.ProgressLogTextBox.Text += "\n" + Result;
                    Hyperlink LogLink = new Hyperlink();
                    LogLink.Inlines.Add("View log File");
                    // A WPF Hyperlink raises RequestNavigate only when NavigateUri is set. The
                    // handler ignores the URI and opens the log file in Notepad.
                    LogLink.NavigateUri = new Uri("http://www.google.com");
                    LogLink.RequestNavigate += new RequestNavigateEventHandler((sender, args) =>
                        {
                        System.Diagnostics.Process.Start("notepad.exe", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + ProgrammInfo.ProgrammName + "\\" + ProgrammInfo.ProgrammName + ".log");
                        });
                    Paragraph LogParagraph = new Paragraph();
                    LogParagraph.Inlines.Add(LogLink);
                    Progress.ProgressLogLinkTextBox.Document.Blocks.Add(LogParagraph);
                    Progress.ProgressLogScrollViewer.ScrollToBottom();
                    }));
                }
            }
        #endregion

        #region Common XML pieces
        /// <summary>
        /// One Field element as DeserializeFromXML, ListAssociatesXMLConfiguration and the library
        /// import read it: Title, InternalName, Type (an SPFieldType name) and Required ("True" or
        /// "False") attributes, and the value as text.
        /// </summary>
        private XElement CreateFieldXElement(string Title, string InternalName, string Type, bool Required, string Value)
            {
            return new XElement("Field",
                new XAttribute("Title", Title),
                new XAttribute("InternalName", InternalName),
                new XAttribute("Type", Type),
                new XAttribute("Required", Required.ToString()),
                Value ?? "");
            }
        /// <summary>
        /// SPPermissions element: one Permission per principal, named by PermissionName, with one
        /// RoleDefinitionBindingName child per role (an SPRoleType name). The list import reads
        /// only children of that name; the library import reads every child.
        /// </summary>
        private XElement CreatePermissionsXElement(List<Permission> ItemPermissions)
            {
            XElement PermissionsXElement = new XElement("SPPermissions");
            foreach (Permission CurPermission in ItemPermissions)
                {
                XElement PermissionXElement = new XElement("Permission", new XAttribute("PermissionName", CurPermission.MemberName));
                foreach (SPRoleType CurRoleType in CurPermission.RoleDefinitionBindingsTypes)
                    {
                    PermissionXElement.Add(new XElement("RoleDefinitionBindingName", CurRoleType.ToString()));
                    }
                PermissionsXElement.Add(PermissionXElement);
                }
            return PermissionsXElement;
            }
        #endregion

        #region List export
        /// <summary>
        /// Writes the item's attachments into ItemDir and puts their full paths, joined with "|",
        /// into the Attachments field, which is how DeserializeFromXML finds them. Returns false
        /// when an attachment could not be written; the item is then exported without it.
        /// </summary>
        private bool SaveItemAttachments(ListItemData Item, string ItemDir)
            {
            bool IsSaved = true;
            foreach (StringFieldItem CurField in Item.ItemFieldsData)
                {
                if (CurField.FieldType == SPFieldType.Attachments)
                    {
                    List<string> AttachmentPaths = new List<string>();
                    foreach (var CurAttachment in CurField.Attachments)
                        {
                        try
                            {
                            Directory.CreateDirectory(ItemDir);
                            string AttachmentPath = Path.Combine(ItemDir, CurAttachment.Name);
                            System.IO.File.WriteAllBytes(AttachmentPath, CurAttachment.File);
                            AttachmentPaths.Add(AttachmentPath);
                            }
                        catch (Exception ex)
                            {
                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tAttachment \"" + CurAttachment.Name + "\" was not saved to '" + ItemDir + "'. Error message: '" + ex.Message + "'");
                            IsSaved = false;
                            }
                        }
                    CurField.FieldItem = string.Join("|", AttachmentPaths);
                    }
                }
            return IsSaved;
            }
        /// <summary>
        /// The list as XML: root TypeOfOperation "List" or "DiscussionBoard", the list settings
        /// (XListSettings, ListCustomTemplate.CreateXml), then one ListItem per item in the order
        /// read, so that a reply's ItemFieldsDataRelativeParentItemId is the position of its
        /// thread. Every ListItem carries all fields, the fixed ContentTypeId, FileDirRef,
        /// FileLeafRef (and ThreadIndex) first; SPPermissions only when permissions are preserved.
        /// </summary>
        private void WriteListXML(List<ListItemData> Items, List<List<Permission>> Permissions, ListCustomTemplate LCT)
            {
            XElement RootXElement = new XElement("ListExport", new XAttribute("TypeOfOperation", LCT.ListType == (int)SPListTemplateType.DiscussionBoard ? "DiscussionBoard" : "List"));
            RootXElement.Add(LCT.CreateXml());
            for (int k = 0; k < Items.Count; k++)
                {
                XElement ItemXElement = new XElement("ListItem",
                    new XAttribute("IsReply", Items[k].isReply.ToString()),
                    new XAttribute("ItemFieldsDataRelativeParentItemId", Items[k].ItemFieldsDataRelativeParentItemId.ToString()));
                foreach (StringFieldItem CurField in Items[k].ItemFieldsData)
                    {
                    ItemXElement.Add(CreateFieldXElement(CurField.Title, CurField.FieldInternalName, CurField.FieldType.ToString(), CurField.Required, CurField.FieldItem));
                    }
                if (CurrentInfo.IsPreservePermissions)
                    {
                    ItemXElement.Add(CreatePermissionsXElement(Permissions[k]));
                    }
                RootXElement.Add(ItemXElement);
                }
            RootXElement.Save(CurrentInfo.FilePath);
            }
        /// <summary>
        /// A CSV value always in quotes, a quote inside doubled. Quoting every cell keeps the
        /// reader's row breaks, which it finds only after a closing quote or in an unquoted cell.
        /// </summary>
        private string QuoteCSVValue(string Value)
            {
            return CurrentInfo.Quote + (Value ?? "").Replace(CurrentInfo.Quote, CurrentInfo.Quote + CurrentInfo.Quote) + CurrentInfo.Quote;
            }
        /// <summary>
        /// The list as CSV: the field titles as the heading row when IsCSVFileContainsHeadings
        /// (also for an empty list), then one row per item (ExportList leaves folders out), cells joined with
        /// FieldSeparator and rows with CRLF. The fixed ContentTypeId, FileDirRef, FileLeafRef
        /// (and ThreadIndex) entries at the front of each item are not written; CSV import has no
        /// place for them.
        /// </summary>
        private void WriteListCSV(List<ListItemData> Items)
            {
            List<string> Rows = new List<string>();
            if (CurrentInfo.IsCSVFileContainsHeadings)
                {
                Rows.Add(string.Join(CurrentInfo.FieldSeparator, CommonExchangeMethods.CommonExchangeMethodsObject.SourceTitles.ConvertAll(QuoteCSVValue)));
                }
            for (int k = 0; k < Items.Count; k++)
                {
                List<StringFieldItem> Fields = Items[k].ItemFieldsData;
                int FirstDataField = (Fields.Count > 3 && Fields[3].FieldInternalName == "ThreadIndex") ? 4 : 3;
                List<string> Cells = new List<string>();
                for (int i = FirstDataField; i < Fields.Count; i++)
                    {
                    Cells.Add(QuoteCSVValue(Fields[i].FieldItem));
                    }
                Rows.Add(string.Join(CurrentInfo.FieldSeparator, Cells));
                }
            System.IO.File.WriteAllText(CurrentInfo.FilePath, string.Join("\r\n", Rows), Encoding.UTF8);
            }
        /// <summary>
        /// Entry point for the list export. It reads SourceListName with every visible, writable
        /// field (one-site mode of the shared readers), saves the attachments into "Exported
        /// Files" beside FilePath when IsAttchmentsSholdBeExported, and writes FilePath as XML or
        /// CSV. A discussion board can go to XML only.
        /// </summary>
        public void ExportList()
            {
            DateTime StartTime = DateTime.Now;
            LastActionTime = StartTime;
            SuccessItemsNum = 0;
            WithoutAttachmentsItemsNum = 0;
            FailedItems = 0;
            RenamedItems = 0;
            SkippedItems = 0;
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tExportList started");
            if (!IsConsoleMode)
                {
                DefaultProgress.StartTime = StartTime;
                CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                    Progress.updateProgressText("Receiving data from the list. Please wait...");
                    }));
                }
            ShowMessage("Starting to receive data from the list '" + CurrentInfo.SourceListName + "'");
            List<ListItemData> Items = null;
            List<List<Permission>> Permissions = null;
            ListCustomTemplate LCT = null;
            switch (ConnectionType)
                {
                case ConnectionTypes.SPSiteConnection:
                    Items = CommonExchangeMethods.CommonExchangeMethodsObject.SP_GetDataFromSourceSite(true, CurrentInfo, CurrentUserToken, CurrentUserToken, ref LastActionTime, out Permissions, out LCT);
                    break;
                case ConnectionTypes.ClientContext:
                    Items = CommonExchangeMethods.CommonExchangeMethodsObject.CC_GetDataFromSourceSite(true, CurrentInfo, IsCurrentSiteHasGenericType, IsCurrentSiteHasGenericType, CurrentUserCredentials, CurrentUserCredentials, ref LastActionTime, out Permissions, out LCT);
                    break;
                }
            if (LCT.ListType == (int)SPListTemplateType.DiscussionBoard && CurrentInfo.FileDataContainerType == FileDataContainerTypes.CSV)
                {
                throw new Exception("Discussion board can be exported to lists or XML file only.");
                }
            if (CurrentInfo.FileDataContainerType == FileDataContainerTypes.CSV)
                {
                // A CSV has no place for folders, so they are neither written nor counted.
                Items.RemoveAll(I => Convert.ToString(I.ItemFieldsData[0].Item).StartsWith(SPBuiltInContentTypeId.Folder.ToString()));
                }
            TotalItems = Items.Count;
            ShowMessage("Data from the list has been received: " + TotalItems + " items");
            if (!IsConsoleMode)
                {
                // Reading the list counts as the first 5 percent of the progress bar.
                Progress.Counter = 5;
                DefaultProgress.TotalItems = TotalItems;
                DefaultProgress.SuccessItems = 0;
                DefaultProgress.WithoutAttachItems = 0;
                CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                    Progress.updateProgress();
                    Progress.updateProgressText("Writing the output File");
                    }));
                }
            LastActionTime = DateTime.Now;
            // The folder beside the file; each item's attachments go into a subfolder named after
            // the item's number in the file.
            string ExportRoot = Path.GetDirectoryName(CurrentInfo.FilePath) + "\\" + "Exported Files";
            for (int k = 0; k < Items.Count; k++)
                {
                if (SaveItemAttachments(Items[k], Path.Combine(ExportRoot, (k + 1).ToString())))
                    {
                    SuccessItemsNum++;
                    if (!IsConsoleMode)
                        {
                        DefaultProgress.SuccessItems++;
                        }
                    }
                else
                    {
                    WithoutAttachmentsItemsNum++;
                    ShowMessage("Item " + (k + 1) + " is exported without some of its attachments (see log file for details).");
                    if (!IsConsoleMode)
                        {
                        DefaultProgress.WithoutAttachItems++;
                        Progress.ShareErrors.Add(new ShareErrorsResult(k, "Item " + (k + 1) + " is exported without some of its attachments."));
                        }
                    }
                if (!IsConsoleMode)
                    {
                    Progress.Counter = 5 + (k + 1) * 95 / Items.Count;
                    CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                        Progress.updateProgress();
                        }));
                    }
                ProgressTextActions("items");
                }
            switch (CurrentInfo.FileDataContainerType)
                {
                case FileDataContainerTypes.XML:
                    WriteListXML(Items, Permissions, LCT);
                    break;
                case FileDataContainerTypes.CSV:
                    WriteListCSV(Items);
                    break;
                }
            ShowMessage((SuccessItemsNum + WithoutAttachmentsItemsNum) + " of " + TotalItems + " items were exported to '" + CurrentInfo.FilePath + "' in " + (DateTime.Now - LastActionTime).TotalSeconds.ToString("0.##") + " seconds.");
            if (WithoutAttachmentsItemsNum == 0)
                {
                FinishedActions(true, "The progress has finished. All information had been exported successfully.", StartTime);
                }
            else
                {
                FinishedActions(false, "Operation completed. There were some errors while processing.", StartTime);
                }
            }
        #endregion

        #region Library download
        /// <summary>
        /// The local path for a downloaded file under the IfExistsAction rule. A free name, and any
        /// name under "Overwrite", is used as it is. "Append unique id" gives the base name plus
        /// "(n)", n one more than the highest number among the local "base(n).ext" files (-1 for the
        /// plain name, so the first copy is "base(0).ext", as the upload names its copies).
        /// "Skip" gives null: the local file is kept.
        /// </summary>
        private string GetLocalFileName(string LocalDir, string FileName)
            {
            string LocalPath = Path.Combine(LocalDir, FileName);
            if (!System.IO.File.Exists(LocalPath) || CurrentInfo.IfExistsAction == "Overwrite")
                {
                return LocalPath;
                }
            if (CurrentInfo.IfExistsAction == "Append unique id")
                {
                ExtendedFile NewFile = new ExtendedFile(LocalPath);
                string Extension = Path.GetExtension(FileName);
                int MaxAppendedID = -1;
                foreach (string ExistingPath in Directory.GetFiles(LocalDir, NewFile.BaseFileName + "(*)" + Extension))
                    {
                    ExtendedFile ExistingFile = new ExtendedFile(ExistingPath);
                    if (string.Equals(ExistingFile.BaseFileName, NewFile.BaseFileName, StringComparison.OrdinalIgnoreCase) && string.Equals(Path.GetExtension(ExistingPath), Extension, StringComparison.OrdinalIgnoreCase) && ExistingFile.AppendedID > MaxAppendedID)
                        {
                        MaxAppendedID = ExistingFile.AppendedID;
                        }
                    }
                return Path.Combine(LocalDir, NewFile.BaseFileName + "(" + (MaxAppendedID + 1) + ")" + Extension);
                }
            return null;
            }
        /// <summary>
        /// After a file is written (NewPath) or kept (NewPath null, "Skip"), counts it as
        /// downloaded, renamed or skipped.
        /// </summary>
        private void FileDownloadedActions(string FileName, string LocalPath, string NewPath)
            {
            if (NewPath == null)
                {
                SkippedItems++;
                SkippedFileAddedActions(FileName);
                }
            else
                {
                if (NewPath != LocalPath)
                    {
                    RenamedItems++;
                    }
                SuccessFileAddedActions(FileName, Path.GetFileName(NewPath));
                }
            }
        /// <summary>
        /// Counts the files the download visits, skipping the "Forms" folder directly under the
        /// library root.
        /// </summary>
        private int SP_GetFilesCount(Microsoft.SharePoint.SPFolder CurFolder, bool IsRootFolder)
            {
            int FilesCount = CurFolder.Files.Count;
            foreach (Microsoft.SharePoint.SPFolder SubFolder in CurFolder.SubFolders)
                {
                if (!(IsRootFolder && SubFolder.Name == "Forms"))
                    {
                    FilesCount += SP_GetFilesCount(SubFolder, false);
                    }
                }
            return FilesCount;
            }
        /// <summary>
        /// Client version of SP_GetFilesCount. CurFolder must have Folders and Files loaded; each
        /// counted subfolder gets them loaded here, so after the count the whole tree is loaded
        /// for CC_RecursiveDownload.
        /// </summary>
        private int CC_GetFilesCount(ClientContext ctx, Microsoft.SharePoint.Client.Folder CurFolder, bool IsRootFolder)
            {
            int FilesCount = CurFolder.Files.Count;
            foreach (Microsoft.SharePoint.Client.Folder SubFolder in CurFolder.Folders)
                {
                if (!(IsRootFolder && SubFolder.Name == "Forms"))
                    {
                    ctx.Load(SubFolder, F => F.Folders, F => F.Files);
                    }
                }
            ctx.ExecuteQuery();
            foreach (Microsoft.SharePoint.Client.Folder SubFolder in CurFolder.Folders)
                {
                if (!(IsRootFolder && SubFolder.Name == "Forms"))
                    {
                    FilesCount += CC_GetFilesCount(ctx, SubFolder, false);
                    }
                }
            return FilesCount;
            }
        /// <summary>
        /// Client version of CommonExchangeMethods.SP_GetItemPermissions; the role types are mapped to SPRoleType by name.
        /// </summary>
        private List<Permission> CC_GetItemPermissions(ClientContext ctx, ListItem Item)
            {
            List<Permission> ItemPermissions = new List<Permission>();
            ctx.Load(Item, I => I.RoleAssignments);
            ctx.ExecuteQuery();
            for (int i = 0; i < Item.RoleAssignments.Count; i++)
                {
                ctx.Load(Item.RoleAssignments[i], RA => RA.Member, RA => RA.RoleDefinitionBindings);
                }
            ctx.ExecuteQuery();
            for (int i = 0; i < Item.RoleAssignments.Count; i++)
                {
                RoleAssignment CurAssignment = Item.RoleAssignments[i];
                if (CurAssignment.RoleDefinitionBindings.Count > 0 && (CurAssignment.RoleDefinitionBindings.Count != 1 || CurAssignment.RoleDefinitionBindings[0].RoleTypeKind != RoleType.Guest))
                    {
                    Permission CurPermission = new Permission();
                    CurPermission.MemberName = CurAssignment.Member.Title;
                    CurPermission.RoleDefinitionBindingsTypes = new List<SPRoleType>();
                    for (int j = 0; j < CurAssignment.RoleDefinitionBindings.Count; j++)
                        {
                        if (CurAssignment.RoleDefinitionBindings[j].RoleTypeKind != RoleType.Guest)
                            {
                            CurPermission.RoleDefinitionBindingsTypes.Add((SPRoleType)Enum.Parse(typeof(SPRoleType), CurAssignment.RoleDefinitionBindings[j].RoleTypeKind.ToString()));
                            }
                        }
                    ItemPermissions.Add(CurPermission);
                    }
                }
            return ItemPermissions;
            }
        /// <summary>
        /// A File or XFolder element of the package: HasPermissions, the Name child (the name on
        /// the server), for files the Servise_Field child (the full path of the local copy, whose
        /// file name the upload uses), one Field per exported library field, and SPPermissions when
        /// permissions are preserved.
        /// </summary>
        private XElement SP_CreateItemXElement(string ElementName, string Name, string ServiseField, SPListItem Item, List<Microsoft.SharePoint.SPField> ExportFields)
            {
            bool HasPermissions = CurrentInfo.IsPreservePermissions && Item.HasUniqueRoleAssignments;
            XElement ItemXElement = new XElement(ElementName, new XAttribute("HasPermissions", HasPermissions.ToString()), new XElement("Name", Name));
            if (ServiseField != null)
                {
                ItemXElement.Add(new XElement("Servise_Field", ServiseField));
                }
            foreach (Microsoft.SharePoint.SPField CurField in ExportFields)
                {
                ItemXElement.Add(CreateFieldXElement(CurField.Title, CurField.InternalName, CurField.Type.ToString(), CurField.Required, Convert.ToString(Item[CurField.InternalName])));
                }
            if (CurrentInfo.IsPreservePermissions)
                {
                ItemXElement.Add(CreatePermissionsXElement(HasPermissions ? CommonExchangeMethods.SP_GetItemPermissions(Item) : new List<Permission>()));
                }
            return ItemXElement;
            }
        /// <summary>
        /// A field value as text: plain values as they are, others (users, lookups, links) in the
        /// server's text rendering. A value that can't be read gives "".
        /// </summary>
        private string CC_GetFieldValue(ListItem Item, string InternalName)
            {
            try
                {
                object Value = Item[InternalName];
                if (Value == null)
                    {
                    return "";
                    }
                if (Value is string || Value is DateTime || Value is bool || Value is double || Value is int)
                    {
                    return Value.ToString();
                    }
                return Item.FieldValuesAsText[InternalName];
                }
            catch
                {
                return "";
                }
            }
        /// <summary>
        /// Client version of SP_CreateItemXElement.
        /// </summary>
        private XElement CC_CreateItemXElement(ClientContext ctx, string ElementName, string Name, string ServiseField, ListItem Item, List<Microsoft.SharePoint.Client.Field> ExportFields)
            {
            ctx.Load(Item.FieldValuesAsText);
            ctx.Load(Item, I => I.HasUniqueRoleAssignments);
            ctx.ExecuteQuery();
            bool HasPermissions = CurrentInfo.IsPreservePermissions && Item.HasUniqueRoleAssignments;
            XElement ItemXElement = new XElement(ElementName, new XAttribute("HasPermissions", HasPermissions.ToString()), new XElement("Name", Name));
            if (ServiseField != null)
                {
                ItemXElement.Add(new XElement("Servise_Field", ServiseField));
                }
            foreach (Microsoft.SharePoint.Client.Field CurField in ExportFields)
                {
                ItemXElement.Add(CreateFieldXElement(CurField.Title, CurField.InternalName, CurField.FieldTypeKind.ToString(), CurField.Required, CC_GetFieldValue(Item, CurField.InternalName)));
                }
            if (CurrentInfo.IsPreservePermissions)
                {
                ItemXElement.Add(CreatePermissionsXElement(HasPermissions ? CC_GetItemPermissions(ctx, Item) : new List<Permission>()));
                }
            return ItemXElement;
            }
        /// <summary>
        /// Writes the files of CurFolder into LocalDir and recurses into the subfolders, skipping
        /// the "Forms" folder directly under the library root. With CurXElement set (XML
        /// package) every file also gets a File element and every subfolder an XFolder element;
        /// a skipped file keeps its element, pointing at the local copy that is kept.
        /// </summary>
        private void SP_RecursiveDownload(Microsoft.SharePoint.SPFolder CurFolder, string LocalDir, XElement CurXElement, List<Microsoft.SharePoint.SPField> ExportFields, bool IsRootFolder)
            {
            Directory.CreateDirectory(LocalDir);
            for (int i = 0; i < CurFolder.Files.Count; i++)
                {
                string FileName = CurFolder.Files[i].Name;
                try
                    {
                    if (!IsConsoleMode)
                        {
                        Progress.PassedFilesCount++;
                        }
                    string LocalPath = Path.Combine(LocalDir, FileName);
                    string NewPath = GetLocalFileName(LocalDir, FileName);
                    if (NewPath != null)
                        {
                        System.IO.File.WriteAllBytes(NewPath, CurFolder.Files[i].OpenBinary());
                        }
                    if (CurXElement != null)
                        {
                        CurXElement.Add(SP_CreateItemXElement("File", FileName, NewPath ?? LocalPath, CurFolder.Files[i].Item, ExportFields));
                        }
                    FileDownloadedActions(FileName, LocalPath, NewPath);
                    }
                catch (Exception ex)
                    {
                    FileErrorActions(Path.Combine(LocalDir, FileName), ex);
                    if (!IsErrorsSkipMode)
                        {
                        throw;
                        }
                    }
                ProgressTextActions("files");
                }
            foreach (Microsoft.SharePoint.SPFolder SubFolder in CurFolder.SubFolders)
                {
                if (!(IsRootFolder && SubFolder.Name == "Forms"))
                    {
                    XElement SubXElement = null;
                    if (CurXElement != null)
                        {
                        SubXElement = SP_CreateItemXElement("XFolder", SubFolder.Name, null, SubFolder.Item, ExportFields);
                        SubXElement.Add(new XAttribute("Name", SubFolder.Name));
                        CurXElement.Add(SubXElement);
                        }
                    SP_RecursiveDownload(SubFolder, Path.Combine(LocalDir, SubFolder.Name), SubXElement, ExportFields, false);
                    }
                }
            }
        /// <summary>
        /// Client version of SP_RecursiveDownload. The tree must be loaded (CC_GetFilesCount);
        /// SourceItems holds the library's items by FileRef, for the package metadata.
        /// </summary>
        private void CC_RecursiveDownload(ClientContext ctx, Microsoft.SharePoint.Client.Folder CurFolder, string LocalDir, XElement CurXElement, List<Microsoft.SharePoint.Client.Field> ExportFields, Dictionary<string, ListItem> SourceItems, bool IsRootFolder)
            {
            Directory.CreateDirectory(LocalDir);
            for (int i = 0; i < CurFolder.Files.Count; i++)
                {
                Microsoft.SharePoint.Client.File CurFile = CurFolder.Files[i];
                string FileName = CurFile.Name;
                try
                    {
                    if (!IsConsoleMode)
                        {
                        Progress.PassedFilesCount++;
                        }
                    string LocalPath = Path.Combine(LocalDir, FileName);
                    string NewPath = GetLocalFileName(LocalDir, FileName);
                    if (NewPath != null)
                        {
                        using (FileInformation CurFileInformation = Microsoft.SharePoint.Client.File.OpenBinaryDirect(ctx, CurFile.ServerRelativeUrl))
                            {
                            using (FileStream LocalStream = System.IO.File.Create(NewPath))
                                {
                                CurFileInformation.Stream.CopyTo(LocalStream);
                                }
                            }
                        }
                    if (CurXElement != null)
                        {
                        CurXElement.Add(CC_CreateItemXElement(ctx, "File", FileName, NewPath ?? LocalPath, SourceItems[CurFile.ServerRelativeUrl], ExportFields));
                        }
                    FileDownloadedActions(FileName, LocalPath, NewPath);
                    }
                catch (Exception ex)
                    {
                    FileErrorActions(Path.Combine(LocalDir, FileName), ex);
                    if (!IsErrorsSkipMode)
                        {
                        throw;
                        }
                    }
                ProgressTextActions("files");
                }
            foreach (Microsoft.SharePoint.Client.Folder SubFolder in CurFolder.Folders)
                {
                if (!(IsRootFolder && SubFolder.Name == "Forms"))
                    {
                    XElement SubXElement = null;
                    if (CurXElement != null)
                        {
                        SubXElement = CC_CreateItemXElement(ctx, "XFolder", SubFolder.Name, null, SourceItems[SubFolder.ServerRelativeUrl], ExportFields);
                        SubXElement.Add(new XAttribute("Name", SubFolder.Name));
                        CurXElement.Add(SubXElement);
                        }
                    CC_RecursiveDownload(ctx, SubFolder, Path.Combine(LocalDir, SubFolder.Name), SubXElement, ExportFields, SourceItems, false);
                    }
                }
            }
        /// <summary>
        /// Downloads through the server object model, into DirectoryForShare (Folder) or into the
        /// package at FilePath with the copies in "<package name> Files" beside it (XML); the
        /// package records each copy's full path, which the upload reads.
        /// </summary>
        private void SP_DownloadFilesFromLib()
            {
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tSP_DownloadFilesFromLib started");
            using (SPSite OriginalSPSite = new SPSite(CurrentInfo.FirstSiteUrl, CurrentUserToken))
                {
                using (SPWeb OriginalSPWeb = OriginalSPSite.OpenWeb())
                    {
                    SPList SourceList = OriginalSPWeb.Lists[CurrentInfo.SourceListName];
                    TotalItems = SP_GetFilesCount(SourceList.RootFolder, true);
                    FilesCountedActions();
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tStarting to download files from server");
                    DateTime start = DateTime.Now;
                    LastActionTime = start;
                    if (CurrentInfo.FileDataContainerType == FileDataContainerTypes.XML)
                        {
                        string ExportRoot = Path.GetDirectoryName(CurrentInfo.FilePath) + "\\" + Path.GetFileNameWithoutExtension(CurrentInfo.FilePath) + " Files";
                        XElement RootXElement = new XElement("LibraryExport", new XAttribute("TypeOfOperation", "DocumentLibrary"));
                        RootXElement.Add(new ListCustomTemplate(SourceList, CurrentInfo.IsPreservePermissions).CreateXml());
                        // The metadata columns: the fields a user can fill, as the mapping pages
                        // offer them for a library (the file name travels in Name and
                        // Servise_Field).
                        List<Microsoft.SharePoint.SPField> ExportFields = new List<Microsoft.SharePoint.SPField>();
                        for (int i = 0; i < SourceList.Fields.Count; i++)
                            {
                            Microsoft.SharePoint.SPField CurField = SourceList.Fields[i];
                            if (!CurField.Hidden && !CurField.ReadOnlyField && CurField.Type != SPFieldType.Lookup && CurField.InternalName != "ContentType" && CurField.InternalName != "FileLeafRef")
                                {
                                ExportFields.Add(CurField);
                                }
                            }
                        SP_RecursiveDownload(SourceList.RootFolder, ExportRoot, RootXElement, ExportFields, true);
                        RootXElement.Save(CurrentInfo.FilePath);
                        }
                    else if (CurrentInfo.FileDataContainerType == FileDataContainerTypes.Folder)
                        {
                        SP_RecursiveDownload(SourceList.RootFolder, CurrentInfo.DirectoryForShare, null, null, true);
                        }
                    ShowMessage("Totals: " + SuccessItemsNum + " successfully processed, " + RenamedItems + " renamed, " + SkippedItems + " skipped; " + FailedItems + " errors; " + TotalItems + " total");
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tDownload completed in " + (DateTime.Now - start).TotalSeconds.ToString("0.##") + " seconds");
                    }
                }
            }
        /// <summary>
        /// The client object model version of SP_DownloadFilesFromLib. Sites of the generic type
        /// sign in with the network credentials alone; other sites also attach the claims helper
        /// to every web request.
        /// </summary>
        private void CC_DownloadFilesFromLib()
            {
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tCC_DownloadFilesFromLib started");
            using (ClientContext OriginalClientContext = new ClientContext(CurrentInfo.FirstSiteUrl))
                {
                if (IsCurrentSiteHasGenericType)
                    {
                    OriginalClientContext.Credentials = CurrentUserCredentials;
                    OriginalClientContext.ExecuteQuery();
                    }
                else
                    {
                    OnlineClaims.MsOnlineClaimsHelper claimsHelper = new OnlineClaims.MsOnlineClaimsHelper(CurrentInfo.FirstSiteUrl, CurrentUserCredentials.UserName, CurrentUserCredentials.Password);
                    OriginalClientContext.ExecutingWebRequest += new EventHandler<WebRequestEventArgs>(claimsHelper.clientContext_ExecutingWebRequest);
                    OriginalClientContext.Credentials = CurrentUserCredentials;
                    OriginalClientContext.ExecuteQuery();
                    }
                Microsoft.SharePoint.Client.List SourceList = OriginalClientContext.Web.Lists.GetByTitle(CurrentInfo.SourceListName);
                OriginalClientContext.Load(SourceList, L => L.RootFolder, L => L.RootFolder.Folders, L => L.RootFolder.Files);
                OriginalClientContext.ExecuteQuery();
                TotalItems = CC_GetFilesCount(OriginalClientContext, SourceList.RootFolder, true);
                FilesCountedActions();
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tStarting to download files from server");
                DateTime start = DateTime.Now;
                LastActionTime = start;
                if (CurrentInfo.FileDataContainerType == FileDataContainerTypes.XML)
                    {
                    string ExportRoot = Path.GetDirectoryName(CurrentInfo.FilePath) + "\\" + Path.GetFileNameWithoutExtension(CurrentInfo.FilePath) + " Files";
                    XElement RootXElement = new XElement("LibraryExport", new XAttribute("TypeOfOperation", "DocumentLibrary"));
                    // The template constructor also loads the list's fields, used below.
                    RootXElement.Add(new ListCustomTemplate(OriginalClientContext, SourceList, CurrentInfo.IsPreservePermissions).CreateXml());
                    List<Microsoft.SharePoint.Client.Field> ExportFields = new List<Microsoft.SharePoint.Client.Field>();
                    for (int i = 0; i < SourceList.Fields.Count; i++)
                        {
                        Microsoft.SharePoint.Client.Field CurField = SourceList.Fields[i];
                        if (!CurField.Hidden && !CurField.ReadOnlyField && CurField.FieldTypeKind != FieldType.Lookup && CurField.InternalName != "ContentType" && CurField.InternalName != "FileLeafRef")
                            {
                            ExportFields.Add(CurField);
                            }
                        }
                    // Every file and folder item of the library, by its server-relative URL.
                    ListItemCollection SourceListItems = SourceList.GetItems(CamlQuery.CreateAllItemsQuery());
                    OriginalClientContext.Load(SourceListItems);
                    OriginalClientContext.ExecuteQuery();
                    Dictionary<string, ListItem> SourceItems = new Dictionary<string, ListItem>();
                    for (int i = 0; i < SourceListItems.Count; i++)
                        {
                        SourceItems.Add(SourceListItems[i]["FileRef"].ToString(), SourceListItems[i]);
                        }
                    CC_RecursiveDownload(OriginalClientContext, SourceList.RootFolder, ExportRoot, RootXElement, ExportFields, SourceItems, true);
                    RootXElement.Save(CurrentInfo.FilePath);
                    }
                else if (CurrentInfo.FileDataContainerType == FileDataContainerTypes.Folder)
                    {
                    CC_RecursiveDownload(OriginalClientContext, SourceList.RootFolder, CurrentInfo.DirectoryForShare, null, null, null, true);
                    }
                ShowMessage("Totals: " + SuccessItemsNum + " successfully processed, " + RenamedItems + " renamed, " + SkippedItems + " skipped; " + FailedItems + " errors; " + TotalItems + " total");
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tDownload completed in " + (DateTime.Now - start).TotalSeconds.ToString("0.##") + " seconds");
                }
            }
        /// <summary>
        /// Entry point for the library download. It resets the counters, picks the server or
        /// client path by connection type, and reports the outcome; skipped files count as
        /// processed. Errors outside a single file go to the caller.
        /// </summary>
        public void DownloadFilesFromLib()
            {
            DateTime StartTime = DateTime.Now;
            LastActionTime = StartTime;
            SuccessItemsNum = 0;
            WithoutAttachmentsItemsNum = 0;
            FailedItems = 0;
            RenamedItems = 0;
            SkippedItems = 0;
            TotalItems = 0;
            if (!IsConsoleMode)
                {
                DefaultProgress.StartTime = StartTime;
                }
            ShowMessage("Starting to download the library '" + CurrentInfo.SourceListName + "'");
            if (ConnectionType == ConnectionTypes.SPSiteConnection)
                {
                SP_DownloadFilesFromLib();
                }
            else
                {
                CC_DownloadFilesFromLib();
                }
            ShowMessage(SuccessItemsNum + " of " + TotalItems + " files were processed.");
            if (TotalItems != SuccessItemsNum)
                {
                ShowMessage((TotalItems - SuccessItemsNum) + " files were not processed due to errors (see log file for details).");
                FinishedActions(false, "Operation completed. There were some errors while processing.", StartTime);
                }
            else
                {
                FinishedActions(true, "Operation completed successfully", StartTime);
                }
            }
        #endregion
        }
    }
