using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Linq;
using System.IO;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using OnlineClaims = JaldaFen.ProceedureDialog.MsOnlineClaims;
using ListItem = Microsoft.SharePoint.Client.ListItem;
using ListItemCollection = Microsoft.SharePoint.Client.ListItemCollection;

namespace JaldaFen.ProceedureDialog
    {
    public class FileImportProcessing
        {
        /// <summary>
        /// All access to the shared instance goes through this lock. The instance's own state is
        /// not guarded, so only one import should run at a time.
        /// </summary>
        private static Object FileImportProcessingObject_Locker=new Object();
        private static FileImportProcessing _FileImportProcessingObject=new FileImportProcessing();
        public static FileImportProcessing FileImportProcessingObject
            {
            get
                {
                lock(FileImportProcessingObject_Locker) return _FileImportProcessingObject;
                }
            }
        private DefaultProgress Progress;
        private bool IsConsoleMode=false;
        private bool IsErrorsSkipMode=true;
        private Dispatcher CurDispatcher;
        private InfoForShare CurrentInfo;
        private SPUserToken CurrentUserToken;
        private NetworkCredential CurrentUserCredentials;
        private bool IsCurrentSiteHasGenericType;
        private ConnectionTypes ConnectionType;
        private DateTime LastActionTime;
        private XElement DocLibExportXML;
        private int SuccessItemsNum=0;
        private int WithoutAttachmentsItemsNum=0;
        private int FailedItems=0;
        private int RenamedItems=0;
        private int SkippedItems=0;
        private int SharedErrors=0;
        private int TotalItems=0;
        /// <summary>
        /// Templates for a batch update request. {0} holds the Method elements, and each method
        /// carries an ID, the list, the item ID or "New", and the SetVar field elements.
        /// </summary>
        static readonly string BatchXMLBanner = @"<?xml version=""1.0"" encoding=""UTF-8""?><ows:Batch OnError=""Continue"">{0}</ows:Batch>";
        static readonly string BatchXMLUpdateMethod = @"<Method ID=""{0}""><SetList Scope=""Request"">{1}</SetList><SetVar Name=""ID"">{2}</SetVar><SetVar Name=""Cmd"">Save</SetVar>{3}</Method>";

        static readonly string BatchXMLAddMethod = @"<Method ID=""{0}""><SetList Scope=""Request"">{1}</SetList><SetVar Name=""ID"">New</SetVar><SetVar Name=""Cmd"">Save</SetVar>{2}</Method>";

        static readonly string BatchXMLSetVar = @"<SetVar Name=""urn:schemas-microsoft-com:office:office#{0}"">{1}</SetVar>";
        public FileImportProcessing()
            {
            }
        /// <summary>
        /// Returns null when no content type has that exact, case-sensitive name.
        /// </summary>
        private Microsoft.SharePoint.Client.ContentTypeId GetContentType(string ContentTypeName, ContentTypeCollection ContentTypeCollection)
            {
            
            for (int i=0;i<ContentTypeCollection.Count;i++)
                {
                if (ContentTypeName==ContentTypeCollection[i].Name)
                    {
                    return ContentTypeCollection[i].Id;
                    }
                }
            return null;
            }
        /// <summary>
        /// Returns SPContentTypeId.Empty when no content type has that name.
        /// </summary>
        private Microsoft.SharePoint.SPContentTypeId GetContentType(string ContentTypeName, SPContentTypeCollection ContentTypeCollection)
            {
            for (int i = 0; i < ContentTypeCollection.Count; i++)
                {
                if (ContentTypeName == ContentTypeCollection[i].Name)
                    {
                    return ContentTypeCollection[i].Id;
                    }
                }
            return SPContentTypeId.Empty;
            }
        /// <summary>
        /// GUI mode. The connection, credentials and target come from the first site chosen in the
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
        /// Console mode. Progress and the dispatcher are never touched, so they can stay null.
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
        /// <summary>
        /// Counts the files in the tree the way SP_RecursiveCopy visits it, skipping the "Forms"
        /// folder directly under DirectoryForShare. The two rules must match, or the totals will
        /// not agree with the work done.
        /// </summary>
        private int GetFilesCount(string CurDir)
            {
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tGetFilesCount started");
            string[] CurFilesPath = Directory.GetFiles(CurDir);
            int i = CurFilesPath.Length;
            string[] CurFolderPath = Directory.GetDirectories(CurDir);
            foreach (var Dir in CurFolderPath)
                {
                if (Dir != CurrentInfo.DirectoryForShare + "\\Forms")
                    {
                    string CurFolderName = System.IO.Path.GetFileName(Dir);
                    string Curpath = System.IO.Path.Combine(CurDir, CurFolderName);
                    i += GetFilesCount(Dir);
                    }
                }
            return i;
            }
        /// <summary>
        /// Counts File elements at every XFolder depth. Unlike the copy, this count includes a root
        /// "Forms" folder.
        /// </summary>
        private int GetFilesInXMLCount(XElement CurXElement)
            {
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tGetFilesInXMLCount started");
            int FilesCount = CurXElement.Elements(System.Xml.Linq.XName.Get("File", "")).ToList().Count;
            foreach (var XFolder in CurXElement.Elements(System.Xml.Linq.XName.Get("XFolder", "")))
                {
                FilesCount += GetFilesInXMLCount(XFolder);
                }
            return FilesCount;
            }
        /// <summary>
        /// Every processed or skipped file goes through here. The percentage is PassedFilesCount *
        /// 100 / FilesCount in integer math, so 3 of 12 gives 25. The window is updated on the
        /// dispatcher thread because this runs on a worker thread.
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
        private void SuccessFileAddedActions(string SourceFileName,string NewName)
            {
            CommonFileAddedActions();
            // The seconds shown are measured from LastActionTime, which is reset after each
            // message. This gives the time spent on this file alone.
            string message = "File \"" + SourceFileName + "\" has been processed (" + SuccessItemsNum + " of " + TotalItems + ") in " + (DateTime.Now - LastActionTime).TotalSeconds.ToString("0.##") + " seconds. New name of the file - '" + NewName + "'";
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
            LastActionTime = DateTime.Now;
            }
        private void SkippedFileAddedActions(string SourceFileName)
            {
            CommonFileAddedActions();
            string message = "File \"" + SourceFileName + "\" skipped (" + SuccessItemsNum + " of " + TotalItems + ")";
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
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + message+ " in " + (DateTime.Now - LastActionTime).TotalSeconds.ToString("0.##") + " seconds");
            LastActionTime = DateTime.Now;
            }
        private void FilesStatisticWritingActions()
            {
            LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + SuccessItemsNum + " files processed, " + RenamedItems + " renamed. "  + FailedItems + " errors. " + TotalItems + "total");
            if (IsConsoleMode)
                {
                Console.WriteLine(SuccessItemsNum + " files processed, " + RenamedItems + " renamed. " + FailedItems + " errors. " + TotalItems + " total.");
                }
            else
                {
                CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        Progress.ProgressLogTextBox.Text += "\n" + SuccessItemsNum + " files processed, " + RenamedItems +" renamed. " + FailedItems + " errors. " + TotalItems + " total.";
                        Progress.ProgressLogScrollViewer.ScrollToBottom();
                    }));
                }
            LastActionTime = DateTime.Now;
            }

        /// <summary>
        /// Mirrors a local directory tree into an SPFolder under the IfExistsAction rule:
        /// "Overwrite", "Skip" or "Append unique id". Despite the names, CurFilesInSPFolder holds
        /// the local files and CurFilesInSourceFolder holds the names already on the server. Both
        /// lists are sorted so that one forward index j walks the server list in step with the
        /// local list.
        /// </summary>
        private void SP_RecursiveCopy(string sSourceFolder, Microsoft.SharePoint.SPFolder CurFolder, string CurFolderName, List<Microsoft.SharePoint.SPListItem> AddedItems, List<Microsoft.SharePoint.SPListItem> ModifiedItems)
            {
            string[] CurFilesPath = Directory.GetFiles(sSourceFolder);
            List<ExtendedFile> CurFilesInSPFolder = new List<ExtendedFile>();
            List<ExtendedFile> CurFilesInSourceFolder = new List<ExtendedFile>();
            int j = 0;
            for (int i = 0 ; i < CurFilesPath.Length; i++)
                {
                CurFilesInSPFolder.Add(new ExtendedFile(CurFilesPath[i]));
                }
            for (int i = 0; i < CurFolder.Files.Count; i++)
                {
                CurFilesInSourceFolder.Add(new ExtendedFile(CurFolder.Files[i].Name));
                }
            CurFilesInSPFolder.Sort(ExtendedFile.FromLessToGreatestCompare);
            CurFilesInSourceFolder.Sort(ExtendedFile.FromLessToGreatestCompare);
            // A sentinel greater than every name is added at the end. Every local file then finds
            // a server entry that is not smaller, so the merge loops stop on it instead of running
            // off the list.
            CurFilesInSourceFolder.Add(ExtendedFile.BiggestElement);
            for (int i = 0; i < CurFilesInSPFolder.Count; i++)
                {
                try
                    {
                    // In append mode, progress is counted only when a file is actually uploaded
                    // (in either pass). Otherwise it is counted once per local file here.
                    if (!IsConsoleMode && CurrentInfo.IfExistsAction != "Append unique id")
                        {
                        Progress.PassedFilesCount++;
                        }
                    string FileName = CurFilesInSPFolder[i].FileName;
                    if (CurrentInfo.IfExistsAction == "Overwrite")
                        {
                        // Deleting a file that is not on the server throws. The empty catch lets
                        // "Overwrite" treat a missing file as a plain add.
                        try
                            {
                            CurFolder.Files.Delete(CurFolder.Files[FileName].Url);
                            }
                        catch 
                            {
                            }
                        Microsoft.SharePoint.SPListItem ItemForUpdate = CurFolder.Files.Add(FileName, System.IO.File.ReadAllBytes(CurFilesInSPFolder[i].FullFileName), true).Item;
                        bool addedItem = true;
                        // j is not reset per file. Because both lists are sorted, the scan resumes
                        // where the previous file left off. A name match marks the upload as a
                        // change rather than a new item for the workflow lists.
                        while (((CurFilesInSPFolder[i] > CurFilesInSourceFolder[j])||(CurFilesInSPFolder[i] == CurFilesInSourceFolder[j])) && (j < CurFilesInSourceFolder.Count))
                            {
                            if (CurFilesInSPFolder[i].FileName == CurFilesInSourceFolder[j].FileName)
                                {
                                ModifiedItems.Add(ItemForUpdate);
                                addedItem = false;
                                break;
                                }
                            j++;
                            }
                        if (addedItem)
                            {
                            AddedItems.Add(ItemForUpdate);
                            }
                        CurFolder.Update();
                        CommonFileAddedActions();
                        FilesStatisticWritingActions();
                        }
                    else if ((CurrentInfo.IfExistsAction == "Skip") || (CurrentInfo.IfExistsAction == "Append unique id"))
                        {
                        // First pass of "Skip" and "Append unique id". A local file that sorts
                        // before the current server entry has no name clash, so it is uploaded
                        // under its own name.
                        while (j < CurFilesInSourceFolder.Count)
                            {
                            if (CurFilesInSPFolder[i] < CurFilesInSourceFolder[j])
                                {
                                if (!IsConsoleMode && CurrentInfo.IfExistsAction == "Append unique id")
                                    {
                                    Progress.PassedFilesCount++;
                                    }
                                Microsoft.SharePoint.SPListItem ItemForUpdate = CurFolder.Files.Add(FileName, System.IO.File.ReadAllBytes(CurFilesInSPFolder[i].FullFileName), true).Item;
                                AddedItems.Add(ItemForUpdate);
                                CurFolder.Update();
                                // The uploaded name is inserted at j so the server list stays
                                // sorted. This lets the second pass number duplicates against the
                                // names added here.
                                CurFilesInSourceFolder.Insert(j, CurFilesInSPFolder[i]);
                                CommonFileAddedActions();
                                FilesStatisticWritingActions();
                                // Uploaded files are removed from the local list, and i steps back
                                // so the loop does not skip the next file. Only clashing files are
                                // left for the renaming pass.
                                CurFilesInSPFolder.RemoveAt(i);
                                i--;
                                break;
                                }
                            else if (CurFilesInSPFolder[i] == CurFilesInSourceFolder[j])
                                {
                                if (CurrentInfo.IfExistsAction == "Skip")
                                    {
                                    SkippedItems++;
                                    CommonFileAddedActions();
                                    FilesStatisticWritingActions();
                                    }
                                j++;
                                break;
                                }
                            j++;
                            }
                        }
                    }
                catch(Exception ex)
                    {
                    if (!ex.Message.Contains("Thread was being aborted."))
                        {
                        LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\tFile \"" + CurFilesInSPFolder[i].FullFileName + "\" was not processed due to error (" + SuccessItemsNum + " of " + TotalItems + "). Error message: '" + ex.Message + "'");
                        FailedItems++;
                        FilesStatisticWritingActions();
                        if (!IsErrorsSkipMode)
                            {
                            throw;
                            }
                        if (!IsConsoleMode)
                            {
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
                            Console.WriteLine("You have canceled data transer. Some information may be added incorrectly.");
                            }
                        else
                            {
                            CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                Progress.ProgressLogTextBox.Text += "\n" + "You have canceled data transer. Some information may be added incorrectly.";
                                Progress.ProgressLogScrollViewer.ScrollToBottom();
                                }));
                            }
                        }
                    }
                if (!IsConsoleMode)
                    {
                    CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            Progress.updateProgressText(SuccessItemsNum + " of " + TotalItems + " files processed");
                        }));
                    }
                }
            // Second pass, in append mode only. Each remaining local file gets its base name plus
            // "(n)", where n is one more than the AppendedID of the server entry just before the
            // insertion point. For example, if that entry has AppendedID 1, "Report.docx" becomes
            // "Report(2).docx".
            if (CurrentInfo.IfExistsAction == "Append unique id")
                {
                j = 0;
                for (int i = 0; i < CurFilesInSPFolder.Count; i++)
                    {
                    string AppendedFileName = "";
                    try
                        {
                        while (j < CurFilesInSourceFolder.Count)
                            {
                            if (CurFilesInSPFolder[i] < CurFilesInSourceFolder[j])
                                {
                                // A free slot is either a place where the base name changes or a
                                // gap in the numbering. A gap means the next entry's AppendedID is
                                // more than one above the previous entry's.
                                if ((CurFilesInSPFolder[i].BaseFileName != CurFilesInSourceFolder[j].BaseFileName) || ((CurFilesInSPFolder[i].BaseFileName == CurFilesInSourceFolder[j].BaseFileName) && (CurFilesInSourceFolder[j].AppendedID > CurFilesInSourceFolder[j - 1].AppendedID + 1)))
                                    {
                                    if (!IsConsoleMode)
                                        {
                                        Progress.PassedFilesCount++;
                                        }
                                    AppendedFileName = CurFilesInSPFolder[i].BaseFileName + "(" + (CurFilesInSourceFolder[j - 1].AppendedID + 1) + ")" + Path.GetExtension(CurFilesInSPFolder[i].FileName);
                                    Microsoft.SharePoint.SPListItem ItemForUpdate = CurFolder.Files.Add(AppendedFileName, System.IO.File.ReadAllBytes(CurFilesInSPFolder[i].FullFileName), true).Item;
                                    AddedItems.Add(ItemForUpdate);
                                    CurFolder.Update();
                                    // The new name is inserted at j, so a later file with the same
                                    // base name gets the next number.
                                    CurFilesInSourceFolder.Insert(j, new ExtendedFile(AppendedFileName));
                                    RenamedItems++;
                                    CommonFileAddedActions();
                                    FilesStatisticWritingActions();
                                    break;
                                    }
                                }
                            j++;
                            }
                        }
                    catch (Exception ex)
                        {
                        if (!ex.Message.Contains("Thread was being aborted."))
                            {
                            LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\tFile \"" + CurFilesInSPFolder[i].FullFileName + "\" was not processed due to error (" + SuccessItemsNum + " of " + TotalItems + "). Error message: '" + ex.Message + "'");
                            FailedItems++;
                            FilesStatisticWritingActions();
                            if (!IsErrorsSkipMode)
                                {
                                throw;
                                }
                            if (!IsConsoleMode)
                                {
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
                                Console.WriteLine("You have canceled data transer. Some information may be added incorrectly.");
                                }
                            else
                                {
                                CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                    Progress.ProgressLogTextBox.Text += "\n" + "You have canceled data transer. Some information may be added incorrectly.";
                                    Progress.ProgressLogScrollViewer.ScrollToBottom();
                                    }));
                                }
                            }
                        }
                    if (!IsConsoleMode)
                        {
                        CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                            Progress.updateProgressText(SuccessItemsNum + " of " + TotalItems + " files processed");
                            }));
                        }
                    }
                }
            // Subfolders are handled after every file in this folder, so the counts and progress
            // for one level finish before the next level starts.
            CurFilesPath = Directory.GetDirectories(sSourceFolder);
            foreach (var Dir in CurFilesPath)
                {
                // The library's own "Forms" folder under the share root is never copied.
                if (Dir != CurrentInfo.DirectoryForShare + "\\Forms")
                    {
                    string CurFolderName1 = System.IO.Path.GetFileName(Dir);
                    try
                        {
                        // Indexing a missing subfolder throws. The exception message is how a
                        // missing folder is detected, and the folder is then created. Any other
                        // error is swallowed, and the recursive call below then fails on its own.
                        bool IsFolderExists = CurFolder.SubFolders[CurFolderName1].Exists;
                        }
                    catch(Exception ex)
                        {
                        if (ex.Message.Contains("Value does not fall within the expected range"))
                            {
                            Microsoft.SharePoint.SPListItem NewFolderItem=CurFolder.SubFolders.Add(CurFolderName1).Item;
                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tFolder created on server " + NewFolderItem.Url);
                            }
                        }
                    SP_RecursiveCopy(Dir, CurFolder.SubFolders[CurFolderName1], CurFolderName1, AddedItems, ModifiedItems);
                    }
                }
            }
        /// <summary>
        /// Client object model version of SP_RecursiveCopy, with the same merge and naming rules.
        /// Each upload is sent with its own ExecuteQuery. CurFolder must already have Files and
        /// Folders loaded.
        /// </summary>
        private void CC_RecursiveCopy(string sSourceFolder, Microsoft.SharePoint.Client.ClientContext ctx, Microsoft.SharePoint.Client.Folder CurFolder, Dictionary<string, ListItem> TargetFolders, Microsoft.SharePoint.Client.List TargetList)
            {
            string[] CurFilesPath = Directory.GetFiles(sSourceFolder);
            List<ExtendedFile> CurFilesInSPFolder = new List<ExtendedFile>();
            List<ExtendedFile> CurFilesInSourceFolder = new List<ExtendedFile>();
            int j = 0;
            for (int i = 0; i < CurFilesPath.Length; i++)
                {
                CurFilesInSPFolder.Add(new ExtendedFile(CurFilesPath[i]));
                }
            for (int i = 0; i < CurFolder.Files.Count; i++)
                {
                CurFilesInSourceFolder.Add(new ExtendedFile(CurFolder.Files[i].Name));
                }
            CurFilesInSPFolder.Sort(ExtendedFile.FromLessToGreatestCompare);
            CurFilesInSourceFolder.Sort(ExtendedFile.FromLessToGreatestCompare);
            CurFilesInSourceFolder.Add(ExtendedFile.BiggestElement);
            for (int i = 0; i < CurFilesInSPFolder.Count; i++)
                {
                try
                    {
                    if (!IsConsoleMode && CurrentInfo.IfExistsAction != "Append unique id")
                        {
                        Progress.PassedFilesCount++;
                        }
                    string FileName = CurFilesInSPFolder[i].FileName;
                    if (CurrentInfo.IfExistsAction == "Overwrite")
                        {
                        FileCreationInformation fci = new FileCreationInformation();
                        fci.Content = System.IO.File.ReadAllBytes(CurFilesInSPFolder[i].FullFileName);
                        fci.Overwrite = true;
                        fci.Url = FileName;
                        // With Overwrite set, the server replaces an existing file in one call, so
                        // this path needs no delete step. Overwritten files are not sorted into
                        // new and modified lists because no workflows are started here.
                        Microsoft.SharePoint.Client.ListItem ItemForUpdate = CurFolder.Files.Add(fci).ListItemAllFields;
                        CurFolder.Update();
                        // The counters are updated once the query has run, so a refused file
                        // is counted as failed only.
                        ctx.ExecuteQuery();
                        CommonFileAddedActions();
                        FilesStatisticWritingActions();
                        }
                    else if ((CurrentInfo.IfExistsAction == "Skip") || (CurrentInfo.IfExistsAction == "Append unique id"))
                        {
                        while (j < CurFilesInSourceFolder.Count)
                            {
                            if (CurFilesInSPFolder[i] < CurFilesInSourceFolder[j])
                                {
                                if (!IsConsoleMode && CurrentInfo.IfExistsAction == "Append unique id")
                                    {
                                    Progress.PassedFilesCount++;
                                    }
                                FileCreationInformation fci = new FileCreationInformation();
                                fci.Content = System.IO.File.ReadAllBytes(CurFilesInSPFolder[i].FullFileName);
                                fci.Overwrite = true;
                                fci.Url = FileName;
                                Microsoft.SharePoint.Client.ListItem ItemForUpdate = CurFolder.Files.Add(fci).ListItemAllFields;
                                CurFolder.Update();
                                ctx.ExecuteQuery();
                                CurFilesInSourceFolder.Insert(j, CurFilesInSPFolder[i]);
                                CommonFileAddedActions();
                                FilesStatisticWritingActions();
                                CurFilesInSPFolder.RemoveAt(i);
                                i--;
                                break;
                                }
                            else if (CurFilesInSPFolder[i] == CurFilesInSourceFolder[j])
                                {
                                if (CurrentInfo.IfExistsAction == "Skip")
                                    {
                                    SkippedItems++;
                                    CommonFileAddedActions();
                                    FilesStatisticWritingActions();
                                    }
                                j++;
                                break;
                                }
                            j++;
                            }
                        }
                    }
                catch (Exception ex)
                    {
                    if (!ex.Message.Contains("Thread was being aborted."))
                        {
                        LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\tFile \"" + CurFilesInSPFolder[i].FullFileName + "\" was not processed due to error (" + SuccessItemsNum + " of " + TotalItems + "). Error message: '" + ex.Message + "'");
                        FailedItems++;
                        FilesStatisticWritingActions();
                        if (!IsErrorsSkipMode)
                            {
                            throw;
                            }
                        if (!IsConsoleMode)
                            {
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
                            Console.WriteLine("You have canceled data transer. Some information may be added incorrectly.");
                            }
                        else
                            {
                            CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                Progress.ProgressLogTextBox.Text += "\n" + "You have canceled data transer. Some information may be added incorrectly.";
                                Progress.ProgressLogScrollViewer.ScrollToBottom();
                                }));
                            }
                        }
                    }
                if (!IsConsoleMode)
                    {
                    CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                        Progress.updateProgressText(SuccessItemsNum + " of " + TotalItems + " files processed");
                        }));
                    }
                }
            if (CurrentInfo.IfExistsAction == "Append unique id")
                {
                j = 0;

                for (int i = 0; i < CurFilesInSPFolder.Count; i++)
                    {
                    string AppendedFileName = "";
                    try
                        {
                        while (j < CurFilesInSourceFolder.Count)
                            {
                            if (CurFilesInSPFolder[i] < CurFilesInSourceFolder[j])
                                {
                                if ((CurFilesInSPFolder[i].BaseFileName != CurFilesInSourceFolder[j].BaseFileName) || ((CurFilesInSPFolder[i].BaseFileName == CurFilesInSourceFolder[j].BaseFileName) && (CurFilesInSourceFolder[j].AppendedID > CurFilesInSourceFolder[j - 1].AppendedID + 1)))
                                    {
                                    if (!IsConsoleMode)
                                        {
                                        Progress.PassedFilesCount++;
                                        }
                                    AppendedFileName = CurFilesInSPFolder[i].BaseFileName + "(" + (CurFilesInSourceFolder[j - 1].AppendedID + 1) + ")" + Path.GetExtension(CurFilesInSPFolder[i].FileName);
                                    FileCreationInformation fci = new FileCreationInformation();
                                    fci.Content = System.IO.File.ReadAllBytes(CurFilesInSPFolder[i].FullFileName);
                                    fci.Overwrite = true;
                                    fci.Url = AppendedFileName;
                                    Microsoft.SharePoint.Client.ListItem ItemForUpdate = CurFolder.Files.Add(fci).ListItemAllFields;
                                    CurFolder.Update();
                                    ctx.ExecuteQuery();
                                    CurFilesInSourceFolder.Insert(j, new ExtendedFile(AppendedFileName));
                                    RenamedItems++;
                                    CommonFileAddedActions();
                                    FilesStatisticWritingActions();
                                    break;
                                    }
                                }
                            j++;
                            }
                        }
                    catch (Exception ex)
                        {
                        if (!ex.Message.Contains("Thread was being aborted."))
                            {
                            LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\tFile \"" + CurFilesInSPFolder[i].FullFileName + "\" was not processed due to error (" + SuccessItemsNum + " of " + TotalItems + "). Error message: '" + ex.Message + "'");
                            FailedItems++;
                            FilesStatisticWritingActions();
                            if (!IsErrorsSkipMode)
                                {
                                throw;
                                }
                            if (!IsConsoleMode)
                                {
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
                                Console.WriteLine("You have canceled data transer. Some information may be added incorrectly.");
                                }
                            else
                                {
                                CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                    Progress.ProgressLogTextBox.Text += "\n" + "You have canceled data transer. Some information may be added incorrectly.";
                                    Progress.ProgressLogScrollViewer.ScrollToBottom();
                                    }));
                                }
                            }
                        }
                    if (!IsConsoleMode)
                        {
                        CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                            Progress.updateProgressText(SuccessItemsNum + " of " + TotalItems + " files processed");
                            }));
                        }
                    }
                }
            CurFilesPath = Directory.GetDirectories(sSourceFolder);
            foreach (var Dir in CurFilesPath)
                {
                if (Dir != CurrentInfo.DirectoryForShare + "\\Forms")
                    {
                    string CurFolderName1 = System.IO.Path.GetFileName(Dir);
                    // Creating the folder as a list item and reloading CurFolder.Folders lets the
                    // lookup below find the new folder.
                    if (CommonExchangeMethods.GetFolderByName(CurFolder.Folders, CurFolderName1) == null)
                        {
                        ListItemCreationInformation lici = new ListItemCreationInformation();
                        lici.UnderlyingObjectType = FileSystemObjectType.Folder;
                        lici.FolderUrl = CurFolder.ServerRelativeUrl;
                        lici.LeafName = CurFolderName1;
                        Microsoft.SharePoint.Client.ListItem NewFolderItem = TargetList.AddItem(lici);
                        NewFolderItem.Update();
                        ctx.Load(CurFolder, F => F.Folders);
                        ctx.ExecuteQuery();
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tFolder created on server " + lici.FolderUrl);
                        }
                    Microsoft.SharePoint.Client.Folder TempFolder = CommonExchangeMethods.GetFolderByName(CurFolder.Folders, CurFolderName1);
                    // The child folder's Folders and Files must be loaded before recursing,
                    // because the next level reads both without loading them.
                    ctx.Load(TempFolder, F => F.Folders, F => F.Files);
                    ctx.ExecuteQuery();
                    CC_RecursiveCopy(Dir, ctx, TempFolder, TargetFolders, TargetList);
                    }
                }
            }

        /// <summary>
        /// Copies the mapped column values from a File or XFolder element onto the item. For new
        /// items with IsPreservePermissions set, it also applies the exported permissions. Ends
        /// with item.Update().
        /// </summary>
        private void SP_FillItemInfoFromXML(XElement FileXElement, SPListItem item, SPWeb spWeb, bool IsNewItem)
            {
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tSP_FillItemInfoFromXML started. File.Name = " + FileXElement.Element(System.Xml.Linq.XName.Get("Name")).Value + "; IsNewItem = " + IsNewItem);
            foreach (var Cell in FileXElement.Elements(System.Xml.Linq.XName.Get("Field", "")))
                {
                // An InternalName found at index k in SourceColumns is written to TargetColumns[k], so
                // both lists must stay aligned. Unmapped fields are ignored.
                int chosenColumnIndex = CurrentInfo.SourceColumns.IndexOf(Cell.Attribute(System.Xml.Linq.XName.Get("InternalName", "")).Value);
                if (chosenColumnIndex >= 0)
                    {
                    item[CurrentInfo.TargetColumns[chosenColumnIndex]] = Cell.Value;
                    }
                }
            if (IsNewItem && CurrentInfo.IsPreservePermissions)
                {
                // HasPermissions must be present and parse as a bool. A missing attribute throws,
                // and the caller counts the file as failed.
                if (bool.Parse(FileXElement.Attribute(System.Xml.Linq.XName.Get("HasPermissions", "")).Value))
                    {
                    // Inheritance is broken with the parent's assignments copied, and then all of
                    // them are removed. The item ends up with only the exported assignments.
                    item.BreakRoleInheritance(true);
                    while (item.RoleAssignments.Count>0)
                        {
                        item.RoleAssignments.Remove(0);
                        }
                    XElement Permissions = FileXElement.Element(System.Xml.Linq.XName.Get("SPPermissions"));
                    for (int i = 0; i < Permissions.Elements().ToList().Count; i++)
                        {
                        XElement Permission = Permissions.Elements().ToList()[i];
                        SPPrincipal targetPrincipal = SharePointHelper.MemberDefined(spWeb, Permission.Attribute(System.Xml.Linq.XName.Get("PermissionName", "")).Value);
                        if (targetPrincipal != null)
                            {
                            SPRoleAssignment userPermission = new SPRoleAssignment(targetPrincipal);
                            foreach (var RoleDefinitionBinding in Permission.Elements())
                                {
                                // Each child value must be a name of SPRoleType. Enum.Parse throws
                                // on anything else.
                                userPermission.RoleDefinitionBindings.Add(spWeb.RoleDefinitions.GetByType((SPRoleType)(Enum.Parse(typeof(SPRoleType), RoleDefinitionBinding.Value))));
                                }
                            item.RoleAssignments.Add(userPermission);
                            }
                        else
                            {
                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Can't find a user or group '" + Permission.Attribute(System.Xml.Linq.XName.Get("PermissionName", "")).Value + "' on the Sharepoint server. Not all SPPermissions were set correctly.");
                            // Throwing here fails the whole file, but the content is already
                            // uploaded and the assignments applied so far remain. The client
                            // version only logs.
                            throw new Exception("Can't find a user or group '" + Permission.Attribute(System.Xml.Linq.XName.Get("PermissionName", "")).Value + "' on the Sharepoint server.");
                            }
                        }
                    }
                else
                {
                    // A new item with no permissions of its own is put back on inheritance.
                    item.ResetRoleInheritance();
                }
                }
            item.Update();
            }
        /// <summary>
        /// Client version of SP_FillItemInfoFromXML. Unlike the server version, an unknown
        /// principal is logged and skipped. The final ExecuteQuery commits the field values and the
        /// permission changes together.
        /// </summary>
        private void CC_FillItemInfoFromXML(XElement FileXElement, Microsoft.SharePoint.Client.ClientContext ctx, Microsoft.SharePoint.Client.ListItem item, bool IsNewItem)
            {
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tCC_FillItemInfoFromXML started. File.Name = " + FileXElement.Element(System.Xml.Linq.XName.Get("Name")).Value + "; IsNewItem = " + IsNewItem);
            foreach (var Cell in FileXElement.Elements(System.Xml.Linq.XName.Get("Field", "")))
                {
                int chosenColumnIndex = CurrentInfo.SourceColumns.IndexOf(Cell.Attribute(System.Xml.Linq.XName.Get("InternalName", "")).Value);
                if (chosenColumnIndex >= 0)
                    {
                    item[CurrentInfo.TargetColumns[chosenColumnIndex]] = Cell.Value;
                    }
                }
            item.Update();
            if (IsNewItem)
                {
                // RoleAssignments must be loaded before its Count is read in the removal loop
                // below.
                ctx.Load(item.RoleAssignments);
                ctx.ExecuteQuery();
                if (CurrentInfo.IsPreservePermissions)
                    {
                    if (bool.Parse(FileXElement.Attribute(System.Xml.Linq.XName.Get("HasPermissions", "")).Value))
                        {
                        item.BreakRoleInheritance(true,true);
                        while (item.RoleAssignments.Count > 0)
                            {
                            // The loop depends on DeleteObject removing the entry from the loaded
                            // collection, so that Count reaches zero.
                            item.RoleAssignments[0].DeleteObject();
                            }
                        XElement Permissions = FileXElement.Element(System.Xml.Linq.XName.Get("SPPermissions"));
                        for (int i = 0; i < Permissions.Elements().ToList().Count; i++)
                            {
                            XElement Permission = Permissions.Elements().ToList()[i];
                            Microsoft.SharePoint.Client.Principal targetPrincipal = SharePointHelper.MemberDefined(ctx, ctx.Web, Permission.Attribute(System.Xml.Linq.XName.Get("PermissionName", "")).Value);
                            if (targetPrincipal != null)
                                {
                                RoleDefinitionBindingCollection oWebsiteRoleDefinitionBindingCollection = new RoleDefinitionBindingCollection(ctx);

                                foreach (var RoleDefinitionBinding in Permission.Elements())
                                    {
                                    oWebsiteRoleDefinitionBindingCollection.Add(ctx.Web.RoleDefinitions.GetByType((RoleType)(Enum.Parse(typeof(RoleType), RoleDefinitionBinding.Value))));
                                    }
                                item.RoleAssignments.Add(targetPrincipal, oWebsiteRoleDefinitionBindingCollection);
                                }
                            else
                                {
                                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Can't find a user or group '" + Permission.Attribute(System.Xml.Linq.XName.Get("PermissionName", "")).Value + "' on the Sharepoint server. Not all SPPermissions were set correctly.");
                                }
                            }
                        }
                    else
                        {
                        item.ResetRoleInheritance();
                        }
                    }
                item.Update();
                }
            ctx.ExecuteQuery();
            }
        /// <summary>
        /// Copies an exported XML package into an SPFolder. File elements are merged against the
        /// server names using the same rules as SP_RecursiveCopy, with metadata applied from each
        /// element. XFolder elements are then created or updated and processed recursively.
        /// </summary>
        private void SP_XMLRecursiveCopy(XElement CurXElement, Microsoft.SharePoint.SPFolder CurFolder, List<Microsoft.SharePoint.SPListItem> AddedItems, List<Microsoft.SharePoint.SPListItem> ModifiedItems)
            {
            List<XElement> CurFilesInSPFolder = new List<XElement>();
            List<XElement> CurFolderInSPFolder = new List<XElement>();
            foreach (var Node in CurXElement.Nodes())
                {
                // Every child node is assumed to be an element. A text or comment node here yields
                // null and throws.
                XElement xelement = Node as XElement;
                if (xelement.Name.LocalName == "File")
                    {
                    CurFilesInSPFolder.Add(xelement);
                    }
                else if (xelement.Name.LocalName == "XFolder")
                    {
                    CurFolderInSPFolder.Add(xelement);
                    }
                }
            List<ExtendedFile> ExtendedFilesInSPFolder = new List<ExtendedFile>();
            List<ExtendedFile> CurFilesInSourceFolder = new List<ExtendedFile>();
            int j = 0;
            for (int i = 0; i < CurFilesInSPFolder.Count; i++)
                {
                ExtendedFilesInSPFolder.Add(new ExtendedFile(CurFilesInSPFolder[i]));
                }
            for (int i = 0; i < CurFolder.Files.Count; i++)
                {
                CurFilesInSourceFolder.Add(new ExtendedFile(CurFolder.Files[i].Name));
                }
            ExtendedFilesInSPFolder.Sort(ExtendedFile.FromLessToGreatestCompare);

            CurFilesInSourceFolder.Sort(ExtendedFile.FromLessToGreatestCompare);
            CurFilesInSourceFolder.Add(ExtendedFile.BiggestElement);
            for (int i = 0; i < ExtendedFilesInSPFolder.Count; i++)
                {
                try
                    {
                    if (!IsConsoleMode && CurrentInfo.IfExistsAction != "Append unique id")
                        {
                        Progress.PassedFilesCount++;
                        }
                    string FileName = ExtendedFilesInSPFolder[i].FileName;
                    if (CurrentInfo.IfExistsAction == "Overwrite")
                        {
                        try
                            {
                            CurFolder.Files.Delete(CurFolder.Files[FileName].Url);
                            }
                        catch
                            {
                            }
                        Microsoft.SharePoint.SPListItem ItemForUpdate = CurFolder.Files.Add(FileName, System.IO.File.ReadAllBytes(ExtendedFilesInSPFolder[i].FullFileName), true).Item;
                        // The existing file was deleted above, so the item is always new and gets
                        // the package's permissions.
                        bool IsNewItem = true;
                        // Metadata and permissions are applied before the merge scan below, which
                        // only sorts the item into the added or modified list.
                        SP_FillItemInfoFromXML(ExtendedFilesInSPFolder[i].FileXElement, ItemForUpdate, CurFolder.ParentWeb, IsNewItem);
                        bool addedItem = true;
                        while (((ExtendedFilesInSPFolder[i] > CurFilesInSourceFolder[j]) || (ExtendedFilesInSPFolder[i] == CurFilesInSourceFolder[j])) && ((j < CurFilesInSourceFolder.Count)))
                            {
                            if (ExtendedFilesInSPFolder[i].FileName == CurFilesInSourceFolder[j].FileName)
                                {
                                ModifiedItems.Add(ItemForUpdate);
                                addedItem = false;
                                break;
                                }
                            j++;
                            }
                        if (addedItem)
                            {
                            AddedItems.Add(ItemForUpdate);
                            }
                        CurFolder.Update();
                        CommonFileAddedActions();
                        FilesStatisticWritingActions();
                        }
                    else if ((CurrentInfo.IfExistsAction == "Skip") || (CurrentInfo.IfExistsAction == "Append unique id"))
                        {
                        while ((j < CurFilesInSourceFolder.Count))
                            {
                            if (ExtendedFilesInSPFolder[i] < CurFilesInSourceFolder[j])
                                {
                                if (!IsConsoleMode && CurrentInfo.IfExistsAction == "Append unique id")
                                    {
                                    Progress.PassedFilesCount++;
                                    }
                                Microsoft.SharePoint.SPListItem ItemForUpdate = CurFolder.Files.Add(FileName, System.IO.File.ReadAllBytes(ExtendedFilesInSPFolder[i].FullFileName), true).Item;
                                // Files uploaded without a name clash are always new, so their
                                // permissions are applied.
                                SP_FillItemInfoFromXML(ExtendedFilesInSPFolder[i].FileXElement, ItemForUpdate, CurFolder.ParentWeb, true);
                                AddedItems.Add(ItemForUpdate);
                                CurFolder.Update();
                                CurFilesInSourceFolder.Insert(j, ExtendedFilesInSPFolder[i]);
                                CommonFileAddedActions();
                                FilesStatisticWritingActions();
                                ExtendedFilesInSPFolder.RemoveAt(i);
                                i--;
                                break;
                                }
                            else if (ExtendedFilesInSPFolder[i] == CurFilesInSourceFolder[j])
                                {
                                if (CurrentInfo.IfExistsAction == "Skip")
                                    {
                                    SkippedItems++;
                                    CommonFileAddedActions();
                                    FilesStatisticWritingActions();
                                    }
                                j++;
                                break;
                                }
                            j++;
                            }
                        }
                    }
                catch (Exception ex)
                    {
                    if (!ex.Message.Contains("Thread was being aborted."))
                        {
                        LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\tFile \"" + ExtendedFilesInSPFolder[i].FullFileName + "\" was not processed due to error (" + SuccessItemsNum + " of " + TotalItems + "). Error message: '" + ex.Message + "'");
                        FailedItems++;
                        FilesStatisticWritingActions();
                        if (!IsErrorsSkipMode)
                            {
                            throw;
                            }
                        if (!IsConsoleMode)
                            {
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
                            Console.WriteLine("You have canceled data transer. Some information may be added incorrectly.");
                            }
                        else
                        {
                            CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                Progress.ProgressLogTextBox.Text += "\n" + "You have canceled data transer. Some information may be added incorrectly.";
                                Progress.ProgressLogScrollViewer.ScrollToBottom();
                                }));
                            }
                        }
                    }
                if (!IsConsoleMode)
                    {
                    CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            Progress.updateProgressText(SuccessItemsNum + " of " + TotalItems + " files processed");
                        }));
                    }
                }
            if (CurrentInfo.IfExistsAction == "Append unique id")
                {
                j = 0;
                for (int i = 0; i < ExtendedFilesInSPFolder.Count; i++)
                    {
                    string AppendedFileName = "";
                    try
                        {
                        while (j < CurFilesInSourceFolder.Count)
                            {
                            if (ExtendedFilesInSPFolder[i] < CurFilesInSourceFolder[j])
                                {
                                if ((ExtendedFilesInSPFolder[i].BaseFileName != CurFilesInSourceFolder[j].BaseFileName) || ((ExtendedFilesInSPFolder[i].BaseFileName == CurFilesInSourceFolder[j].BaseFileName) && (CurFilesInSourceFolder[j].AppendedID > CurFilesInSourceFolder[j - 1].AppendedID + 1)))
                                    {
                                    if (!IsConsoleMode)
                                        {
                                        Progress.PassedFilesCount++;
                                        }
                                    AppendedFileName = ExtendedFilesInSPFolder[i].BaseFileName + "(" + (CurFilesInSourceFolder[j - 1].AppendedID + 1) + ")" + Path.GetExtension(ExtendedFilesInSPFolder[i].FileName);                                   
                                    Microsoft.SharePoint.SPListItem ItemForUpdate = CurFolder.Files.Add(AppendedFileName, System.IO.File.ReadAllBytes(ExtendedFilesInSPFolder[i].FullFileName), true).Item;
                                    SP_FillItemInfoFromXML(ExtendedFilesInSPFolder[i].FileXElement, ItemForUpdate, CurFolder.ParentWeb, true);
                                    AddedItems.Add(ItemForUpdate);
                                    CurFolder.Update();
                                    CurFilesInSourceFolder.Insert(j, new ExtendedFile(AppendedFileName));
                                    RenamedItems++;
                                    CommonFileAddedActions();
                                    FilesStatisticWritingActions();
                                    break;
                                    }
                                }
                            j++;
                            }
                        }
                    catch (Exception ex)
                        {
                        if (!ex.Message.Contains("Thread was being aborted."))
                            {
                            LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\tFile \"" + ExtendedFilesInSPFolder[i].FullFileName + "\" was not processed due to error (" + SuccessItemsNum + " of " + TotalItems + "). Error message: '" + ex.Message + "'");
                            FailedItems++;
                            FilesStatisticWritingActions();
                            if (!IsErrorsSkipMode)
                                {
                                throw;
                                }
                            if (!IsConsoleMode)
                                {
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
                                Console.WriteLine("You have canceled data transer. Some information may be added incorrectly.");
                                }
                            else
                            {
                                CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                    Progress.ProgressLogTextBox.Text += "\n" + "You have canceled data transer. Some information may be added incorrectly.";
                                    Progress.ProgressLogScrollViewer.ScrollToBottom();
                                    }));
                                }
                            }
                        }
                    if (!IsConsoleMode)
                        {
                        CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                Progress.updateProgressText(SuccessItemsNum + " of " + TotalItems + " files processed");
                            }));
                        }
                    }
                }
            foreach (var CurFolderInXML in CurFolderInSPFolder)
                {
                string CurFolderName1 = CurFolderInXML.Attribute(System.Xml.Linq.XName.Get("Name", "")).Value;
                // "Forms" is skipped only directly under the library root. A "Forms" folder deeper
                // in the tree is copied.
                if (!((CurFolderName1 == "Forms") && (CurFolder.Name == CurFolder.DocumentLibrary.RootFolder.Name) && (CurFolder.ParentFolder.Name == "")))
                    {
                    try
                        {
                        // If the folder exists, its metadata is refreshed without touching
                        // permissions (IsNewItem false). If lookup or item access fails with one
                        // of these two messages, the folder is created and gets full metadata and
                        // permissions.
                        bool IsFolderExists = CurFolder.SubFolders[CurFolderName1].Exists;
                        if (CurFolderInXML.Name.LocalName == "XFolder")
                            {
                            SP_FillItemInfoFromXML(CurFolderInXML, CurFolder.SubFolders[CurFolderName1].Item, CurFolder.SubFolders[CurFolderName1].ParentWeb, false);
                            }
                        }
                    catch(Exception ex)
                        {
                        if (ex.Message.Contains("Value does not fall within the expected range")||ex.Message.Contains("The object specified does not belong to a lists"))
                            {
                            var NewItem=CurFolder.SubFolders.Add(CurFolderName1).Item;
                            if (CurFolderInXML.Name.LocalName == "XFolder")
                                {
                                // A missing principal on the new folder is logged and counted, and
                                // the import goes on, as for a file.
                                try
                                    {
                                    SP_FillItemInfoFromXML(CurFolderInXML, NewItem, CurFolder.ParentWeb, true);
                                    }
                                catch (Exception FolderEx)
                                    {
                                    LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\tFolder \"" + NewItem.Url + "\" was not processed due to error (" + SuccessItemsNum + " of " + TotalItems + "). Error message: '" + FolderEx.Message + "'");
                                    FailedItems++;
                                    FilesStatisticWritingActions();
                                    if (!IsErrorsSkipMode)
                                        {
                                        throw;
                                        }
                                    }
                                }
                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tFolder created on server " + NewItem.Url);
                            }
                        else
                            {
                            // Rethrowing here leaves this level. The remaining sibling folders are
                            // not processed, and the caller sees the exception.
                            throw ex;
                            }
                        }
                    SP_XMLRecursiveCopy(CurFolderInXML, CurFolder.SubFolders[CurFolderName1], AddedItems,ModifiedItems);
                    }
                }
            }
        /// <summary>
        /// Client version of SP_XMLRecursiveCopy. StartTargetFolder is the library root name, used
        /// to spot the root "Forms" folder. TargetFolders supplies the list items of folders that
        /// existed before the run.
        /// </summary>
        private void CC_XMLRecursiveCopy(XElement CurXElement, Microsoft.SharePoint.Client.ClientContext ctx, Microsoft.SharePoint.Client.Folder CurFolder, string StartTargetFolder, Dictionary<string, ListItem> TargetFolders, Microsoft.SharePoint.Client.List TargetList)
            {
            List<XElement> CurFilesInSPFolder = new List<XElement>();
            List<XElement> CurFolderInSPFolder = new List<XElement>();
            foreach (var Node in CurXElement.Nodes())
                {
                XElement xelement = Node as XElement;
                if (xelement.Name.LocalName == "File")
                    {
                    CurFilesInSPFolder.Add(xelement);
                    }
                else if (xelement.Name.LocalName == "XFolder")
                    {
                    CurFolderInSPFolder.Add(xelement);
                    }
                }
            List<ExtendedFile> ExtendedFilesInSPFolder = new List<ExtendedFile>();
            List<ExtendedFile> CurFilesInSourceFolder = new List<ExtendedFile>();
            int j = 0;
            for (int i = 0; i < CurFilesInSPFolder.Count; i++)
                {
                ExtendedFilesInSPFolder.Add(new ExtendedFile(CurFilesInSPFolder[i]));
                }
            for (int i = 0; i < CurFolder.Files.Count; i++)
                {
                CurFilesInSourceFolder.Add(new ExtendedFile(CurFolder.Files[i].Name));
                }
            ExtendedFilesInSPFolder.Sort(ExtendedFile.FromLessToGreatestCompare);
            CurFilesInSourceFolder.Sort(ExtendedFile.FromLessToGreatestCompare);
            CurFilesInSourceFolder.Add(ExtendedFile.BiggestElement);
            for (int i = 0; i < ExtendedFilesInSPFolder.Count; i++)
                {
                try
                    {
                    if (!IsConsoleMode && CurrentInfo.IfExistsAction != "Append unique id")
                        {
                        Progress.PassedFilesCount++;
                        }
                    string FileName = ExtendedFilesInSPFolder[i].FileName;
                    if (CurrentInfo.IfExistsAction == "Overwrite")
                        {
                        FileCreationInformation fci = new FileCreationInformation();
                        fci.Content = System.IO.File.ReadAllBytes(ExtendedFilesInSPFolder[i].FullFileName);
                        fci.Overwrite = true;
                        fci.Url = FileName;
                        Microsoft.SharePoint.Client.ListItem ItemForUpdate = CurFolder.Files.Add(fci).ListItemAllFields;
                        bool IsNewItem = true;
                        for (int exNum = 0; exNum < CurFilesInSourceFolder.Count; exNum++)
                            {
                            if (CurFilesInSourceFolder[exNum].FileName == FileName)
                                {
                                IsNewItem = false;
                                break;
                                }
                            }
                        // The file is uploaded by the Files.Add call and the query inside
                        // CC_FillItemInfoFromXML, so metadata lands in the same round trip as the
                        // content.
                        CC_FillItemInfoFromXML(ExtendedFilesInSPFolder[i].FileXElement, ctx, ItemForUpdate, IsNewItem);
                        CurFolder.Update();
                        CommonFileAddedActions();
                        FilesStatisticWritingActions();
                        ctx.ExecuteQuery();
                        }
                    else if ((CurrentInfo.IfExistsAction == "Skip") || (CurrentInfo.IfExistsAction == "Append unique id"))
                        {
                        while ((j < CurFilesInSourceFolder.Count))
                            {
                            if (ExtendedFilesInSPFolder[i] < CurFilesInSourceFolder[j])
                                {
                                if (!IsConsoleMode && CurrentInfo.IfExistsAction == "Append unique id")
                                    {
                                    Progress.PassedFilesCount++;
                                    }
                                FileCreationInformation fci = new FileCreationInformation();
                                fci.Content = System.IO.File.ReadAllBytes(ExtendedFilesInSPFolder[i].FullFileName);
                                fci.Overwrite = true;
                                fci.Url = FileName;
                                Microsoft.SharePoint.Client.ListItem ItemForUpdate = CurFolder.Files.Add(fci).ListItemAllFields;
                                CC_FillItemInfoFromXML(ExtendedFilesInSPFolder[i].FileXElement, ctx, ItemForUpdate, true);
                                CurFolder.Update();
                                CurFilesInSourceFolder.Insert(j, ExtendedFilesInSPFolder[i]);
                                CommonFileAddedActions();
                                FilesStatisticWritingActions();
                                ctx.ExecuteQuery();
                                ExtendedFilesInSPFolder.RemoveAt(i);
                                i--;
                                break;
                                }
                            else if (ExtendedFilesInSPFolder[i] == CurFilesInSourceFolder[j])
                                {
                                if (CurrentInfo.IfExistsAction == "Skip")
                                    {
                                    SkippedItems++;
                                    CommonFileAddedActions();
                                    FilesStatisticWritingActions();
                                    }
                                j++;
                                break;
                                }
                            j++;
                            }
                        }
                    }
                catch (Exception ex)
                    {
                    if (!ex.Message.Contains("Thread was being aborted."))
                        {
                        LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\tFile \"" + ExtendedFilesInSPFolder[i].FullFileName + "\" was not processed due to error (" + SuccessItemsNum + " of " + TotalItems + "). Error message: '" + ex.Message + "'");
                        FailedItems++;
                        FilesStatisticWritingActions();
                        if (!IsErrorsSkipMode)
                            {
                            throw;
                            }
                        if (!IsConsoleMode)
                            {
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
                            Console.WriteLine("You have canceled data transer. Some information may be added incorrectly.");
                            }
                        else
                            {
                            CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                Progress.ProgressLogTextBox.Text += "\n" + "You have canceled data transer. Some information may be added incorrectly.";
                                Progress.ProgressLogScrollViewer.ScrollToBottom();
                                }));
                            }
                        }
                    }
                if (!IsConsoleMode)
                    {
                    CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                        Progress.updateProgressText(SuccessItemsNum + " of " + TotalItems + " files processed");
                        }));
                    }
                }
            if (CurrentInfo.IfExistsAction == "Append unique id")
                {
                j = 0;
                for (int i = 0; i < ExtendedFilesInSPFolder.Count; i++)
                    {
                    string AppendedFileName = "";
                    try
                        {
                        while (j < CurFilesInSourceFolder.Count)
                            {
                            if (ExtendedFilesInSPFolder[i] < CurFilesInSourceFolder[j])
                                {
                                if ((ExtendedFilesInSPFolder[i].BaseFileName != CurFilesInSourceFolder[j].BaseFileName) || ((ExtendedFilesInSPFolder[i].BaseFileName == CurFilesInSourceFolder[j].BaseFileName) && (CurFilesInSourceFolder[j].AppendedID > CurFilesInSourceFolder[j - 1].AppendedID + 1)))
                                    {
                                    if (!IsConsoleMode)
                                        {
                                        Progress.PassedFilesCount++;
                                        }
                                    AppendedFileName = ExtendedFilesInSPFolder[i].BaseFileName + "(" + (CurFilesInSourceFolder[j - 1].AppendedID + 1) + ")" + Path.GetExtension(ExtendedFilesInSPFolder[i].FileName);
                                    FileCreationInformation fci = new FileCreationInformation();
                                    fci.Content = System.IO.File.ReadAllBytes(ExtendedFilesInSPFolder[i].FullFileName);
                                    fci.Overwrite = true;
                                    fci.Url = AppendedFileName;
                                    Microsoft.SharePoint.Client.ListItem ItemForUpdate = CurFolder.Files.Add(fci).ListItemAllFields;
                                    CC_FillItemInfoFromXML(ExtendedFilesInSPFolder[i].FileXElement, ctx, ItemForUpdate, true);
                                    CurFolder.Update();
                                    CurFilesInSourceFolder.Insert(j, new ExtendedFile(AppendedFileName));
                                    RenamedItems++;
                                    CommonFileAddedActions();
                                    FilesStatisticWritingActions();
                                    ctx.ExecuteQuery();
                                    break;
                                    }
                                }
                            j++;
                            }
                        }
                    catch (Exception ex)
                        {
                        if (!ex.Message.Contains("Thread was being aborted."))
                            {
                            LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\tFile \"" + ExtendedFilesInSPFolder[i].FullFileName + "\" was not processed due to error (" + SuccessItemsNum + " of " + TotalItems + "). Error message: '" + ex.Message + "'");
                            FailedItems++;
                            FilesStatisticWritingActions();
                            if (!IsErrorsSkipMode)
                                {
                                throw;
                                }
                            if (!IsConsoleMode)
                                {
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
                                Console.WriteLine("You have canceled data transer. Some information may be added incorrectly.");
                                }
                            else
                            {
                                CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                    Progress.ProgressLogTextBox.Text += "\n" + "You have canceled data transer. Some information may be added incorrectly.";
                                    Progress.ProgressLogScrollViewer.ScrollToBottom();
                                    }));
                                }
                            }
                        }
                    if (!IsConsoleMode)
                        {
                        CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                            Progress.updateProgressText(SuccessItemsNum + " of " + TotalItems + " files processed");
                            }));
                        }
                    }
                }
            foreach (var CurFolderInXML in CurFolderInSPFolder)
                {
                string CurFolderName1 = CurFolderInXML.Attribute(System.Xml.Linq.XName.Get("Name", "")).Value;
                if (!((CurFolderName1 == "Forms") && (CurFolder.Name == StartTargetFolder) && (CurFolder.ParentFolder.Name == "")))
                    {
                    if (CommonExchangeMethods.GetFolderByName(CurFolder.Folders, CurFolderName1) != null)
                        {
                        // Existing folders are looked up by server-relative URL in the map built
                        // before the copy.
                        CC_FillItemInfoFromXML(CurFolderInXML, ctx, TargetFolders[CommonExchangeMethods.GetFolderByName(CurFolder.Folders, CurFolderName1).ServerRelativeUrl], false);
                        }
                    else
                        {
                        ListItemCreationInformation lici = new ListItemCreationInformation();
                        lici.UnderlyingObjectType = FileSystemObjectType.Folder;
                        lici.FolderUrl = CurFolder.ServerRelativeUrl;
                        lici.LeafName = CurFolderName1;
                        Microsoft.SharePoint.Client.ListItem NewFolderItem = TargetList.AddItem(lici);
                        NewFolderItem.Update();
                        ctx.Load(CurFolder, F => F.Folders);
                        ctx.ExecuteQuery();
                        // The folder item must exist on the server (the ExecuteQuery above) before
                        // its permissions can be changed.
                        CC_FillItemInfoFromXML(CurFolderInXML, ctx, NewFolderItem, true);
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tFolder created on server " + lici.FolderUrl);
                        }
                    Microsoft.SharePoint.Client.Folder TempFolder = CommonExchangeMethods.GetFolderByName(CurFolder.Folders, CurFolderName1);
                    ctx.Load(TempFolder, F => F.Folders, F => F.Files);
                    ctx.ExecuteQuery();
                    CC_XMLRecursiveCopy(CurFolderInXML, ctx, TempFolder, StartTargetFolder, TargetFolders, TargetList);
                    }
                }
            }
            /// <summary>
            /// Uploads through the server object model. It optionally creates the target library,
            /// copies the files with item events switched off, and then starts the auto-start
            /// workflows for the items it added or changed.
            /// </summary>
            private void SP_ShareFilesInLib()
                {
                LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\tSP_ShareFilesInLib started");
                using (SPSite OriginalSPSite = new SPSite(CurrentInfo.FirstSiteUrl,CurrentUserToken))
                    {
                    using (SPWeb OriginalSPWeb = OriginalSPSite.OpenWeb())
                        {
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tStarting to upload files on server");
                        DateTime start = DateTime.Now;
                        SP_ItemEventReceiverHandling EventReceiverHandling = new SP_ItemEventReceiverHandling();
                        // Events stay off while files are written, so receivers on the library do
                        // not fire once per upload. They are switched back on before the workflows
                        // start.
                        EventReceiverHandling.DisableEventFiring();
                        if (CurrentInfo.IsNewDestinationListShouldBeCreated)
                            {
                            LastActionTime = DateTime.Now;
                            try
                                {
                                if (IsConsoleMode)
                                    {
                                    Console.WriteLine("Creating new Document Library");
                                    }
                                else
                                    {
                                    CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                        {
                                        Progress.updateProgressText("Creating new Document Library");
                                        Progress.ProgressLogTextBox.Text += "\n" + "Creating new Document Library";
                                        Progress.ProgressLogScrollViewer.ScrollToBottom();
                                        }));
                                    }
                                ListCustomTemplate LCT = ListCustomTemplate.Load(DocLibExportXML.Element(System.Xml.Linq.XName.Get("XListSettings", "")));
                                LCT.CreateList(OriginalSPWeb,CurrentInfo.TargetListName,CurrentInfo.IsPreservePermissions);
                                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tNew Document Library has been created in " + (DateTime.Now - LastActionTime).TotalSeconds.ToString("0.##") + " seconds");
                                LastActionTime = DateTime.Now;
                                if (IsConsoleMode)
                                    {
                                    Console.WriteLine("New Document Library has been created");
                                    }
                                else
                                    {
                                    CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                        {
                                        Progress.ProgressLogTextBox.Text += "\n" + "New Document Library has been created";
                                        Progress.ProgressLogScrollViewer.ScrollToBottom();
                                        }));
                                    }
                                }
                            catch (Exception ex)
                                {
                                // Cancellation is detected by the abort message text rather than
                                // the exception type. It is reported and not counted as a failed
                                // item.
                                if (!ex.Message.Contains("Thread was being aborted."))
                                    {
                                    // A missing user or group is not fatal. It is recorded as a
                                    // share error, and the upload goes on into the library that
                                    // was created.
                                    if (ex.Message.Contains("Can't find user or group at the server"))
                                        {
                                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tCan't find user or group at the server. Not all permissions were transfered.");
                                        if (IsConsoleMode)
                                            {
                                            Console.WriteLine("Can't find user or group at the server. Not all permissions were transfered.");
                                            SharedErrors++;
                                            }
                                        else
                                            {
                                            Progress.ShareErrors.Add(new ShareErrorsResult(-1, "Can't find user or group at the server. Not all permissions were transfered."));
                                            CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                                {
                                                Progress.ProgressLogTextBox.Text += "\n" + "Can't find user or group at the server. Not all permissions were transfered.";
                                                Progress.ProgressLogScrollViewer.ScrollToBottom();
                                                }));
                                            }
                                        }
                                    else
                                        {
                                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tThere is an error occured while creating List. Error message: '" + ex.Message + "'");
                                        if (IsConsoleMode)
                                            {
                                            Console.WriteLine("There is an error occured while creating List. Error message: '" + ex.Message + "'");
                                            SharedErrors++;
                                            }
                                        else
                                            {
                                            Progress.ShareErrors.Add(new ShareErrorsResult(-1, "There is an error occured while creating List. Error message: '" + ex.Message + "'"));
                                            CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                                {
                                                Progress.ProgressLogTextBox.Text += "\n" + "There is an error occured while creating List. Error message: '" + ex.Message + "'";
                                                Progress.ProgressLogScrollViewer.ScrollToBottom();
                                                }));
                                            }
                                        // The caller matches this exact message text to tell a
                                        // list creation failure apart from other errors. Changing
                                        // the text breaks that match in ShareFilesInLib.
                                        throw new Exception("List creation problem");
                                        }
                                    }
                                else
                                    {
                                    if (IsConsoleMode)
                                        {
                                        Console.WriteLine("You have canceled data transer. Some information may be added incorrectly.");
                                        }
                                    else
                                        {
                                        CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                            {
                                            Progress.ProgressLogTextBox.Text += "\n" + "You have canceled data transer. Some information may be added incorrectly.";
                                            Progress.ProgressLogScrollViewer.ScrollToBottom();
                                            }));
                                        }
                                    }
                                }
                            }
                        SPList TargetList = OriginalSPWeb.Lists[CurrentInfo.TargetListName];
                        SPWorkflowManager wm = OriginalSPWeb.Site.WorkflowManager;
                        // The associations are read once here. The same collection is used for
                        // every item in the workflow loops.
                        SPWorkflowAssociationCollection wfAssociations = OriginalSPWeb.Lists[CurrentInfo.TargetListName].WorkflowAssociations;
                        List<Microsoft.SharePoint.SPListItem> NewItems = new List<Microsoft.SharePoint.SPListItem>();
                        List<Microsoft.SharePoint.SPListItem> ModifiedItems = new List<Microsoft.SharePoint.SPListItem>();
                        if (CurrentInfo.FileDataContainerType == FileDataContainerTypes.XML)
                            {
                            // ExportRoot is computed here but no later line in this method reads
                            // it.
                            string ExportRoot = Path.GetDirectoryName(CurrentInfo.FilePath) + "\\" + "Exported Files";
                            SP_XMLRecursiveCopy(DocLibExportXML, TargetList.RootFolder, NewItems, ModifiedItems);
                            }
                        else if (CurrentInfo.FileDataContainerType == FileDataContainerTypes.Folder)
                            {
                            SP_RecursiveCopy(CurrentInfo.DirectoryForShare, TargetList.RootFolder, CurrentInfo.TargetListName, NewItems, ModifiedItems);
                            }
                        if (IsConsoleMode)
                            {
                            Console.WriteLine("Totals: " + SuccessItemsNum + " successfully processed, "+ RenamedItems +" renamed; " + FailedItems + " errors; " + TotalItems + " total)");
                            }
                        else
                            {
                            CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                Progress.ProgressLogTextBox.Text += "\n" + "Totals: " + SuccessItemsNum + " successfully processed, "+RenamedItems+" renamed; " + FailedItems + " errors; " + TotalItems + " total)";
                                Progress.ProgressLogScrollViewer.ScrollToBottom();
                                LastActionTime = DateTime.Now;
                                }));
                            }
                        // This must come before the workflow loop. The workflows are started by
                        // hand below for exactly the items this run touched.
                        EventReceiverHandling.EnableEventFiring();
                        if(!CurrentInfo.IsWorkflowsShouldBeSkipped)
                            {
                            if (IsConsoleMode)
                                {
                                Console.WriteLine("Starting workflows");
                                }
                            else
                                {
                                CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                    Progress.updateProgressText("Starting workflows. Please wait...");
                                    Progress.ProgressLogTextBox.Text += "\n" + "Starting workflows";
                                    Progress.ProgressLogScrollViewer.ScrollToBottom();
                                    }));
                                }
                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Starting workflows");
                            try
                                {
                                // New items start only the associations marked to start on create.
                                // Items whose name already existed start only those marked to
                                // start on change. An item is never started twice by these loops.
                                for (int i = 0; i < NewItems.Count; i++)
                                    {
                                    for (int j = 0; j < wfAssociations.Count; j++)
                                        {
                                        if (wfAssociations[j].AutoStartCreate)
                                            {
                                            wm.StartWorkflow(NewItems[i], wfAssociations[j], wfAssociations[j].AssociationData, true);
                                            }
                                        }
                                    }
                                for (int i = 0; i < ModifiedItems.Count; i++)
                                    {
                                    for (int j = 0; j < wfAssociations.Count; j++)
                                        {
                                        if (wfAssociations[j].AutoStartChange)
                                            {
                                            wm.StartWorkflow(ModifiedItems[i], wfAssociations[j], wfAssociations[j].AssociationData, true);
                                            }
                                        }
                                    }
                                }
                            catch (Exception ex)
                                {
                                // Any workflow failure ends the whole loop. A thread abort is
                                // reported as a cancel; any other exception is logged and
                                // recorded as a share error.
                                if (ex.Message.Contains("Thread was being aborted."))
                                    {
                                    if (IsConsoleMode)
                                        {
                                        Console.WriteLine("You have canceled data transer. Some information may be added incorrectly.");
                                        }
                                    else
                                        {
                                        CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                            {
                                            Progress.ProgressLogTextBox.Text += "\n" + "You have canceled data transer. Some information may be added incorrectly.";
                                            Progress.ProgressLogScrollViewer.ScrollToBottom();
                                            }));
                                        }
                                    }
                                else
                                    {
                                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tIt was impossible to start workflow. Error message: '" + ex.Message + "'");
                                    if (IsConsoleMode)
                                        {
                                        Console.WriteLine("It was impossible to start workflow. Error message: '" + ex.Message + "'");
                                        SharedErrors++;
                                        }
                                    else
                                        {
                                        Progress.ShareErrors.Add(new ShareErrorsResult(-1, "It was impossible to start workflow. Error message: '" + ex.Message + "'"));
                                        CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                            {
                                            Progress.ProgressLogTextBox.Text += "\n" + "It was impossible to start workflow. Error message: '" + ex.Message + "'";
                                            Progress.ProgressLogScrollViewer.ScrollToBottom();
                                            }));
                                        }
                                    }
                                }
                            }
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tUpload completed in" + (DateTime.Now - start).TotalSeconds.ToString("0.##") + " seconds");
                        }
                    }
                }
            /// <summary>
            /// The client object model version of SP_ShareFilesInLib. It connects and may create
            /// the list, then builds a map of existing folders and copies either the XML package or
            /// the local folder. Workflows are not started in this path.
            /// </summary>
            private void CC_ShareFilesInLib()
                {
                LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\tCC_ShareFilesInLib started");
                using (ClientContext OriginalClientContext = new ClientContext(CurrentInfo.FirstSiteUrl))
                    {
                    // Sites of the generic type sign in with the network credentials alone. Other
                    // sites also attach the claims helper to every web request. The first
                    // ExecuteQuery makes a failed sign-in surface here, before any upload starts.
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
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tStarting to upload files on server");
                    DateTime start = DateTime.Now;
                    if (CurrentInfo.IsNewDestinationListShouldBeCreated)
                        {
                        LastActionTime = DateTime.Now;
                        try
                            {
                            if (IsConsoleMode)
                                {
                                Console.WriteLine("Creating new Document Library");
                                }
                            else
                                {
                                CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                    Progress.updateProgressText("Creating new Document Library");
                                    Progress.ProgressLogTextBox.Text += "\n" + "Creating new Document Library";
                                    Progress.ProgressLogScrollViewer.ScrollToBottom();
                                    }));
                                }
                            ListCustomTemplate LCT = ListCustomTemplate.Load(DocLibExportXML.Element(System.Xml.Linq.XName.Get("XListSettings", "")));
                            LCT.CreateList(OriginalClientContext, CurrentInfo.TargetListName, CurrentInfo.IsPreservePermissions);
                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tNew Document Library has been created in "+(DateTime.Now - LastActionTime).TotalSeconds.ToString("0.##")+" seconds");
                            LastActionTime = DateTime.Now;
                            if (IsConsoleMode)
                                {
                                Console.WriteLine("New Document Library has been created");
                                }
                            else
                                {
                                CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                    {
                                    Progress.ProgressLogTextBox.Text += "\n" + "New Document Library has been created";
                                    Progress.ProgressLogScrollViewer.ScrollToBottom();
                                    }));
                                }
                            }
                        catch (Exception ex)
                            {
                            if (!ex.Message.Contains("Thread was being aborted."))
                                {
                                if (ex.Message.Contains("Can't find user or group at the server"))
                                    {
                                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tCan't find user or group at the server. Not all permissions were transfered.");
                                    if (IsConsoleMode)
                                        {
                                        Console.WriteLine("Can't find user or group at the server. Not all permissions were transfered.");
                                        SharedErrors++;
                                        }
                                    else
                                        {
                                        Progress.ShareErrors.Add(new ShareErrorsResult(-1, "Can't find user or group at the server. Not all permissions were transfered."));
                                        CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                            {
                                            Progress.ProgressLogTextBox.Text += "\n" + "Can't find user or group at the server. Not all permissions were transfered.";
                                            Progress.ProgressLogScrollViewer.ScrollToBottom();
                                            }));
                                        }
                                    }
                                else
                                    {
                                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tThere is an error occured while creating DocumentLibrary. Error message: '" + ex.Message + "'");
                                    if (IsConsoleMode)
                                        {
                                        Console.WriteLine("There is an error occured while creating DocumentLibrary. Error message: '" + ex.Message + "'");
                                        SharedErrors++;
                                        }
                                    else
                                        {
                                        Progress.ShareErrors.Add(new ShareErrorsResult(-1, "There is an error occured while creating DocumentLibrary. Error message: '" + ex.Message + "'"));
                                        CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                            {
                                            Progress.ProgressLogTextBox.Text += "\n" + "There is an error occured while creating DocumentLibrary. Error message: '" + ex.Message + "'";
                                            Progress.ProgressLogScrollViewer.ScrollToBottom();
                                            }));
                                        }
                                    throw new Exception("List creation problem");
                                    }
                                }
                            else
                                {
                                if (IsConsoleMode)
                                    {
                                    Console.WriteLine("You have canceled data transer. Some information may be added incorrectly.");
                                    }
                                else
                                {
                                    CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                        {
                                        Progress.ProgressLogTextBox.Text += "\n" + "You have canceled data transer. Some information may be added incorrectly.";
                                        Progress.ProgressLogScrollViewer.ScrollToBottom();
                                        }));
                                    }
                                }
                            }
                        }
                    Microsoft.SharePoint.Client.List TargetList = OriginalClientContext.Web.Lists.GetByTitle(CurrentInfo.TargetListName);
                    // The root folder, its subfolders, its files and its parent's name are loaded
                    // in one round trip. The recursive copy reads CurFolder.Files,
                    // CurFolder.Folders and, to spot the root "Forms" folder,
                    // CurFolder.ParentFolder.Name without loading them again.
                    OriginalClientContext.Load(TargetList, L => L.RootFolder, L => L.RootFolder.Folders, L => L.RootFolder.Files, L => L.RootFolder.ParentFolder.Name);
                    ListItemCollection TargetListItems = TargetList.GetItems(CamlQuery.CreateAllItemsQuery());
                    OriginalClientContext.Load(TargetListItems);
                    OriginalClientContext.ExecuteQuery();
                    // The map is keyed by folder server-relative URL, so folders of the same
                    // name in different places stay apart. CC_XMLRecursiveCopy looks up
                    // existing folders here.
                    Dictionary<string, ListItem> TargetFolders = new Dictionary<string, ListItem>();
                    for (int i = 0; i < TargetListItems.Count; i++)
                        {
                        if (TargetListItems[i].FileSystemObjectType == FileSystemObjectType.Folder)
                            {
                            TargetFolders.Add(TargetListItems[i]["FileRef"].ToString(), TargetListItems[i]);
                            }
                        }
                    if (CurrentInfo.FileDataContainerType == FileDataContainerTypes.XML)
                        {
                        string ExportRoot = Path.GetDirectoryName(CurrentInfo.FilePath) + "\\" + "Exported Files";

                        // The root folder name is passed down so that deeper levels can tell
                        // whether they are at the library root. Only the root's "Forms" folder is
                        // skipped.
                        CC_XMLRecursiveCopy(DocLibExportXML, OriginalClientContext, TargetList.RootFolder, TargetList.RootFolder.Name, TargetFolders, TargetList);
                        }
                    else if (CurrentInfo.FileDataContainerType == FileDataContainerTypes.Folder)
                        {
                        CC_RecursiveCopy(CurrentInfo.DirectoryForShare, OriginalClientContext, TargetList.RootFolder, TargetFolders, TargetList);
                        }
                    if (IsConsoleMode)
                        {
                        Console.WriteLine("Totals: " + SuccessItemsNum + " successfully processed, " + RenamedItems + " renamed; " + FailedItems + " errors; " + TotalItems + " total)");
                        }
                    else
                        {
                        CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                            Progress.ProgressLogTextBox.Text += "\n" + "Totals: " + SuccessItemsNum + " successfully processed, " + RenamedItems + " renamed; " + FailedItems + " errors; " + TotalItems + " total)";
                            Progress.ProgressLogScrollViewer.ScrollToBottom();
                            LastActionTime = DateTime.Now;
                            }));
                        }
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tUpload completed in " + (DateTime.Now - start).TotalSeconds.ToString("0.##") + "seconds");
                    }
                }
            /// <summary>
            /// Entry point for the library import. It counts the items, resets the counters, picks
            /// the server or client path by connection type, and reports the outcome. List creation
            /// failures are reported here; every other exception is rethrown.
            /// </summary>
            public void ShareFilesInLib()
                {
                DateTime StartTime = DateTime.Now;
                if (CurrentInfo.FileDataContainerType == FileDataContainerTypes.XML)
                    {
                    // In XML mode the package is parsed once and kept in DocLibExportXML. Both the
                    // list settings and the file tree are read from it later.
                    DocLibExportXML = XElement.Parse(System.IO.File.ReadAllText(CurrentInfo.FilePath));
                    // TotalItems counts File elements at every XFolder depth. It is the
                    // denominator for all "n of m" messages.
                    TotalItems = GetFilesInXMLCount(DocLibExportXML);
                    }
                else if (CurrentInfo.FileDataContainerType == FileDataContainerTypes.Folder)
                    {
                    TotalItems = GetFilesCount(CurrentInfo.DirectoryForShare);
                    }
                if (!IsConsoleMode)
                    {
                    Progress.FilesCount = TotalItems;
                    DefaultProgress.StartTime = StartTime;
                    CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                        Progress.updateProgressText("0 of " + TotalItems + " files processed");
                        }));
                    }
                // Reset before the upload, because SuccessItemsNum is incremented for uploaded
                // files and for skipped ones alike.
                SuccessItemsNum = 0;
                if (!IsConsoleMode)
                    {
                    DefaultProgress.SuccessItems = 0;
                    DefaultProgress.TotalItems = Progress.FilesCount;
                    }
                try
                    {
                    if (ConnectionType == ConnectionTypes.SPSiteConnection)
                        {
                        SP_ShareFilesInLib();
                        }
                    else
                        {
                        CC_ShareFilesInLib();
                        }
                    if (IsConsoleMode)
                        {
                        Console.WriteLine(SuccessItemsNum + " of " + TotalItems + " files were processed.");
                        // Skipped files count as processed, so this branch reports only failures
                        // or files that were never reached.
                        if (TotalItems != SuccessItemsNum)
                            {
                            Console.WriteLine((TotalItems - SuccessItemsNum) + " files were not processed due to errors (see log file for details).");
                            Console.WriteLine("View log File at: " + Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + ProgrammInfo.ProgrammName + "\\" + ProgrammInfo.ProgrammName + ".log");
                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tOperation completed. There were some errors while processing.");
                            Console.WriteLine("Operation completed. There were some errors while processing.");
                            }
                        else
                            {
                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tOperation completed successfully.");
                            Console.WriteLine("Operation completed successfully");
                            }
                        }
                    else
                        {
                        DefaultProgress.TotalExpendedSeconds = (DateTime.Now - StartTime).TotalSeconds;
                        CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                            Progress.ProgressLogTextBox.Text += "\n" + DefaultProgress.SuccessItems + " of " + Progress.FilesCount + " files were processed.";
                            if (Progress.FilesCount != DefaultProgress.SuccessItems)
                                {
                                Progress.ProgressLogTextBox.Text += "\n" + (Progress.FilesCount - DefaultProgress.SuccessItems) + " files were not processed due to errors (see log file for details)..";
                                Progress.ShareErrors.Add(new ShareErrorsResult(-1, (Progress.FilesCount - DefaultProgress.SuccessItems) + " files were not processed due to errors (see log file for details)."));
                                Progress.updateFinished("Operation completed. There were some errors while processing.", Progress.ShareErrors);
                                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tOperation completed. There were some errors while processing.");
                                Progress.ProgressLogTextBox.Text += "\n" + "Operation completed. There were some errors while processing.";
                                }
                            else
                                {
                                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tOperation completed successfully.");
                                Progress.updateProgressText("Operation completed successfully");
                                Progress.updateFinished("Operation completed successfully", Progress.ShareErrors);
                                Progress.ProgressLogTextBox.Text += "\n" + "Operation completed successfully";
                                }
                            Hyperlink LogLink = new Hyperlink();
                            LogLink.Inlines.Add("View log File");
                            // A WPF Hyperlink raises RequestNavigate only when NavigateUri is set.
                            // The handler ignores the URI and opens the log file in Notepad.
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
                catch (Exception ex)
                    {
                    // This is the sentinel thrown by the list creation catch blocks. Any other
                    // failure propagates to the caller.
                    if (ex.Message == "List creation problem")
                        {
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tOperation completed. There were some errors while processing.");
                        if (IsConsoleMode)
                            {
                            Console.WriteLine("View log File at: " + Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + ProgrammInfo.ProgrammName + "\\" + ProgrammInfo.ProgrammName + ".log");
                            Console.WriteLine("Operation completed. There were some errors while processing.");
                            }
                        else
                            {
                            CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                Hyperlink LogLink = new Hyperlink();
                                LogLink.Inlines.Add("View log File");
                                LogLink.NavigateUri = new Uri("http://www.google.com");
                                LogLink.RequestNavigate += new RequestNavigateEventHandler((sender, args) =>
                                    {
                                    System.Diagnostics.Process.Start("notepad.exe", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + ProgrammInfo.ProgrammName + "\\" + ProgrammInfo.ProgrammName + ".log");
                                    });
                                Paragraph LogParagraph = new Paragraph();
                                LogParagraph.Inlines.Add(LogLink);
                                Progress.ProgressLogLinkTextBox.Document.Blocks.Add(LogParagraph);
                                Progress.updateFinished("Operation completed. There were some errors while processing.", Progress.ShareErrors);
                                Progress.ProgressLogTextBox.Text += "\n" + "Operation completed. There were some errors while processing.";
                                Progress.ProgressLogScrollViewer.ScrollToBottom();
                                }));
                            }
                        }
                    else
                        {
                        throw;
                        }
                    }
                }
            /// <summary>
            /// Parses a list export. The root must declare TypeOfOperation "List" or
            /// "DiscussionBoard". Returns one ListItemData per ListItem element, with fields in
            /// TargetColumns order, plus a parallel list of permissions per item. The list template
            /// is returned through LCT.
            /// </summary>
            private List<ListItemData> DeserializeFromXML(string XMLPath, out List<List<Permission>> Permissions, out ListCustomTemplate LCT)
                {
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tStarting to parse XML File '" + XMLPath + "'");
                LastActionTime = DateTime.Now;
                List<ListItemData> Items = new List<ListItemData>();
                Permissions = new List<List<Permission>>();
                XElement RootXElement = XElement.Parse(System.IO.File.ReadAllText(XMLPath));
                if (RootXElement.Attribute(System.Xml.Linq.XName.Get("TypeOfOperation", "")).Value != "List" && RootXElement.Attribute(System.Xml.Linq.XName.Get("TypeOfOperation", "")).Value != "DiscussionBoard")
                    {
                    throw new Exception("Wrong File format. Please check input file.");
                    }
                LCT = ListCustomTemplate.Load(RootXElement.Element(System.Xml.Linq.XName.Get("XListSettings", "")));
                foreach (XElement ItemXElement in RootXElement.Elements(System.Xml.Linq.XName.Get("ListItem", "")))
                    {
                    // Every ListItem needs IsReply and ItemFieldsDataRelativeParentItemId
                    // attributes. A missing or malformed one throws, and the caller reports the
                    // file as incorrectly formatted.
                    Items.Add(new ListItemData(new List<StringFieldItem>(), bool.Parse(ItemXElement.Attribute(System.Xml.Linq.XName.Get("IsReply", "")).Value), int.Parse(ItemXElement.Attribute(System.Xml.Linq.XName.Get("ItemFieldsDataRelativeParentItemId", "")).Value)));
                    ListItemData CurItem = Items[Items.Count - 1];
                    for (int i = 0; i < CurrentInfo.TargetColumns.Count; i++)
                        {
                        // Each field starts as null. After parsing, a null value marks a mapped
                        // source column that the item did not contain.
                        CurItem.ItemFieldsData.Add(new StringFieldItem(CurrentInfo.TargetColumns[i], (string)null, CurrentInfo.FieldTypes[i]));
                        }
                    Permissions.Add(new List<Permission>());
                    List<Permission> CurPermissions = Permissions[Permissions.Count - 1];
                    string ContentTypeId = null;
                    string FileDirRef = null;
                    string FileLeafRef = null;
                    string ThreadIndex = null;
                    foreach (XNode ItemNode in ItemXElement.Nodes())
                        {
                        XElement ChildXElement = (XElement)ItemNode;
                        if (ChildXElement.Name == System.Xml.Linq.XName.Get("Field", ""))
                            {
                            string InternalName = ChildXElement.Attribute(System.Xml.Linq.XName.Get("InternalName", "")).Value;
                            for (int i = 0; i < CurrentInfo.SourceColumns.Count; i++)
                                {
                                if (CurrentInfo.SourceColumns[i] == InternalName)
                                    {
                                    if (CurrentInfo.FieldTypes[i] == SPFieldType.Attachments)
                                        {
                                        // An attachments field holds '|'-separated file paths.
                                        // Each file is read now, so a missing file fails the whole
                                        // parse. The field value becomes "True" or "False"
                                        // depending on whether any path was given.
                                        string[] AttachmentPaths = ChildXElement.Value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                                        CurItem.ItemFieldsData[i].Attachments = new List<Attachment>();
                                        CurItem.ItemFieldsData[i].FieldItem = (AttachmentPaths.Length > 0).ToString();
                                        foreach (string AttachmentPath in AttachmentPaths)
                                            {
                                            CurItem.ItemFieldsData[i].Attachments.Add(new Attachment(System.IO.File.ReadAllBytes(AttachmentPath), Path.GetFileName(AttachmentPath)));
                                            }
                                        }
                                    else
                                        {
                                        CurItem.ItemFieldsData[i].FieldItem = ChildXElement.Value;
                                        }
                                    }
                                else if (InternalName == "ContentTypeId")
                                    {
                                    ContentTypeId = ChildXElement.Value;
                                    }
                                else if (InternalName == "FileDirRef")
                                    {
                                    FileDirRef = ChildXElement.Value;
                                    }
                                else if (InternalName == "FileLeafRef")
                                    {
                                    FileLeafRef = ChildXElement.Value;
                                    }
                                else if (InternalName == "ThreadIndex")
                                    {
                                    ThreadIndex = ChildXElement.Value;
                                    }
                                }
                            }
                        else if (ChildXElement.Name == System.Xml.Linq.XName.Get("SPPermissions", ""))
                            {
                            foreach (XNode PermissionNode in ChildXElement.Nodes())
                                {
                                XElement PermissionXElement = (XElement)PermissionNode;
                                if (PermissionXElement.Name == System.Xml.Linq.XName.Get("Permission", ""))
                                    {
                                    CurPermissions.Add(new Permission());
                                    Permission CurPermission = CurPermissions[CurPermissions.Count - 1];
                                    CurPermission.MemberName = PermissionXElement.Attribute(System.Xml.Linq.XName.Get("PermissionName", "")).Value;
                                    CurPermission.RoleDefinitionBindingsTypes = new List<SPRoleType>();
                                    foreach (XNode BindingNode in PermissionXElement.Nodes())
                                        {
                                        XElement BindingXElement = (XElement)BindingNode;
                                        if (BindingXElement.Name == System.Xml.Linq.XName.Get("RoleDefinitionBindingName", ""))
                                            {
                                            CurPermission.RoleDefinitionBindingsTypes.Add((SPRoleType)Enum.Parse(typeof(SPRoleType), BindingXElement.Value));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    // A mapped column absent from the item fails the parse. A column mapped to
                    // "Empty" is filled with an empty string instead.
                    for (int i = 0; i < CurrentInfo.SourceColumns.Count; i++)
                        {
                        if (CurrentInfo.SourceColumns[i] != "Empty" && CurItem.ItemFieldsData[i].FieldItem == null)
                            {
                            throw new Exception("Input file does not contains fields defined in list associations");
                            }
                        if (CurrentInfo.SourceColumns[i] == "Empty")
                            {
                            CurItem.ItemFieldsData[i].FieldItem = "";
                            }
                        }
                    // The fixed fields are inserted at the front only after the mapping check,
                    // because index i above must line up with SourceColumns. ThreadIndex is added
                    // only for discussion replies that carry it.
                    CurItem.ItemFieldsData.Insert(0, new StringFieldItem("ContentTypeId", "ContentTypeId", ContentTypeId, SPFieldType.ContentTypeId, true));
                    CurItem.ItemFieldsData.Insert(1, new StringFieldItem("FileDirRef", "FileDirRef", FileDirRef, SPFieldType.Text, true));
                    CurItem.ItemFieldsData.Insert(2, new StringFieldItem("FileLeafRef", "FileLeafRef", FileLeafRef, SPFieldType.Text, true));
                    if (ThreadIndex != null)
                        {
                        CurItem.ItemFieldsData.Insert(3, new StringFieldItem("ThreadIndex", "ThreadIndex", ThreadIndex, SPFieldType.Text, true));
                        }
                    }
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tXML File '" + XMLPath + "' was parsed successfully. For " + (DateTime.Now - LastActionTime).TotalSeconds.ToString("0.##") + " seconds");
                return Items;
                }
            /// <summary>
            /// Splits CSV text into rows of cells. FieldSeparator and Quote can be any strings.
            /// Returns null when text follows a closing quote other than a separator or line end.
            /// The file is read from CurrentInfo.FilePath; the FilePath argument is not used.
            /// </summary>
            private List<List<string>> DeserializeFromCSV(string FilePath)
                {
                List<List<string>> Rows = new List<List<string>>();
                Rows.Add(new List<string>());
                StreamReader Reader = new StreamReader(CurrentInfo.FilePath);
                string Content = Reader.ReadToEnd();
                Reader.Close();
                Reader.Dispose();
                // Blank lines are dropped and the rest are rejoined with CRLF. The trailing CRLF
                // is then cut off, so the text must contain at least one non-blank line.
                string[] Lines = Content.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                Content = "";
                for (int i = 0; i < Lines.Length; i++)
                    {
                    if (Lines[i].Trim() != "")
                        {
                        Content = Content + Lines[i] + "\r\n";
                        }
                    }
                Content = Content.Remove(Content.Length - 2);
                // The first split ignores quoting. The loop below rejoins cells that were split
                // inside quotes and breaks rows at CRLF.
                List<string> Cells = new List<string>(Content.Split(new string[] { CurrentInfo.FieldSeparator }, StringSplitOptions.None));
                string Quote = CurrentInfo.Quote;
                for (int i = 0; i < Cells.Count; i++)
                    {
                    int EscapedQuoteOffset = 0;
                    while (true)
                        {
                        int OpenQuoteIndex = Cells[i].IndexOf(Quote, 0);
                        if (OpenQuoteIndex >= 0 && Cells[i].IndexOf("\r\n", 0, OpenQuoteIndex) < 0)
                            {
                            int CloseQuoteIndex = Cells[i].IndexOf(Quote, OpenQuoteIndex + EscapedQuoteOffset + Quote.Length);
                            // No closing quote means the separator fell inside a quoted value. The
                            // cell is joined with the next one and scanned again. For example,
                            // with "," and a double quote, the pieces "a and b" join back into
                            // "a,b".
                            if (CloseQuoteIndex < 0)
                                {
                                Cells[i] = Cells[i] + CurrentInfo.FieldSeparator + Cells[i + 1];
                                Cells.RemoveAt(i + 1);
                                }
                            else if (Cells[i].IndexOf(Quote, CloseQuoteIndex + Quote.Length) == CloseQuoteIndex + Quote.Length)
                                {
                                Cells[i] = Cells[i].Remove(CloseQuoteIndex, Quote.Length);
                                EscapedQuoteOffset = CloseQuoteIndex;
                                }
                            else
                                {
                                // A closing quote at the very end of the cell ends a plain quoted
                                // value. Both quotes are stripped.
                                if (CloseQuoteIndex + Quote.Length == Cells[i].Length)
                                    {
                                    Cells[i] = Cells[i].Remove(OpenQuoteIndex, Quote.Length);
                                    Cells[i] = Cells[i].Remove(CloseQuoteIndex - Quote.Length, Quote.Length);
                                    Rows[Rows.Count - 1].Add(Cells[i]);
                                    break;
                                    }
                                // A closing quote followed by CRLF ends the quoted value and also
                                // ends the row. The text after the CRLF stays in the cell and
                                // becomes the first cell of the new row.
                                if (Cells[i][CloseQuoteIndex + Quote.Length] == '\r' && Cells[i][CloseQuoteIndex + Quote.Length + 1] == '\n')
                                    {
                                    Cells[i] = Cells[i].Remove(OpenQuoteIndex, Quote.Length);
                                    Cells[i] = Cells[i].Remove(CloseQuoteIndex - Quote.Length, Quote.Length);
                                    Rows[Rows.Count - 1].Add(Cells[i].Substring(0, CloseQuoteIndex - Quote.Length));
                                    Cells[i] = Cells[i].Remove(0, CloseQuoteIndex - Quote.Length + 2);
                                    Rows.Add(new List<string>());
                                    EscapedQuoteOffset = 0;
                                    }
                                else
                                    {
                                    return null;
                                    }
                                }
                            }
                        else
                            {
                            // An unquoted cell, or the text before a quote, can still hold a row break,
                            // because lines were split only on the separator. Each CRLF closes the current row.
                            int LineBreakIndex = Cells[i].IndexOf("\r\n", 0);
                            if (LineBreakIndex >= 0)
                                {
                                Rows[Rows.Count - 1].Add(Cells[i].Substring(0, LineBreakIndex));
                                Cells[i] = Cells[i].Remove(0, LineBreakIndex + 2);
                                Rows.Add(new List<string>());
                                }
                            else
                                {
                                Rows[Rows.Count - 1].Add(Cells[i]);
                                break;
                                }
                            }
                        }
                    }
                return Rows;
                }
            /// <summary>
            /// Turns CSV rows into ListItemData in TargetColumns order. Headings come from the
            /// first row when IsCSVFileContainsHeadings is set. Otherwise they are "1", "2" and so
            /// on, so SourceColumns must name columns by position.
            /// </summary>
            private List<ListItemData> CompleteDeserializeFromCSV(string FilePath)
                {
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tStarting to parse CSV File '" + FilePath + "'");
                LastActionTime = DateTime.Now;
                List<List<string>> Rows = DeserializeFromCSV(FilePath);
                List<ListItemData> Items = new List<ListItemData>();
                List<string> Headings = new List<string>();
                if (CurrentInfo.IsCSVFileContainsHeadings)
                    {
                    for (int i = 0; i < Rows[0].Count; i++)
                        {
                        Headings.Add(Rows[0][i]);
                        }
                    Rows.RemoveAt(0);
                    }
                else
                    {
                    for (int i = 0; i < Rows[0].Count; i++)
                        {
                        Headings.Add((i + 1).ToString());
                        }
                    }
                for (int i = 0; i < Rows.Count; i++)
                    {
                    Items.Add(new ListItemData(new List<StringFieldItem>(), false));
                    Items[Items.Count - 1].ItemFieldsData.Insert(0, new StringFieldItem("ContentTypeId", "ContentTypeId", (string)null, SPFieldType.ContentTypeId, true));
                    Items[Items.Count - 1].ItemFieldsData.Insert(1, new StringFieldItem("FileDirRef", "FileDirRef", "", SPFieldType.Text, true));
                    Items[Items.Count - 1].ItemFieldsData.Insert(2, new StringFieldItem("FileLeafRef", "FileLeafRef", (string)null, SPFieldType.Text, true));
                    for (int j = 0; j < CurrentInfo.TargetColumns.Count; j++)
                        {
                        if (CurrentInfo.SourceColumns[j] != null)
                            {
                            // A mapped heading missing from the file fails the whole parse, unless
                            // it is mapped to "Empty". Columns mapped to null or "Empty" are left
                            // out of the item.
                            int HeadingIndex = Headings.IndexOf(CurrentInfo.SourceColumns[j]);
                            if (HeadingIndex >= 0)
                                {
                                Items[i].ItemFieldsData.Add(new StringFieldItem(CurrentInfo.TargetColumns[j], Rows[i][HeadingIndex], CurrentInfo.FieldTypes[j]));
                                }
                            else if (CurrentInfo.SourceColumns[j] != "Empty")
                                {
                                throw new Exception("Input file does not contains fields defined in list associations");
                                }
                            }
                        }
                    }
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tCSV File '" + FilePath + "' was parsed successfully. For " + (DateTime.Now - LastActionTime).TotalSeconds.ToString("0.##") + " seconds");
                return Items;
                }
            /// <summary>
            /// Entry point for list import. It parses XML or CSV into items and hands them to the
            /// shared import routine, which updates the counters through ref parameters.
            /// </summary>
            public void ShareFilesInList()
                {
                DateTime StartTime = DateTime.Now;
                if (IsConsoleMode)
                    {
                    Console.WriteLine("Starting input file analyzing...");
                    }
                else
                    {
                    DefaultProgress.StartTime = StartTime;
                    CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                        Progress.updateProgressText("Trying to parse the input File. Please wait...");
                        Progress.ProgressLogTextBox.Text += "\n" + "Starting input file analyzing...";
                        Progress.ProgressLogScrollViewer.ScrollToBottom();
                        }));
                    }
                List<ListItemData> Items = null;
                List<List<Permission>> Permissions = null;
                ListCustomTemplate LCT = null;
                try
                    {
                    switch (CurrentInfo.FileDataContainerType)
                        {
                        case FileDataContainerTypes.XML:
                            Items = DeserializeFromXML(CurrentInfo.FilePath, out Permissions, out LCT);
                            break;
                        case FileDataContainerTypes.CSV:
                            Items = CompleteDeserializeFromCSV(CurrentInfo.FilePath);
                            break;
                        }
                    }
                catch (Exception ex)
                    {
                    // A parse failure is reported as a format error and rethrown. After a thread
                    // abort, execution falls through with Items still null.
                    if (!ex.Message.Contains("Thread was being aborted."))
                        {
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tThe input File has an incorrect format. Please choose another input File.");
                        if (IsConsoleMode)
                            {
                            Console.WriteLine("The input File has an incorrect format. Please choose another input File.");
                            }
                        else
                            {
                            CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                Progress.ProgressLogTextBox.Text += "\n" + "The input File has an incorrect format. Please choose another input File.";
                                Progress.ProgressLogScrollViewer.ScrollToBottom();
                                }));
                            }
                        throw;
                        }
                    }
                TotalItems = Items.Count;
                if (IsConsoleMode)
                    {
                    Console.WriteLine("Input file analyzing has been finished");
                    Console.WriteLine("Starting generating query");
                    }
                else
                    {
                    CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                        Progress.ProgressLogTextBox.Text += "\n" + "Finishing analyzing input file";
                        Progress.ProgressLogScrollViewer.ScrollToBottom();
                        }));
                    // Parsing counts as the first 5 percent of the progress bar.
                    Progress.Counter = 5;
                    DefaultProgress.TotalItems = TotalItems;
                    CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                        Progress.updateProgress();
                        Progress.updateProgressText("Sending query to the server");
                        Progress.ProgressLogTextBox.Text += "\n" + "Starting generating query";
                        Progress.ProgressLogScrollViewer.ScrollToBottom();
                        }));
                    }
                try
                    {
                    switch (ConnectionType)
                        {
                        case ConnectionTypes.SPSiteConnection:
                            CommonExchangeMethods.CommonExchangeMethodsObject.SP_ImportDataToTargetSite(true, CurrentInfo, CurDispatcher, Progress, IsConsoleMode, IsErrorsSkipMode, ref SkippedItems, ref SharedErrors, CurrentUserToken, CurrentUserToken, ref LastActionTime, ref WithoutAttachmentsItemsNum, ref SuccessItemsNum, ref FailedItems, ref TotalItems, Items, Permissions, LCT);
                            break;
                        case ConnectionTypes.ClientContext:
                            CommonExchangeMethods.CommonExchangeMethodsObject.CC_ImportDataToTargetSite(true, CurrentInfo, CurDispatcher, Progress, IsConsoleMode, IsErrorsSkipMode, ref SkippedItems, ref SharedErrors, IsCurrentSiteHasGenericType, IsCurrentSiteHasGenericType, CurrentUserCredentials, CurrentUserCredentials, ref LastActionTime, ref WithoutAttachmentsItemsNum, ref SuccessItemsNum, ref FailedItems, ref TotalItems, Items, Permissions, LCT);
                            break;
                        }
                    if (IsConsoleMode)
                        {
                        // Items imported without their attachments still count as delivered.
                        // Anything short of the total is reported as skipped when no share errors
                        // were recorded, and as errors otherwise.
                        if (WithoutAttachmentsItemsNum + SuccessItemsNum == TotalItems)
                            {
                            Console.WriteLine("The progress has finished. All information had been sent to the sharepoint server successfully.");
                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tThe progress has finished. All information had been sent to the sharepoint server successfully.");
                            }
                        else if (SharedErrors == 0)
                            {
                            Console.WriteLine("The progress has finished. Some items were skipped.");
                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tThe progress has finished. Some items were skipped.");
                            }
                        else
                            {
                            Console.WriteLine("Operation completed. There were some errors while processing.");
                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tOperation completed. There were some errors while processing.");
                            }
                        }
                    else
                        {
                        DefaultProgress.TotalExpendedSeconds = (DateTime.Now - StartTime).TotalSeconds;
                        CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                            if (WithoutAttachmentsItemsNum + SuccessItemsNum == TotalItems)
                                {
                                Progress.updateFinished("The progress has finished. All information had been sent to the sharepoint server successfully.", Progress.ShareErrors);
                                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tThe progress has finished. All information had been sent to the sharepoint server successfully.");
                                Progress.ProgressLogTextBox.Text += "\n" + "The progress has finished. All information had been sent to the sharepoint server successfully.";
                                }
                            else if (Progress.ShareErrors.Count == 0)
                                {
                                Progress.updateFinished("The progress has finished. Some items were skipped.", Progress.ShareErrors);
                                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tThe progress has finished. Some items were skipped.");
                                Progress.ProgressLogTextBox.Text += "\n" + "The progress has finished. Some items were skipped.";
                                }
                            else
                                {
                                Progress.updateFinished("Operation completed. There were some errors while processing.", Progress.ShareErrors);
                                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tOperation completed. There were some errors while processing.");
                                Progress.ProgressLogTextBox.Text += "\n" + "Operation completed. There were some errors while processing.";
                                }
                            Hyperlink LogLink = new Hyperlink();
                            LogLink.Inlines.Add("View log File");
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
                catch (Exception ex)
                    {
                    if (ex.Message == "List creation problem")
                        {
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tOperation completed. There were some errors while processing.");
                        if (IsConsoleMode)
                            {
                            Console.WriteLine("View log File at: " + Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + ProgrammInfo.ProgrammName + "\\" + ProgrammInfo.ProgrammName + ".log");
                            Console.WriteLine("Operation completed. There were some errors while processing.");
                            }
                        else
                            {
                            CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                Hyperlink LogLink = new Hyperlink();
                                LogLink.Inlines.Add("View log File");
                                LogLink.NavigateUri = new Uri("http://www.google.com");
                                LogLink.RequestNavigate += new RequestNavigateEventHandler((sender, args) =>
                                    {
                                    System.Diagnostics.Process.Start("notepad.exe", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + ProgrammInfo.ProgrammName + "\\" + ProgrammInfo.ProgrammName + ".log");
                                    });
                                Paragraph LogParagraph = new Paragraph();
                                LogParagraph.Inlines.Add(LogLink);
                                Progress.ProgressLogLinkTextBox.Document.Blocks.Add(LogParagraph);
                                Progress.updateFinished("Operation completed. There were some errors while processing.", Progress.ShareErrors);
                                Progress.ProgressLogTextBox.Text += "\n" + "Operation completed. There were some errors while processing.";
                                Progress.ProgressLogScrollViewer.ScrollToBottom();
                                }));
                            }
                        }
                    else
                        {
                        throw;
                        }
                    }
                }
        }
    }
