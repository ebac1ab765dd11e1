using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Net;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Client;
using JaldaFen.ProceedureDialog.MsOnlineClaims;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Documents;

namespace JaldaFen.ProceedureDialog
{
    /// <summary>
    /// Copies documents between two libraries, or list items between two lists, over either the
    /// server object model (SP_ methods) or the client object model (CC_ methods). One instance is
    /// shared through ListToListProcessingObject, so the counters below carry over from one run to
    /// the next unless something resets them.
    /// </summary>
    public class ListToListProcessing
    {
        private DefaultProgress Progress;
        private bool IsConsoleMode;
        private Dispatcher CurDispatcher;

        private InfoForShare CurrentInfo;
        private SPUserToken CurrentFirstUserToken;
        private System.Net.NetworkCredential CurrentFirstUserCredentials;
        private bool IsFirstSiteHasGenericType;
        private SPUserToken CurrentSecondUserToken;
        private System.Net.NetworkCredential CurrentSecondUserCredentials;
        private bool IsSecondSiteHasGenericType;
        private ConnectionTypes FirstSiteConnectionType;
        private ConnectionTypes SecondSiteConnectionType;

        private int SuccessItemsNum = 0;
        private int WithoutAttachmentsItemsNum;
        private int FailedItems;
        private int RenamedItems;
        private int SkippedItems;
        private int SharedErrors = 0;
        private int TotalItems;

        private DateTime LastActionTime;

        private bool IsErrorsSkipMode = true;

        private static Object ListToListProcessingObject_Locker = new Object();
        private static ListToListProcessing _ListToListProcessingObject = new ListToListProcessing();

        public static ListToListProcessing ListToListProcessingObject
        {
            get 
            {
                lock (ListToListProcessingObject_Locker) { return _ListToListProcessingObject; }
            }
        }


        public void Initialize(DefaultProgress _Progress, Dispatcher _CurDispatcher)
        {
            IsConsoleMode = false;
            Progress = _Progress;
            CurDispatcher = _CurDispatcher;
            CurrentFirstUserToken = ProceedureDialog.ProceedureDialogObject.CurrentFirstUserToken;
            CurrentFirstUserCredentials = ProceedureDialog.ProceedureDialogObject.CurrentFirstUserCredentials;
            IsFirstSiteHasGenericType = ProceedureDialog.ProceedureDialogObject.IsFirstSiteHasGenericType;
            CurrentInfo = ProceedureDialog.ProceedureDialogObject.CurrentInfo;
            CurrentSecondUserToken = ProceedureDialog.ProceedureDialogObject.CurrentSecondUserToken;
            CurrentSecondUserCredentials = ProceedureDialog.ProceedureDialogObject.CurrentSecondUserCredentials;
            IsSecondSiteHasGenericType = ProceedureDialog.ProceedureDialogObject.IsSecondSiteHasGenericType;
            FirstSiteConnectionType = ProceedureDialog.ProceedureDialogObject.FirstSiteConnectionType;
            SecondSiteConnectionType = ProceedureDialog.ProceedureDialogObject.SecondSiteConnectionType;
        }

        public void InitializeConsoleMode(SPUserToken _CurrentFirstUserToken, System.Net.NetworkCredential _CurrentFirstUserCredentials, bool _IsFirstSiteHasGenericType, 
            SPUserToken _CurrentSecondUserToken, System.Net.NetworkCredential _CurrentSecondUserCredentials, bool _IsSecondSiteHasGenericType, ConnectionTypes _FirstSiteConnectionType, ConnectionTypes _SecondSiteConnectionType, InfoForShare _CurrentInfo, bool isErrorsSkipMode)
        {
            IsConsoleMode = true;
            CurrentFirstUserToken = _CurrentFirstUserToken;
            CurrentFirstUserCredentials = _CurrentFirstUserCredentials;
            IsFirstSiteHasGenericType = _IsFirstSiteHasGenericType;
            CurrentInfo = _CurrentInfo;
            IsErrorsSkipMode = isErrorsSkipMode;
            CurrentSecondUserToken = _CurrentSecondUserToken;
            CurrentSecondUserCredentials = _CurrentSecondUserCredentials;
            IsSecondSiteHasGenericType = _IsSecondSiteHasGenericType;
            FirstSiteConnectionType = _FirstSiteConnectionType;
            SecondSiteConnectionType = _SecondSiteConnectionType;
        }


        /// <summary>
        /// Counts files recursively, skipping the "Forms" folder directly under the start folder.
        /// The result becomes TotalItems, the denominator for progress.
        /// </summary>
        private int SP_GetFilesCount(string CurFolderName, SPFolderCollection CurFolderClollection, string StartFolderName)
        {
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tSP_GetFilesCount started");
            int res;

            res = CurFolderClollection[CurFolderName].Files.Count;

            foreach (SPFolder CurSubFolder in CurFolderClollection[CurFolderName].SubFolders)
            {
                if (!((CurSubFolder.Name == "Forms") && (CurFolderName == StartFolderName)))
                {
                    res = res + SP_GetFilesCount(CurSubFolder.Name, CurFolderClollection[CurFolderName].SubFolders, StartFolderName);
                }
            }
            return res;
        }
        /// <summary>
        /// Loads the folders and files of every counted subfolder in one batch before recursing, so
        /// each level costs one round trip.
        /// </summary>
        private int CC_GetFilesCount(ClientContext ctx, Microsoft.SharePoint.Client.Folder CurFolder, string StartFolderName)
        {
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tCC_GetFilesCount started");
            int res;

            res = CurFolder.Files.Count;

            foreach (Microsoft.SharePoint.Client.Folder CurSubFolder in CurFolder.Folders)
            {
                if (!((CurSubFolder.Name == "Forms") && (CurFolder.Name == StartFolderName)))
                {
                    ctx.Load(CurSubFolder, F => F.Folders, F => F.Files);
                }
            }
            ctx.ExecuteQuery();

            foreach (Microsoft.SharePoint.Client.Folder CurSubFolder in CurFolder.Folders)
            {
                if (!((CurSubFolder.Name == "Forms") && (CurFolder.Name == StartFolderName)))
                {
                    res = res + CC_GetFilesCount(ctx, CurSubFolder, StartFolderName);
                }
            }
            return res;
        }


        /// <summary>
        /// TotalItems must be non-zero when not in console mode, or the percentage division throws.
        /// With PassedFilesCount 3 and TotalItems 12, Counter becomes 25.
        /// </summary>
        private void CommonFileAddedActions()
        {
            SuccessItemsNum++;
            if (!IsConsoleMode)
            {
                DefaultProgress.SuccessItems++;
                Progress.Counter = Progress.PassedFilesCount * 100 / TotalItems;
                CurDispatcher.Invoke(DispatcherPriority.Send, new Action(()=> { Progress.updateProgress(); }));
            }
        }
        /// <summary>
        /// Skipped files go through CommonFileAddedActions too, so SuccessItemsNum also counts
        /// skips.
        /// </summary>
        private void SuccessFileAddedActions(string SourceFileName, string NewName)
        {
            CommonFileAddedActions();

            string message = "File \"" + SourceFileName + "\" successfully processed (" + SuccessItemsNum + " of " + TotalItems + " total) in " + ((DateTime.Now - LastActionTime).TotalSeconds).ToString("0.##") + "seconds. New name of the file - '" + NewName + "'";

            if (IsConsoleMode) { Console.WriteLine(); }
            else { CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.ProgressLogTextBox.Text = Progress.ProgressLogTextBox.Text + "\n" + message; Progress.ProgressLogScrollViewer.ScrollToBottom(); })); }
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + message);
            LastActionTime = DateTime.Now;
        }
        private void SkippedFileAddedActions(string SourceFileName)
        {
            CommonFileAddedActions();

            string message = "File \"" + SourceFileName + "\" skipped (" + SuccessItemsNum + " of " + TotalItems + " total)";

            if (IsConsoleMode) { Console.WriteLine(message); }
            else { CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.ProgressLogTextBox.Text = Progress.ProgressLogTextBox.Text + "\n" + message; Progress.ProgressLogScrollViewer.ScrollToBottom(); })); }
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + message + " in " + (DateTime.Now - LastActionTime).TotalSeconds.ToString("0.##") + "seconds");
            LastActionTime = DateTime.Now;
        }
        private void FilesStatisticWritingActions()
        {
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + SuccessItemsNum + " file(s) successfully processed, " + RenamedItems + " renamed. " + FailedItems + " file(s) with error. " + TotalItems + " files total");

            if (IsConsoleMode) { Console.WriteLine(SuccessItemsNum + " file(s) successfully processed, " + RenamedItems + " renamed. " + FailedItems + " file(s) with error. " + TotalItems + " files total"); }
            else { CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.ProgressLogTextBox.Text = Progress.ProgressLogTextBox.Text + "\n" + SuccessItemsNum + " file(s) successfully processed, " + RenamedItems + " renamed. " + FailedItems + " file(s) with error. " + TotalItems + " files total"; Progress.ProgressLogScrollViewer.ScrollToBottom(); })); }
        }


        // used when SPSite connection is on
        private void SP_CopyNeededFieldsFromFileToFile(SPWeb spWeb, SPListItem SourceItem, SPListItem TargetItem, bool isNewItem)
        {
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tSP_CopyNeededFieldsFromFileToFile started: SourceItem.Name = " + SourceItem.DisplayName + "; TargetItem.Name = " + TargetItem.DisplayName + "; isNewItem = " + isNewItem);

            for (int i = 0; i < CurrentInfo.SourceColumns.Count; i++)
            {
                // A source column that is null, empty or "Empty" means the target column at the
                // same index is left alone. SourceColumns and TargetColumns are paired by index,
                // so both must be at least as long as SourceColumns.
                if ((!(string.IsNullOrEmpty(CurrentInfo.SourceColumns[i]))) && (CurrentInfo.SourceColumns[i] != "Empty"))
                {
                    TargetItem[CurrentInfo.TargetColumns[i]] = SourceItem[CurrentInfo.SourceColumns[i]];
                }
            }
            if ((isNewItem)&&(CurrentInfo.IsPreservePermissions))
            {
                if (SourceItem.HasUniqueRoleAssignments)
                {
                    // Unique permissions are copied only for new items and only when
                    // IsPreservePermissions is set. The inherited assignments are copied in, then
                    // all of them are removed, so the target ends up with exactly the source's
                    // assignments.
                    TargetItem.BreakRoleInheritance(true);

                    while (TargetItem.RoleAssignments.Count > 0)
                    {
                        TargetItem.RoleAssignments.Remove(0);
                    }
                    for (int k = 0; k < SourceItem.RoleAssignments.Count; k++)
                    {
                        if (SharePointHelper.IsSPPrincipalDefined(spWeb, SourceItem.RoleAssignments[k].Member))
                        {
                            if (CurrentInfo.FirstSiteUrl == CurrentInfo.SecondSiteUrl) { TargetItem.RoleAssignments.Add(SourceItem.RoleAssignments[k]); }
                            else
                            {
                                // Another site has its own principals and role definitions, so the
                                // assignment is rebuilt from the target's principal of that name and
                                // its role definitions of the same types, without Guest (limited
                                // access), as CC_CopyNeededFieldsFromFileToFile does.
                                SPRoleAssignment TargetRoleAssignment = new SPRoleAssignment(SharePointHelper.MemberDefined(spWeb, SourceItem.RoleAssignments[k].Member.Name));
                                for (int l = 0; l < SourceItem.RoleAssignments[k].RoleDefinitionBindings.Count; l++)
                                {
                                    if (SourceItem.RoleAssignments[k].RoleDefinitionBindings[l].Type != SPRoleType.Guest) { TargetRoleAssignment.RoleDefinitionBindings.Add(spWeb.RoleDefinitions.GetByType(SourceItem.RoleAssignments[k].RoleDefinitionBindings[l].Type)); }
                                }
                                if (TargetRoleAssignment.RoleDefinitionBindings.Count > 0) { TargetItem.RoleAssignments.Add(TargetRoleAssignment); }
                            }
                        }
                        else
                        {
                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tCan't find a user or group '" + SourceItem.RoleAssignments[k].Member.Name + "' on the Sharepoint server. Not all SPPermissions were set correctly.");
                            // In this path a principal missing on the target aborts the whole
                            // item. The caller's catch counts it as a failed file.
                            throw new Exception("Can't find a user or group '" + SourceItem.RoleAssignments[k].Member + "' on the SharePoint server.");
                        }
                    }
                }
                else
                {
                    // A source that inherits permissions makes the target inherit too, undoing any
                    // unique permissions it had.
                    TargetItem.ResetRoleInheritance();
                }
            }
            // Field values and permissions are all saved by this one Update.
            TargetItem.Update();
        }


        // used when ClientContext connection is on
        private void CC_CopyNeededFieldsFromFileToFile(ClientContext SourceCtx, ClientContext TargetCtx, Microsoft.SharePoint.Client.ListItem SourceItem, Microsoft.SharePoint.Client.ListItem TargetItem, bool isNewItem, ref bool IsPermissionErrorOcured)
        {
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tCC_CopyNeededFieldsFromFileToFile started");
            // DisplayName and the field list are loaded on both sides before the values are read.
            // Each ExecuteQuery is a server round trip.
            SourceCtx.Load(SourceItem, I => I.DisplayName);
            SourceCtx.Load(SourceItem.ParentList.Fields);
            SourceCtx.ExecuteQuery();

            TargetCtx.Load(TargetItem, I => I.DisplayName);
            TargetCtx.Load(TargetItem.ParentList.Fields);
            TargetCtx.ExecuteQuery();

            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tCC_CopyNeededFieldsFromFileToFile info: SourceItem.Name = " + SourceItem.DisplayName + "; TargetItem.Name = " + TargetItem.DisplayName + "; isNewItem = " + isNewItem);


            Dictionary<string, Object> ItemData = SourceItem.FieldValues;

            for (int i = 0; i < CurrentInfo.SourceColumns.Count; i++)
            {
                // "Name" fields already updated when file has been uploaded
                if ((CurrentInfo.SourceColumns[i] != "Name") && (!(string.IsNullOrEmpty(CurrentInfo.SourceColumns[i]))) && (CurrentInfo.SourceColumns[i] != "Empty"))
                {
                    TargetItem[CurrentInfo.TargetColumns[i]] = ItemData[CurrentInfo.SourceColumns[i]];
                }
            }
            TargetItem.Update();

            if (isNewItem)
            {
                SourceCtx.Load(SourceItem.RoleAssignments);
                SourceCtx.ExecuteQuery();

                TargetCtx.Load(TargetItem.RoleAssignments);
                TargetCtx.ExecuteQuery();


                if (CurrentInfo.IsPreservePermissions)
                {
                    if (SourceItem.HasUniqueRoleAssignments)
                    {
                        for (int j = 0; j < SourceItem.RoleAssignments.Count; j++)
                        {
                            SourceCtx.Load(SourceItem.RoleAssignments[j],
                                           RA => RA.Member,
                                           RA => RA.Member.LoginName,
                                           RA => RA.RoleDefinitionBindings
                                );
                        }
                        SourceCtx.ExecuteQuery();

                        for (int j = 0; j < SourceItem.RoleAssignments.Count; j++)
                        {
                            for (int k = 0; k < SourceItem.RoleAssignments[j].RoleDefinitionBindings.Count; k++)
                            {
                                SourceCtx.Load(SourceItem.RoleAssignments[j].RoleDefinitionBindings[k],
                                               RDB => RDB.Name
                                    );
                            }
                        }
                        SourceCtx.ExecuteQuery();


                        TargetItem.BreakRoleInheritance(true, true);
                        // DeleteObject takes the assignment out of the loaded collection at once, so
                        // the first one is deleted until none is left. The deletions are sent with
                        // the final ExecuteQuery.
                        while (TargetItem.RoleAssignments.Count > 0)
                        {
                            TargetItem.RoleAssignments[0].DeleteObject();
                        }

                        for (int j = 0; j < SourceItem.RoleAssignments.Count; j++)
                        {
                          
                            if (SourceItem.RoleAssignments[j].RoleDefinitionBindings.Count > 0)
                            {
                                // A member whose only binding is Guest (limited access) is not
                                // copied, and Guest bindings are dropped from mixed sets. Principals
                                // are looked up on the target by Title, not by login name.
                                if ((SourceItem.RoleAssignments[j].RoleDefinitionBindings.Count != 1) || (SourceItem.RoleAssignments[j].RoleDefinitionBindings[0].RoleTypeKind != RoleType.Guest))
                                {
                                    Principal CurrentUserPrincipal = SharePointHelper.MemberDefined(TargetCtx, TargetCtx.Web, SourceItem.RoleAssignments[j].Member.Title);
                                    if (CurrentUserPrincipal != null)
                                    {
                                        if (SourceItem.RoleAssignments[j].RoleDefinitionBindings.Count > 0)
                                        {
                                            RoleDefinitionBindingCollection tmpRDBC = new Microsoft.SharePoint.Client.RoleDefinitionBindingCollection(TargetCtx);

                                            for (int k = 0; k < SourceItem.RoleAssignments[j].RoleDefinitionBindings.Count; k++)
                                            {
                                                if (SourceItem.RoleAssignments[j].RoleDefinitionBindings[k].RoleTypeKind != RoleType.Guest)
                                                {
                                                    tmpRDBC.Add(TargetCtx.Web.RoleDefinitions.GetByType(SourceItem.RoleAssignments[j].RoleDefinitionBindings[k].RoleTypeKind));
                                                }
                                            }
                                            TargetItem.RoleAssignments.Add(CurrentUserPrincipal, tmpRDBC);
                                        }
                                    }
                                    else
                                    {
                                        // A missing principal does not fail the item here. The
                                        // flag is reported once at the end of the run instead.
                                        IsPermissionErrorOcured = true;
                                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tCan't find a user or group '" + SourceItem.RoleAssignments[j].Member.Title + "' on the Sharepoint server. Not all SPPermissions were set correctly.");
                                    }
                                }
                            }
                            
                        }
                    }
                    else
                    {
                        TargetItem.ResetRoleInheritance();
                    }
                }
                TargetItem.Update();
            }
            // This sends the queued field updates and role changes in one batch.
            TargetCtx.ExecuteQuery();
        }


        // used when SPSite connection is on
        private void SP_RecursiveCopy(SPFolder SourceFolder, SPFolder TargetFolder, List<SPListItem> AddedItems, List<SPListItem> ModifiedItems, ref bool IsPermissionErrorOcured)
        {
            List<ExtendedFile> SourceFolderFiles = new List<ExtendedFile>();
            List<ExtendedFile> TargetFolderFiles = new List<ExtendedFile>();
            int j = 0;

            for (int i = 0; i < SourceFolder.Files.Count; i++)
            {
                SourceFolderFiles.Add(new ExtendedFile(SourceFolder.Files[i].Name));
            }
            for (int i = 0; i < TargetFolder.Files.Count; i++)
            {
                TargetFolderFiles.Add(new ExtendedFile(TargetFolder.Files[i].Name));
            }
            // Both name lists are sorted with the same comparer so the loops below can walk them
            // as a merge. The source and target indexes only move forward.
            SourceFolderFiles.Sort(ExtendedFile.FromLessToGreatestCompare);
            TargetFolderFiles.Sort(ExtendedFile.FromLessToGreatestCompare);
            // The sentinel compares greater than every real name. A source name is therefore
            // always less than some target entry, and the scan in the Skip and Append branches
            // always finds a place to stop.
            TargetFolderFiles.Add(ExtendedFile.BiggestElement);

            for (int i = 0; i < SourceFolderFiles.Count; i++)
            {
                try
                {
                    // In Append mode a file is counted only once it is actually uploaded (in the
                    // direct-upload branch or in the renaming pass). Counting it here as well
                    // would count it twice.
                    if ((!IsConsoleMode) && (CurrentInfo.IfExistsAction != "Append unique id")) { Progress.PassedFilesCount = Progress.PassedFilesCount + 1; }
                    string FileName = SourceFolderFiles[i].FileName;
                    if (CurrentInfo.IfExistsAction == "Overwrite")
                    {
                        Byte[] CurFile;
                        CurFile = SourceFolder.Files[FileName].OpenBinary();
                        SPListItem spListItem = TargetFolder.Files.Add(FileName, CurFile, true).Item;
                        bool isNewItem = true;

                        for (int k = 0; k < TargetFolderFiles.Count; k++)
                        {
                            if (TargetFolderFiles[k].FileName == FileName)
                            {
                                isNewItem = false;
                                break;
                            }
                        }
                        SP_CopyNeededFieldsFromFileToFile(TargetFolder.ParentWeb, SourceFolder.Files[FileName].Item, spListItem, isNewItem);

                        // check: if there is a concrete file in both SPWebs - then add it to ModifiedItems (for approving), if there is no - add to AddedItems (for starting workflows)
                        bool IsFileInModifiedItems = false;

                        // This advances j through target names that sort at or below the current
                        // source name. It only decides whether the item goes to ModifiedItems
                        // (changed) or to AddedItems (new), which later picks which auto-start
                        // workflows run. isNewItem was already worked out above by a full scan.
                        while ((SourceFolderFiles[i] > TargetFolderFiles[j]) || (SourceFolderFiles[i] == TargetFolderFiles[j]))
                        {
                            if (SourceFolderFiles[i].FileName == TargetFolderFiles[j].FileName)
                            {
                                ModifiedItems.Add(spListItem);
                                IsFileInModifiedItems = true;
                                break;
                            }
                            j++;
                        }
                        if (!IsFileInModifiedItems) { AddedItems.Add(spListItem); }
                        TargetFolder.Update();
                        CommonFileAddedActions();
                        FilesStatisticWritingActions();
                    }
                    else if ((CurrentInfo.IfExistsAction == "Skip") || (CurrentInfo.IfExistsAction == "Append unique id"))
                    {
                        while (j < TargetFolderFiles.Count)
                        {
                            // file from source site doesn't exist in target site list
                            if (SourceFolderFiles[i] < TargetFolderFiles[j])
                            {
                                if ((!IsConsoleMode) && (CurrentInfo.IfExistsAction == "Append unique id")) { Progress.PassedFilesCount = Progress.PassedFilesCount + 1; }
                                Byte[] CurFile;
                                CurFile = SourceFolder.Files[SourceFolderFiles[i].FileName].OpenBinary();
                                SPListItem spListItem = TargetFolder.Files.Add(FileName, CurFile, true).Item;

                                SP_CopyNeededFieldsFromFileToFile(TargetFolder.ParentWeb, SourceFolder.Files[SourceFolderFiles[i].FileName].Item, spListItem, true);
                                AddedItems.Add(spListItem);
                                TargetFolder.Update();
                                // The source entry is inserted into the target list at the
                                // position where it sorts, and then removed from the source list.
                                // After this, the Append pass only sees source files that still
                                // clash with a target name. The i-- makes up for the removal, so
                                // the next source file takes index i.
                                TargetFolderFiles.Insert(j, SourceFolderFiles[i]);
                                CommonFileAddedActions();
                                FilesStatisticWritingActions();
                                //initial i++, but for the same check, have to do i --
                                SourceFolderFiles.RemoveAt(i);
                                i--;
                                break;
                            }
                            // file from source site exists in target site list
                            else if (SourceFolderFiles[i] == TargetFolderFiles[j])
                            {
                                if (CurrentInfo.IfExistsAction == "Skip") 
                                {
                                    SkippedItems++;
                                    CommonFileAddedActions();
                                    FilesStatisticWritingActions();
                                }
                                // A name match consumes that target entry. In Append mode the file
                                // is left in SourceFolderFiles for the renaming pass below.
                                j++;
                                break;
                            }
                            j++;
                        }
                    }
                }
                catch (Exception e)
                {
                    // A thread abort from cancelling the run is detected by its message text and
                    // reported as a cancel, not counted as a failure.
                    if (!e.Message.Contains("Thread was being aborted."))
                    {
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "File \"" + SourceFolderFiles[i].FullFileName + "\" was not processed due to error (" + SuccessItemsNum + " of" + TotalItems + "). Error message: '" + e.Message + "'");
                        FailedItems++;
                        FilesStatisticWritingActions();
                        if (!IsErrorsSkipMode) { throw; }
                        if (!IsConsoleMode)
                        {
                            // Here the divisor is Progress.FilesCount. This path sets it equal to
                            // TotalItems.
                            Progress.Counter = Progress.PassedFilesCount * 100 / Progress.FilesCount;
                            CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.updateProgress(); }));
                        }
                    }
                    else
                    {
                        if (IsConsoleMode) { Console.WriteLine("You have canceled data transer. Some information may be added incorrectly."); }
                        else { CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.ProgressLogTextBox.Text += "\nYou have canceled data transer. Some information may be added incorrectly."; Progress.ProgressLogScrollViewer.ScrollToBottom(); })); }
                    }
                }
                if (!IsConsoleMode) { CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.updateProgressText(Progress.PassedFilesCount + " of " + TotalItems + " files has been processed."); })); }
            }
            // The second pass renames files that are left over because their names already exist.
            // Each one gets BaseFileName(n)+extension, where n is one more than the AppendedID of
            // the entry just before the insert point. For example, with report.docx,
            // report(1).docx and report(2).docx already present, the next one becomes
            // report(3).docx. j is never reset between files, so the scan continues from where the
            // previous file stopped.
            if (CurrentInfo.IfExistsAction == "Append unique id")
            {
                j = 0;
                for (int i = 0; i < SourceFolderFiles.Count; i++)
                {
                    string id = "";
                    try
                    {
                        for (; j < TargetFolderFiles.Count; j++)
                        {
                            if (SourceFolderFiles[i] < TargetFolderFiles[j])
                            {
                                // uploading all the childrens of one filename with various appendedIDs
                                // or only current uniq filename
                                if ((SourceFolderFiles[i].BaseFileName != TargetFolderFiles[j].BaseFileName) || ((SourceFolderFiles[i].BaseFileName == TargetFolderFiles[j].BaseFileName) && (TargetFolderFiles[j].AppendedID > (TargetFolderFiles[j - 1].AppendedID + 1))))
                                {
                                    if (!IsConsoleMode) { Progress.PassedFilesCount = Progress.PassedFilesCount + 1; }

                                    id = SourceFolderFiles[i].BaseFileName + "(" + (TargetFolderFiles[j - 1].AppendedID + 1) + ")" + Path.GetExtension(SourceFolderFiles[i].FileName);

                                    Byte[] CurFile;
                                    CurFile = SourceFolder.Files[SourceFolderFiles[i].FileName].OpenBinary();
                                    SPListItem spListItem = TargetFolder.Files.Add(id, CurFile, true).Item;

                                    SP_CopyNeededFieldsFromFileToFile(TargetFolder.ParentWeb, SourceFolder.Files[SourceFolderFiles[i].FileName].Item, spListItem, true);
                                    AddedItems.Add(spListItem);
                                    TargetFolder.Update();
                                    // The new name is inserted so that later files with the same
                                    // base name see it and take the following number.
                                    TargetFolderFiles.Insert(j, new ExtendedFile(id));
                                    RenamedItems++;
                                    CommonFileAddedActions();
                                    FilesStatisticWritingActions();
                                    break;
                                }

                            }
                        }
                    }
                    catch (Exception e)
                    {
                        if (!e.Message.Contains("Thread was being aborted."))
                        {
                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "File \"" + SourceFolderFiles[i].FullFileName + "\" was not processed due to error (" + SuccessItemsNum + " of " + TotalItems + "). Error message: '" + e.Message + "'");
                            FailedItems++;
                            FilesStatisticWritingActions();
                            if (!IsErrorsSkipMode) { throw; }
                            if (!IsConsoleMode)
                            {
                                Progress.Counter = Progress.PassedFilesCount * 100 / Progress.FilesCount;
                                CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.updateProgress(); }));
                            }
                        }
                        else
                        {
                            if (IsConsoleMode) { Console.WriteLine("You have canceled data transer. Some information may be added incorrectly."); }
                            else { CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.ProgressLogTextBox.Text += "\nYou have canceled data transer. Some information may be added incorrectly."; Progress.ProgressLogScrollViewer.ScrollToBottom(); })); }
                        }
                    }
                    if (!IsConsoleMode) { CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.updateProgressText(Progress.PassedFilesCount + " from " + TotalItems + " files that have been sent"); })); }
                }
            }

            // Copyping all subfolders
            foreach (SPFolder SourceSubFolder in SourceFolder.SubFolders)
            {
                // The library's own "Forms" folder directly under the root is not copied.
                // Subfolders with that name deeper down are copied.
                if (!((SourceSubFolder.Name == "Forms") && (SourceFolder.Name == SourceFolder.DocumentLibrary.RootFolder.Name) && (SourceFolder.ParentFolder.Name == "")))
                {
                    try
                    {
                        // A missing target subfolder is sent down the same path as the
                        // list-indexer error the server raises for an unknown name. The catch
                        // below matches on that message text, and only that text leads to the
                        // folder being created. Any other error is swallowed, and the recursion
                        // still runs.
                        if (TargetFolder.SubFolders[SourceSubFolder.Name].Exists != true)
                        {
                            throw new Exception("Value does not fall within the expected range");
                        }

                        SP_CopyNeededFieldsFromFileToFile(TargetFolder.ParentWeb, SourceFolder.SubFolders[SourceSubFolder.Name].Item, TargetFolder.SubFolders[SourceSubFolder.Name].Item, false);
                    }
                    catch (Exception e)
                    {
                        if (e.Message.Contains("Value does not fall within the expected range"))
                        {
                            // The new folder gets permissions copied as a new item. It is added to
                            // AddedItems so workflows that start on create run for it as well.
                            SPListItem NewFile = TargetFolder.SubFolders.Add(SourceSubFolder.Name).Item;
                            SP_CopyNeededFieldsFromFileToFile(TargetFolder.ParentWeb, SourceFolder.SubFolders[SourceSubFolder.Name].Item, TargetFolder.SubFolders[SourceSubFolder.Name].Item, true);
                            AddedItems.Add(NewFile);
                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tFolder created " + NewFile.Url);
                        }
                    }
                    SP_RecursiveCopy(SourceFolder.SubFolders[SourceSubFolder.Name], TargetFolder.SubFolders[SourceSubFolder.Name], AddedItems, ModifiedItems, ref IsPermissionErrorOcured);

                }
            }
        }


        // used when ClientContext connection is on
        private void CC_RecursiveCopy(ClientContext SourceCtx, ClientContext TargetCtx, Microsoft.SharePoint.Client.Folder SourceFolder, Microsoft.SharePoint.Client.Folder TargetFolder, Dictionary<string, Microsoft.SharePoint.Client.ListItem> SourceFolders, Dictionary<string, Microsoft.SharePoint.Client.ListItem> TargetFolders, string StartSourceFolder, Microsoft.SharePoint.Client.List TargetList, ref bool IsPermissionErrorOcured)
        {
            List<ExtendedFile> SourceFolderFiles = new List<ExtendedFile>();
            List<ExtendedFile> TargetFolderFiles = new List<ExtendedFile>();
            int j = 0;

            for (int i = 0; i < SourceFolder.Files.Count; i++)
            {
                // Each source file's item and unique-permission flag are loaded one file at a
                // time, which costs one round trip per file. SourceFolderFiles[i].File is set by
                // index before sorting, so each entry keeps its own File after the sort.
                SourceCtx.Load(SourceFolder.Files[i], F => F.ListItemAllFields, F => F.ListItemAllFields.HasUniqueRoleAssignments);
                SourceCtx.ExecuteQuery();
                SourceFolderFiles.Add(new ExtendedFile(SourceFolder.Files[i].Name));
                SourceFolderFiles[i].File = SourceFolder.Files[i];
            }
            for (int i = 0; i < TargetFolder.Files.Count; i++)
            {
                TargetFolderFiles.Add(new ExtendedFile(TargetFolder.Files[i].Name));
            }
            SourceFolderFiles.Sort(ExtendedFile.FromLessToGreatestCompare);
            TargetFolderFiles.Sort(ExtendedFile.FromLessToGreatestCompare);
            TargetFolderFiles.Add(ExtendedFile.BiggestElement);

            for (int i = 0; i < SourceFolderFiles.Count; i++)
            {
                try
                {
                    if ((!IsConsoleMode) && (CurrentInfo.IfExistsAction != "Append unique id")) { Progress.PassedFilesCount = Progress.PassedFilesCount + 1; }
                    string FileName = SourceFolderFiles[i].FileName;
                    if (CurrentInfo.IfExistsAction == "Overwrite")
                    {
                        Microsoft.SharePoint.Client.FileInformation SPclientFile = Microsoft.SharePoint.Client.File.OpenBinaryDirect(SourceCtx, SourceFolderFiles[i].File.ServerRelativeUrl);
                        System.IO.Stream FileStream = SPclientFile.Stream;
                        List<Byte> FileBytes = new List<byte>();
                        int FileByte;
                        // The stream is read one byte at a time into a list, so the whole file is
                        // held in memory before upload.
                        while ((FileByte = FileStream.ReadByte()) != -1)
                        {
                            FileBytes.Add((byte)FileByte);
                        }
                        FileStream.Close();
                        Microsoft.SharePoint.Client.FileCreationInformation FileCreateInfo = new Microsoft.SharePoint.Client.FileCreationInformation();
                        FileCreateInfo.Content = FileBytes.ToArray();
                        FileCreateInfo.Overwrite = true;
                        FileCreateInfo.Url = FileName;

                        Microsoft.SharePoint.Client.ListItem spListItem = TargetFolder.Files.Add(FileCreateInfo).ListItemAllFields;
                        bool isNewItem = true;

                        for (int k = 0; k < TargetFolderFiles.Count; k++)
                        {
                            if (TargetFolderFiles[k].FileName == FileName)
                            {
                                isNewItem = false;
                                break;
                            }
                        }

                        // Unlike the server-model path, this path does not fill added or modified
                        // item lists, so no workflows are started afterwards.
                        CC_CopyNeededFieldsFromFileToFile(SourceCtx, TargetCtx, SourceFolderFiles[i].File.ListItemAllFields, spListItem, isNewItem, ref IsPermissionErrorOcured);

                        TargetFolder.Update();

                        CommonFileAddedActions();
                        FilesStatisticWritingActions();
                        // The upload, the field copy and the folder update are committed together.
                        TargetCtx.ExecuteQuery();
                    }
                    else if ((CurrentInfo.IfExistsAction == "Skip") || (CurrentInfo.IfExistsAction == "Append unique id"))
                    {
                        while (j < TargetFolderFiles.Count)
                        {
                            // file from source site doesn't exist in target site list
                            if (SourceFolderFiles[i] < TargetFolderFiles[j])
                            {
                                if ((!IsConsoleMode) && (CurrentInfo.IfExistsAction == "Append unique id")) { Progress.PassedFilesCount = Progress.PassedFilesCount + 1; }

                                Microsoft.SharePoint.Client.FileInformation SPclientFile = Microsoft.SharePoint.Client.File.OpenBinaryDirect(SourceCtx, SourceFolderFiles[i].File.ServerRelativeUrl);
                                System.IO.Stream FileStream = SPclientFile.Stream;
                                List<Byte> FileBytes = new List<byte>();
                                int FileByte;
                                while ((FileByte = FileStream.ReadByte()) != -1)
                                {
                                    FileBytes.Add((byte)FileByte);
                                }
                                FileStream.Close();
                                Microsoft.SharePoint.Client.FileCreationInformation FileCreateInfo = new Microsoft.SharePoint.Client.FileCreationInformation();
                                FileCreateInfo.Content = FileBytes.ToArray();
                                FileCreateInfo.Overwrite = true;
                                FileCreateInfo.Url = FileName;

                                Microsoft.SharePoint.Client.ListItem spListItem = TargetFolder.Files.Add(FileCreateInfo).ListItemAllFields;

                                CC_CopyNeededFieldsFromFileToFile(SourceCtx, TargetCtx, SourceFolderFiles[i].File.ListItemAllFields, spListItem, true, ref IsPermissionErrorOcured);

                                TargetFolder.Update();
                                TargetFolderFiles.Insert(j, SourceFolderFiles[i]);
                                CommonFileAddedActions();
                                FilesStatisticWritingActions();
                                //initial i++, but for the same check, have to do i --
                                SourceFolderFiles.RemoveAt(i);
                                TargetCtx.ExecuteQuery();
                                i--;
                                break;
                            }
                            // file from source site exists in target site list
                            else if (SourceFolderFiles[i] == TargetFolderFiles[j])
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
                catch (Exception e)
                {
                    if (!e.Message.Contains("Thread was being aborted."))
                    {
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "File \"" + SourceFolderFiles[i].FullFileName + "\" was not processed due to error (" + SuccessItemsNum + " of " + TotalItems + "). Error message: '" + e.Message + "'");
                        FailedItems++;
                        FilesStatisticWritingActions();
                        if (!IsErrorsSkipMode) { throw; }
                        if (!IsConsoleMode)
                        {
                            Progress.Counter = Progress.PassedFilesCount * 100 / Progress.FilesCount;
                            CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.updateProgress(); }));
                        }
                    }
                    else
                    {
                        if (IsConsoleMode) { Console.WriteLine("You have canceled data transer. Some information may be added incorrectly"); }
                        else { CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.ProgressLogTextBox.Text += "\nYou have canceled data transer. Some information may be added incorrectly"; Progress.ProgressLogScrollViewer.ScrollToBottom(); })); }
                    }
                }
                if (!IsConsoleMode) { CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.updateProgressText(Progress.PassedFilesCount + " of " + TotalItems + " files processed"); })); }

            }
            if (CurrentInfo.IfExistsAction == "Append unique id")
            {
                j = 0;
                for (int i = 0; i < SourceFolderFiles.Count; i++)
                {
                    string id = "";
                    try
                    {
                        for (; j < TargetFolderFiles.Count; j++)
                        {
                            if (SourceFolderFiles[i] < TargetFolderFiles[j])
                            {
                                if ((SourceFolderFiles[i].BaseFileName != TargetFolderFiles[j].BaseFileName) || ((SourceFolderFiles[i].BaseFileName == TargetFolderFiles[j].BaseFileName) && (TargetFolderFiles[j].AppendedID > (TargetFolderFiles[j - 1].AppendedID + 1))))
                                {
                                    if (!IsConsoleMode) { Progress.PassedFilesCount = Progress.PassedFilesCount + 1; }

                                    id = SourceFolderFiles[i].BaseFileName + "(" + (TargetFolderFiles[j - 1].AppendedID + 1) + ")" + Path.GetExtension(SourceFolderFiles[i].FileName);

                                    Microsoft.SharePoint.Client.FileInformation SPclientFile = Microsoft.SharePoint.Client.File.OpenBinaryDirect(SourceCtx, SourceFolderFiles[i].File.ServerRelativeUrl);
                                    System.IO.Stream FileStream = SPclientFile.Stream;
                                    List<Byte> FileBytes = new List<byte>();
                                    int FileByte;
                                    while ((FileByte = FileStream.ReadByte()) != -1)
                                    {
                                        FileBytes.Add((byte)FileByte);
                                    }
                                    FileStream.Close();
                                    Microsoft.SharePoint.Client.FileCreationInformation FileCreateInfo = new Microsoft.SharePoint.Client.FileCreationInformation();
                                    FileCreateInfo.Content = FileBytes.ToArray();
                                    FileCreateInfo.Overwrite = true;
                                    FileCreateInfo.Url = id;

                                    Microsoft.SharePoint.Client.ListItem spListItem = TargetFolder.Files.Add(FileCreateInfo).ListItemAllFields;

                                    CC_CopyNeededFieldsFromFileToFile(SourceCtx, TargetCtx, SourceFolderFiles[i].File.ListItemAllFields, spListItem, true, ref IsPermissionErrorOcured);

                                    TargetFolder.Update();
                                    TargetFolderFiles.Insert(j, new ExtendedFile(id));

                                    RenamedItems++;
                                    CommonFileAddedActions();
                                    FilesStatisticWritingActions();
                                    TargetCtx.ExecuteQuery();
                                    break;
                                }

                            }
                        }
                    }
                    catch (Exception e)
                    {
                        if (!e.Message.Contains("Thread was being aborted."))
                        {
                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "File \"" + SourceFolderFiles[i].FullFileName + "\" was not processed due to error (" + SuccessItemsNum + " of " + TotalItems + "). Error message: '" + e.Message + "'");
                            FailedItems++;
                            FilesStatisticWritingActions();
                            if (!IsErrorsSkipMode) { throw; }
                            if (!IsConsoleMode)
                            {
                                Progress.Counter = Progress.PassedFilesCount * 100 / Progress.FilesCount; 
                                CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.updateProgress(); }));
                            }
                        }
                        else
                        {
                            if (IsConsoleMode) { Console.WriteLine("You have canceled data transer. Some information may be added incorrectly."); }
                            else { CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.ProgressLogTextBox.Text += "\nYou have canceled data transer. Some information may be added incorrectly."; Progress.ProgressLogScrollViewer.ScrollToBottom(); })); }
                        }
                    }
                    if (!IsConsoleMode) { CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.updateProgressText(Progress.PassedFilesCount + " of " + TotalItems + " files processed"); })); }
                }
            }

            // Copying all subfolders
            foreach (Microsoft.SharePoint.Client.Folder SourceSubFolder in SourceFolder.Folders)
            {
                // Only the root "Forms" folder is skipped. It is recognized by the name
                // StartSourceFolder and an empty parent-folder name.
                if (!((SourceSubFolder.Name == "Forms") && (SourceFolder.Name == StartSourceFolder) && (SourceFolder.ParentFolder.Name == "")))
                {
                    if (CommonExchangeMethods.GetFolderByName(TargetFolder.Folders, SourceSubFolder.Name) != null)
                    {
                        // Folder items are looked up by server-relative URL in dictionaries built
                        // over the whole list.
                        CC_CopyNeededFieldsFromFileToFile(SourceCtx, TargetCtx, SourceFolders[SourceSubFolder.ServerRelativeUrl], TargetFolders[CommonExchangeMethods.GetFolderByName(TargetFolder.Folders, SourceSubFolder.Name).ServerRelativeUrl], false, ref IsPermissionErrorOcured);
                    }
                    else
                    {
                        ListItemCreationInformation LICI = new ListItemCreationInformation();
                        LICI.UnderlyingObjectType = FileSystemObjectType.Folder;
                        LICI.FolderUrl = TargetFolder.ServerRelativeUrl;
                        LICI.LeafName = SourceSubFolder.Name;

                        Microsoft.SharePoint.Client.ListItem NewFolder = TargetList.AddItem(LICI);
                        NewFolder.Update();


                        // The target's child folders are reloaded so that GetFolderByName below
                        // can see the folder just created.
                        TargetCtx.Load(TargetFolder, F => F.Folders);
                        TargetCtx.ExecuteQuery();

                        CC_CopyNeededFieldsFromFileToFile(SourceCtx, TargetCtx, SourceFolders[SourceSubFolder.ServerRelativeUrl], NewFolder, true, ref IsPermissionErrorOcured);

                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Folder created on server " + LICI.FolderUrl);
                    }
                    SourceCtx.Load(SourceSubFolder, F => F.Folders, F => F.Files);
                    SourceCtx.ExecuteQuery();

                    Microsoft.SharePoint.Client.Folder CurrentTargetSubFolder = CommonExchangeMethods.GetFolderByName(TargetFolder.Folders, SourceSubFolder.Name);

                    TargetCtx.Load(CurrentTargetSubFolder, F => F.Folders, F => F.Files);
                    TargetCtx.ExecuteQuery();

                    CC_RecursiveCopy(SourceCtx, TargetCtx, SourceSubFolder, CurrentTargetSubFolder, SourceFolders, TargetFolders, StartSourceFolder, TargetList, ref IsPermissionErrorOcured);
                }
            }
        }


        private void SP_LibToLibProcessing(DateTime StartTime, ref bool IsPermissionErrorOcured)
        {
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tSP_LibToLibProcessing started");
            // For an import the second site is the source and the first the target; for an export
            // the other way round, as in CC_LibToLibProcessing.
            using (SPSite SourceSite = new SPSite(CurrentInfo.IsImportTypeOfOperation ? CurrentInfo.SecondSiteUrl : CurrentInfo.FirstSiteUrl, CurrentInfo.IsImportTypeOfOperation ? CurrentSecondUserToken : CurrentFirstUserToken))
            using (SPWeb SourceWeb = SourceSite.OpenWeb())
            using (SPSite TargetSite = new SPSite(CurrentInfo.IsImportTypeOfOperation ? CurrentInfo.FirstSiteUrl : CurrentInfo.SecondSiteUrl, CurrentInfo.IsImportTypeOfOperation ? CurrentFirstUserToken : CurrentSecondUserToken))
            {
                using (SPWeb TargetWeb = TargetSite.OpenWeb())
                {
                    // This is needed so writes through a web opened under a user token are
                    // accepted. It is switched back off after the workflows run.
                    TargetWeb.AllowUnsafeUpdates = true;
                    SPList SourceList = SourceWeb.Lists[CurrentInfo.SourceListName];
                    if (CurrentInfo.IsNewDestinationListShouldBeCreated)
                    {
                        LastActionTime = DateTime.Now;
                        // ***creating DocumentLibrary 
                        try
                        {
                            if (IsConsoleMode) { Console.WriteLine("Creating new Document Library"); }
                            else { CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.updateProgressText("Creating new Document Library"); Progress.ProgressLogTextBox.Text += "\nCreating new Document Library"; Progress.ProgressLogScrollViewer.ScrollToBottom(); })); }

                            ListCustomTemplate LTT = new ListCustomTemplate(SourceList, CurrentInfo.IsPreservePermissions);
                            LTT.CreateList(TargetWeb, CurrentInfo.TargetListName, CurrentInfo.IsPreservePermissions);
                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "New List has been created in " + ((DateTime.Now - LastActionTime).TotalSeconds).ToString("0.##") + " seconds");
                            LastActionTime = DateTime.Now;
                            if (IsConsoleMode) { Console.WriteLine("New Document Library has been created"); }
                            else { CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.ProgressLogTextBox.Text += "\nNew DocumentLibrary has been created"; Progress.ProgressLogScrollViewer.ScrollToBottom(); })); }
                            
                        }
                        catch (Exception e)
                        {
                            if (!e.Message.Contains("Thread was being aborted."))
                            {
                                // A missing principal during library creation lets the copy go on.
                                // Any other error is rethrown as "List creation problem", which
                                // LibToLibProcess matches by message.
                                if (e.Message.Contains("Can't find user or group at the server"))
                                {
                                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tCan't find user or group at the server. Not all permissions were transfered.");
                                    if (IsConsoleMode)
                                    { Console.WriteLine("Can't find user or group at the server. Not all permissions were transfered."); SharedErrors++; }
                                    else 
                                    {
                                        Progress.ShareErrors.Add(new ShareErrorsResult(-1, "Can't find user or group at the server. Not all permissions were transfered."));
                                        CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.ProgressLogTextBox.Text += "\nCan't find user or group at the server. Not all permissions were transfered."; Progress.ProgressLogScrollViewer.ScrollToBottom(); })); 
                                    }
                                }
                                else
                                {
                                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tThere is an error occured while creating Document Library. Error message: '" + e.Message + "'");
                                    if (IsConsoleMode) { Console.WriteLine("There is an error occured while creating Document Library. Error message: '" + e.Message + "'"); SharedErrors++; }
                                    else { Progress.ShareErrors.Add(new ShareErrorsResult(-1, "There is an error occured while creating Document Library. Error message: '" + e.Message + "'")); CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.ProgressLogTextBox.Text += "\nThere is an error occured while creating Document Library. Error message: '" + e.Message + "'"; Progress.ProgressLogScrollViewer.ScrollToBottom(); })); }
                                    throw new Exception("List creation problem");
                                }
                            }
                            else
                            {
                                if (IsConsoleMode) { Console.WriteLine("You have canceled data transer. Some information may be added incorrectly."); }
                                else { CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.ProgressLogTextBox.Text += "\nYou have canceled data transer. Some information may be added incorrectly."; Progress.ProgressLogScrollViewer.ScrollToBottom(); })); }
                            }
                        }
                        // ending creating BibliotecName
                    }
                    string SourceListFolderName = SourceWeb.Lists[CurrentInfo.SourceListName].RootFolder.Name;
                    TotalItems = SP_GetFilesCount(SourceListFolderName, SourceWeb.Folders, SourceListFolderName);

                    if (IsConsoleMode) { Console.WriteLine("Starting to upload files to the server"); }
                    else
                    {
                        Progress.FilesCount = TotalItems;
                        DefaultProgress.TotalItems = TotalItems;
                        CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.updateProgressText("0 of " + Progress.FilesCount + " files processed"); }));
                    }

                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tStarting to upload files to the server");
                    DateTime TimeOfFinish = DateTime.Now;


                    SP_ItemEventReceiverHandling ItemEventReceiverHandling = new SP_ItemEventReceiverHandling();
                    
                    // Item event receivers are turned off while copying so uploads don't trigger
                    // handlers. They are turned back on before workflows are started by hand.
                    ItemEventReceiverHandling.DisableEventFiring(); 

                    SPWorkflowManager SPWorkflowManagerObject = TargetWeb.Site.WorkflowManager;
                    SPWorkflowAssociationCollection SPWorkflowAssociationCollectionObject =  TargetWeb.Lists[CurrentInfo.TargetListName].WorkflowAssociations;
                    
                    List<SPListItem> AddedItemsIds = new List<SPListItem>();
                    List<SPListItem> ModifiedItemsIds = new List<SPListItem>();

                    SP_RecursiveCopy(SourceWeb.Lists[CurrentInfo.SourceListName].RootFolder, TargetWeb.Lists[CurrentInfo.TargetListName].RootFolder, AddedItemsIds, ModifiedItemsIds, ref IsPermissionErrorOcured);
                    if (IsConsoleMode)
                    {
                        Console.WriteLine("Totals: " + SuccessItemsNum + " successfully processed," + RenamedItems + " renamed; " + FailedItems + " error(s); " + TotalItems + " total)");
                        if (IsPermissionErrorOcured) { Console.WriteLine("Can't find user or group at the server. Not all permissions were transfered."); }
                    }
                    else
                    {
                        CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.ProgressLogTextBox.Text += "\nTotal: " + SuccessItemsNum + " successfully processed, " + RenamedItems + " renamed; " + FailedItems + " error(s); " + TotalItems + " total)"; Progress.ProgressLogScrollViewer.ScrollToBottom(); LastActionTime = DateTime.Now; }));
                        if (IsPermissionErrorOcured) 
                        { 
                            Progress.ShareErrors.Add(new ShareErrorsResult(-1, "Can't find user or group at the server. Not all permissions were transfered.")); 
                            CurDispatcher.Invoke(DispatcherPriority.Send,new Action(()=>{ Progress.ProgressLogTextBox.Text += "\nCan't find user or group at the server. Not all permissions were transfered."; Progress.ProgressLogScrollViewer.ScrollToBottom(); })); 
                        }
                    }
                    ItemEventReceiverHandling.EnableEventFiring();
                    
                    // workflows starts here
                    if (!CurrentInfo.IsWorkflowsShouldBeSkipped)
                    {
                        if (IsConsoleMode) { Console.WriteLine("Starting workflows. Please wait..."); }
                        else { CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.updateProgressText("Starting workflows. Please wait..."); Progress.ProgressLogTextBox.Text += "\nStarting workflows"; Progress.ProgressLogScrollViewer.ScrollToBottom(); })); }
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tStarting workflows");
                        try
                        {
                            // New items start workflows set to start on create, and changed items
                            // start those set to start on change.
                            for (int i = 0; i < AddedItemsIds.Count; i++)
                            {
                                for (int j = 0; j < SPWorkflowAssociationCollectionObject.Count; j++)
                                {
                                    if (SPWorkflowAssociationCollectionObject[j].AutoStartCreate)
                                    {
                                        SPWorkflowManagerObject.StartWorkflow(AddedItemsIds[i], SPWorkflowAssociationCollectionObject[j], SPWorkflowAssociationCollectionObject[j].AssociationData, true);
                                    }
                                }
                            }
                            for (int i = 0; i < ModifiedItemsIds.Count; i++)
                            {
                                for (int j = 0; j < SPWorkflowAssociationCollectionObject.Count; j++)
                                {
                                    if (SPWorkflowAssociationCollectionObject[j].AutoStartChange)
                                    {
                                        SPWorkflowManagerObject.StartWorkflow(ModifiedItemsIds[i], SPWorkflowAssociationCollectionObject[j], SPWorkflowAssociationCollectionObject[j].AssociationData, true);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            if (e.Message.Contains("Thread was being aborted."))
                            {
                                if (IsConsoleMode) { Console.WriteLine("You have canceled data transer. Some information may be added incorrectly."); }
                                else { CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.ProgressLogTextBox.Text += "\nYou have canceled data transer. Some information may be added incorrectly."; Progress.ProgressLogScrollViewer.ScrollToBottom(); })); }
                            }
                            else
                            {
                                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tIt was impossible to start workflow. Error message: '" + e.Message + "'");
                                if (IsConsoleMode) { Console.WriteLine("It was impossible to start workflow. Error message: '" + e.Message + "'"); SharedErrors++; }
                                else { Progress.ShareErrors.Add(new ShareErrorsResult(-1, "It was impossible to start workflow. Error message: '" + e.Message + "'")); CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.ProgressLogTextBox.Text += "\nIt was impossible to start workflow. Error message: '" + e.Message + "'"; Progress.ProgressLogScrollViewer.ScrollToBottom(); })); }
                            }
                        }
                    }

                    TargetWeb.AllowUnsafeUpdates = false;
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tUpload completed in " + (DateTime.Now - TimeOfFinish).TotalSeconds.ToString("0.##") + "seconds");
                }
            }
        }
        private void CC_LibToLibProcessing(DateTime StartTime, ref bool IsPermissionErrorOcured)
        {
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tCC_LibToLibProcessing started");
            string FirstSharedSiteUrl;
            string SecondSharedSiteUrl;
            System.Net.NetworkCredential FirstSharedSiteCredential;
            System.Net.NetworkCredential SecondSharedSiteCredential;
            bool IsFirstSiteCredentialsGenericType = false;
            bool IsSecondSiteCredentialsGenericType = false;

            // For an import, the second site is the source. URLs and credentials are swapped so
            // SourceCtx always reads and TargetCtx always writes.
            if (CurrentInfo.IsImportTypeOfOperation)
            {
                FirstSharedSiteUrl = CurrentInfo.SecondSiteUrl;
                IsFirstSiteCredentialsGenericType = IsSecondSiteHasGenericType;
                FirstSharedSiteCredential = CurrentSecondUserCredentials;

                SecondSharedSiteUrl = CurrentInfo.FirstSiteUrl;
                IsSecondSiteCredentialsGenericType = IsFirstSiteHasGenericType;
                SecondSharedSiteCredential = CurrentFirstUserCredentials;
            }
            else
            {
                FirstSharedSiteUrl = CurrentInfo.FirstSiteUrl;
                IsFirstSiteCredentialsGenericType = IsFirstSiteHasGenericType;
                FirstSharedSiteCredential = CurrentFirstUserCredentials;

                SecondSharedSiteUrl = CurrentInfo.SecondSiteUrl;
                IsSecondSiteCredentialsGenericType = IsSecondSiteHasGenericType;
                SecondSharedSiteCredential = CurrentSecondUserCredentials;
            }

            using (ClientContext SourceCtx = new ClientContext(FirstSharedSiteUrl))
            {
                if (IsFirstSiteCredentialsGenericType)
                {
                    SourceCtx.Credentials = FirstSharedSiteCredential;
                    SourceCtx.ExecuteQuery();
                }
                else
                {
                    // For sites with claims-based login, the helper attaches authentication to
                    // every request before credentials are set. The ExecuteQuery checks the
                    // connection early.
                    MsOnlineClaimsHelper msOnlineClaimsHelper = new MsOnlineClaimsHelper(FirstSharedSiteUrl, FirstSharedSiteCredential.UserName, FirstSharedSiteCredential.Password);
                    SourceCtx.ExecutingWebRequest += new EventHandler<WebRequestEventArgs>(msOnlineClaimsHelper.clientContext_ExecutingWebRequest);
                    SourceCtx.Credentials = FirstSharedSiteCredential;
                    SourceCtx.ExecuteQuery();
                }

                Microsoft.SharePoint.Client.List SourceList = SourceCtx.Web.Lists.GetByTitle(CurrentInfo.SourceListName);
                SourceCtx.Load(SourceList, L => L.RootFolder, L => L.RootFolder.Folders, L => L.RootFolder.Files);
                SourceCtx.Load(SourceList.RootFolder, F=> F.ParentFolder, F=>F.ParentFolder.Name);
                
                Microsoft.SharePoint.Client.ListItemCollection SourceSiteItems = SourceList.GetItems(CamlQuery.CreateAllItemsQuery());
                SourceCtx.Load(SourceSiteItems);
                SourceCtx.ExecuteQuery();

                Dictionary<string, Microsoft.SharePoint.Client.ListItem> SourceFolders = new Dictionary<string,Microsoft.SharePoint.Client.ListItem> ();

                for (int i = 0; i <  SourceSiteItems.Count; i++)
                {
                    if (SourceSiteItems[i].FileSystemObjectType == FileSystemObjectType.Folder)
                    {
                        SourceCtx.Load(SourceSiteItems[i], I => I.DisplayName, I => I.HasUniqueRoleAssignments);
                        SourceCtx.ExecuteQuery();
                        SourceFolders.Add(SourceSiteItems[i]["FileRef"].ToString(), SourceSiteItems[i]);
                    }
                }

                using (ClientContext TargetCtx = new ClientContext(SecondSharedSiteUrl))
                {
                    if (IsSecondSiteCredentialsGenericType)
                    {
                        TargetCtx.Credentials = SecondSharedSiteCredential;
                        TargetCtx.ExecuteQuery();
                    }
                    else
                    {
                        MsOnlineClaimsHelper msOnlineClaimsHelper = new MsOnlineClaimsHelper(SecondSharedSiteUrl, SecondSharedSiteCredential.UserName, SecondSharedSiteCredential.Password);
                        TargetCtx.ExecutingWebRequest += new EventHandler<WebRequestEventArgs>(msOnlineClaimsHelper.clientContext_ExecutingWebRequest);
                        TargetCtx.Credentials = SecondSharedSiteCredential;
                        TargetCtx.ExecuteQuery();
                    }
                    
                    // The target context's credentials are set again and checked regardless of the
                    // branch above.
                    TargetCtx.Credentials = SecondSharedSiteCredential;
                    TargetCtx.ExecuteQuery();

                    if (CurrentInfo.IsNewDestinationListShouldBeCreated)
                    {
                        LastActionTime = DateTime.Now;
                        // ***creating DocumentLibrary 
                        try
                        {
                            if (IsConsoleMode) { Console.WriteLine("Creating new Document Library"); }
                            else { CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.updateProgressText("Creating new Document Library"); Progress.ProgressLogTextBox.Text += "\nCreating new Document Library"; Progress.ProgressLogScrollViewer.ScrollToBottom(); })); }
                          
                            ListCustomTemplate LTT = new ListCustomTemplate(SourceCtx, SourceList, CurrentInfo.IsPreservePermissions);
                            LTT.CreateList(TargetCtx, CurrentInfo.TargetListName, CurrentInfo.IsPreservePermissions);
                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "New Document Library successfully created in " + ((DateTime.Now - LastActionTime).TotalSeconds).ToString("0.##") + " seconds");
                            LastActionTime = DateTime.Now;
                            if (IsConsoleMode) { Console.WriteLine("New DocumentLibrary has been created"); }
                            else { CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.ProgressLogTextBox.Text += "\nNew DocumentLibrary has been created"; Progress.ProgressLogScrollViewer.ScrollToBottom(); })); }

                        }
                        catch (Exception e)
                        {
                            if (!e.Message.Contains("Thread was being aborted."))
                            {
                                if (e.Message.Contains("Can't find user or group at the server"))
                                {
                                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tCan't find user or group at the server. Not all permissions were transfered.");
                                    if (IsConsoleMode)
                                    { Console.WriteLine("Can't find user or group at the server. Not all permissions were transfered."); }
                                    else { Progress.ShareErrors.Add(new ShareErrorsResult(-1, "Can't find user or group at the server. Not all permissions were transfered.")); CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.ProgressLogTextBox.Text += "\nCan't find user or group at the server. Not all permissions were transfered."; Progress.ProgressLogScrollViewer.ScrollToBottom(); })); }
                                }
                                else
                                {
                                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tThere is an error occured while creating Document Library. Error message: '" + e.Message + "'");
                                    if (IsConsoleMode)
                                    { Console.WriteLine("There is an error occured while creating Document Library. Error message: '" + e.Message + "'"); }
                                    else { Progress.ShareErrors.Add(new ShareErrorsResult(-1, "There is an error occured while creating Document Library. Error message: '" + e.Message + "'")); CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.ProgressLogTextBox.Text += "\nThere is an error occured while creating Document Library. Error message: '" + e.Message + "'"; Progress.ProgressLogScrollViewer.ScrollToBottom(); })); }
                                    throw new Exception("List creation problem");
                                }
                            }
                            else
                            {
                                if (IsConsoleMode) { Console.WriteLine("You have canceled data transer. Some information may be added incorrectly."); }
                                else { CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.ProgressLogTextBox.Text += "\nYou have canceled data transer. Some information may be added incorrectly."; Progress.ProgressLogScrollViewer.ScrollToBottom(); })); }
                            }
                        }
                    }
                    Microsoft.SharePoint.Client.List TargetList = TargetCtx.Web.Lists.GetByTitle(CurrentInfo.TargetListName);
                    TargetCtx.Load(TargetList, L => L.RootFolder, L => L.RootFolder.Folders, L => L.RootFolder.Files);

                    Microsoft.SharePoint.Client.ListItemCollection TargetSiteItems = TargetList.GetItems(CamlQuery.CreateAllItemsQuery());
                    TargetCtx.Load(TargetSiteItems);
                    TargetCtx.ExecuteQuery();

                    Dictionary<string, Microsoft.SharePoint.Client.ListItem> TargetFolders = new Dictionary<string, Microsoft.SharePoint.Client.ListItem>();

                    for (int i = 0; i < TargetSiteItems.Count; i++)
                    {
                        if (TargetSiteItems[i].FileSystemObjectType == FileSystemObjectType.Folder)
                        {
                            TargetFolders.Add(TargetSiteItems[i]["FileRef"].ToString(), TargetSiteItems[i]);
                        }
                    }


                    // starting process
                    TotalItems = CC_GetFilesCount(SourceCtx, SourceList.RootFolder, SourceList.RootFolder.Name);
                    if (IsConsoleMode) { Console.WriteLine("Starting uploading files to the server"); }
                    else
                    {
                        Progress.FilesCount = TotalItems;
                        DefaultProgress.TotalItems = TotalItems;
                        CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.updateProgressText("0 of " + Progress.FilesCount + " files processed"); }));
                    }
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tStarting uploading files to the server");

                    DateTime TimeOfFinish = DateTime.Now;

                    CC_RecursiveCopy(SourceCtx, TargetCtx, SourceList.RootFolder, TargetList.RootFolder, SourceFolders, TargetFolders, SourceList.RootFolder.Name, TargetList, ref IsPermissionErrorOcured);

                    if (IsConsoleMode)
                    {
                        Console.WriteLine("Totals: " + SuccessItemsNum + " successfully processed, " + RenamedItems + " renamed; " + FailedItems + " errors; " + TotalItems + " total)");
                        if (IsPermissionErrorOcured) { Console.WriteLine("Can't find user or group at the server. Not all permissions were transfered."); }
                    }
                    else
                    {
                        CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.ProgressLogTextBox.Text += "\nTotals: " + SuccessItemsNum + " successfully processed, " + RenamedItems + " renamed; " + FailedItems + " errors; " + TotalItems + " total)"; Progress.ProgressLogScrollViewer.ScrollToBottom(); LastActionTime = DateTime.Now; }));
                        if (IsPermissionErrorOcured) 
                        {
                            Progress.ShareErrors.Add(new ShareErrorsResult(-1, "Can't find user or group at the server. Not all permissions were transfered."));
                            CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.ProgressLogTextBox.Text += "\nCan't find user or group at the server. Not all permissions were transfered."; Progress.ProgressLogScrollViewer.ScrollToBottom(); }));
                        }
                    }
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tUpload completed in " + (DateTime.Now - TimeOfFinish).TotalSeconds.ToString("0.##") + " seconds");
                }
            }
        }

        public void LibToLibProcess()
        {
            DateTime StartTime = DateTime.Now;
            bool IsPermissionErrorOcured = false;
            
            if (!IsConsoleMode)
            {
                DefaultProgress.StartTime = StartTime;
                DefaultProgress.SuccessItems = 0;
            }
            try
            {
                // The client model is used if either site needs it. The server model is used only
                // when both sides allow it.
                if ((FirstSiteConnectionType == ConnectionTypes.ClientContext) || (SecondSiteConnectionType == ConnectionTypes.ClientContext))
                {
                    CC_LibToLibProcessing(StartTime, ref IsPermissionErrorOcured);
                }
                else
                {
                    SP_LibToLibProcessing(StartTime, ref IsPermissionErrorOcured);
                }
                if (IsConsoleMode)
                {
                    Console.WriteLine(SuccessItemsNum + " of " + TotalItems + " files processed.");
                    // Since skipped files count as processed, only failures make the totals
                    // differ.
                    if (TotalItems != SuccessItemsNum)
                    {
                        Console.WriteLine((TotalItems - SuccessItemsNum) + " errors occurred (see log file for details).");
                        Console.WriteLine("View log File at: " + System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\" + ProgrammInfo.ProgrammName + @"\" + ProgrammInfo.ProgrammName + ".log");
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tOperation completed. There is some errors are occured while processing.");
                        Console.WriteLine("Operation completed. There are some errors are occured while processing.");
                    }
                    else
                    {
                        if (IsPermissionErrorOcured) 
                        {
                            Console.WriteLine("View log File at: " + System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\" + ProgrammInfo.ProgrammName + @"\" + ProgrammInfo.ProgrammName + ".log");
                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tOperation completed. There is some errors are occured while processing.");
                            Console.WriteLine("Operation completed. There are some errors are occured while processing.");
                        }
                        else
                        {
                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tOperation completed successfully.");
                            Console.WriteLine("Operation completed successfully.");
                        }
                        
                    }
                }
                else
                {
                    DefaultProgress.TotalExpendedSeconds = (DateTime.Now - StartTime).TotalSeconds;
                    CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                        {
                            Progress.ProgressLogTextBox.Text += "\n" + SuccessItemsNum + " of " + TotalItems + " files processed.";
                            if (Progress.FilesCount != DefaultProgress.SuccessItems)
                            {
                                Progress.ProgressLogTextBox.Text += "\n" + (Progress.FilesCount - DefaultProgress.SuccessItems) + " errors occurred (see log file for details).";
                                Progress.ShareErrors.Add(new ShareErrorsResult(-1, (Progress.FilesCount - DefaultProgress.SuccessItems) + " errors occurred (see log file for details)."));
                                Progress.updateFinished("Operation completed. There are some errors are occured while processing.", Progress.ShareErrors);
                                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tOperation completed. There is some errors are occured while processing.");
                                Progress.ProgressLogTextBox.Text += "\nOperation completed. There are some errors are occured while processing.";
                            }
                            else
                            {
                                if (IsPermissionErrorOcured)
                                {
                                    Progress.updateFinished("Operation completed. There are some permissons errors are occured while processing.", Progress.ShareErrors);
                                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tOperation completed. There is some permissons errors are occured while processing.");
                                    Progress.ProgressLogTextBox.Text += "\nOperation completed. There are some permissons errors are occured while processing.";
                                }
                                else
                                {
                                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tOperation completed successfully.");
                                    Progress.updateProgressText("Operation completed successfully");
                                    Progress.updateFinished("Operation completed successfully", Progress.ShareErrors);
                                    Progress.ProgressLogTextBox.Text += "\nOperation completed successfully";
                                }
                            }

                            Hyperlink logFileHyperLink = new Hyperlink() { Inlines = { "View log File" }, NavigateUri = new Uri("http://www.google.com") };
                            logFileHyperLink.RequestNavigate += (sender, args) => { System.Diagnostics.Process.Start("notepad.exe", System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\" + ProgrammInfo.ProgrammName + @"\" + ProgrammInfo.ProgrammName + ".log"); };
                            Progress.ProgressLogScrollViewer.ScrollToBottom();
                        }));
                }
            }
            catch (Exception e)
            {
                // Only a failed library creation is reported here. Every other exception goes back
                // to the caller.
                if (e.Message == "List creation problem")
                {
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tOperation completed. There is some errors are occured while processing.");
                    if (IsConsoleMode)
                    {
                        Console.WriteLine("View log File at: " + System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\" + ProgrammInfo.ProgrammName + @"\" + ProgrammInfo.ProgrammName + ".log");
                        Console.WriteLine("Operation completed. There are some errors are occured while processing.");
                    }
                    else
                    {
                        CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                        {
                            Hyperlink logFileHyperLink = new Hyperlink();
                            logFileHyperLink.Inlines.Add("View log File");
                            logFileHyperLink.NavigateUri = new Uri("http://www.google.com");
                            logFileHyperLink.RequestNavigate += (sender, args) => { System.Diagnostics.Process.Start("notepad.exe", System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\" + ProgrammInfo.ProgrammName + @"\" + ProgrammInfo.ProgrammName + ".log"); };

                            Paragraph logFileParagraph = new Paragraph();
                            logFileParagraph.Inlines.Add(logFileHyperLink);
                            Progress.ProgressLogLinkTextBox.Document.Blocks.Add(logFileParagraph);
                            
                            Progress.updateFinished("Operation completed. There are some errors are occured while processing.", Progress.ShareErrors);

                            Progress.ProgressLogTextBox.Text += "\nOperation completed. There are some errors are occured while processing.";

                            Progress.ProgressLogScrollViewer.ScrollToBottom();
                        }));
                    }
                }
                else
                {
                    throw e;
                }
            }
        }

        public void ListToListProcess()
        {
            DateTime StartTime = DateTime.Now;

            if (IsConsoleMode) { Console.WriteLine("Starting retrieving data from SharePoint site"); }
            else 
            { 
                DefaultProgress.StartTime = StartTime;
                CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.updateProgressText("Starting retrieving data from SharePoint site. Please wait..."); Progress.ProgressLogTextBox.Text += "\nStarting retrieving data from SharePoint site"; Progress.ProgressLogScrollViewer.ScrollToBottom(); }));
            }

            List<ListItemData> SourceData = null;
            List<List<Permission>> SourceItemPermissions = null;
            ListCustomTemplate SourceListTemplate = null;

            ConnectionTypes CurrentConnectionType;

            try
            {
                // The source connection type depends on the direction. For an import, the second
                // site is read.
                if (CurrentInfo.IsImportTypeOfOperation) { CurrentConnectionType = SecondSiteConnectionType; }
                else { CurrentConnectionType = FirstSiteConnectionType; }

                switch (CurrentConnectionType)
                {
                    case ConnectionTypes.SPSiteConnection:
                        SourceData = CommonExchangeMethods.CommonExchangeMethodsObject.SP_GetDataFromSourceSite(false, CurrentInfo, CurrentFirstUserToken, CurrentSecondUserToken, ref LastActionTime, out SourceItemPermissions, out SourceListTemplate);
                        break;

                    case ConnectionTypes.ClientContext:
                        SourceData = CommonExchangeMethods.CommonExchangeMethodsObject.CC_GetDataFromSourceSite(false, CurrentInfo, IsFirstSiteHasGenericType, IsSecondSiteHasGenericType, CurrentFirstUserCredentials, CurrentSecondUserCredentials, ref LastActionTime, out SourceItemPermissions, out SourceListTemplate);
                        break;

                    default:
                        break;
                }

            }
            catch (Exception e)
            {
                // A cancel is swallowed here, so SourceData stays null and the Count below throws.
                if (!e.Message.Contains("Thread was being aborted."))
                {
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tThere is an error occured while retrieving data from the server.");
                    if (IsConsoleMode) { Console.WriteLine("There is an error occured while retrieving data from the server."); }
                    else { CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => { Progress.ProgressLogTextBox.Text += "\nThere is an error occured while retrieving data from the server."; Progress.ProgressLogScrollViewer.ScrollToBottom(); })); }
                    throw e;
                }
            }

            TotalItems = SourceData.Count;

            if (IsConsoleMode) 
            { 
                Console.WriteLine("Data from SharePoint site has been received");
                Console.WriteLine("Starting building query...");
            }
            else 
            {
                // 5% is shown once reading is done and before sending starts.
                Progress.Counter = 5;
                DefaultProgress.TotalItems = TotalItems;
                CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => 
                { 
                    Progress.ProgressLogTextBox.Text += "\nData from SharePoint site has been received";
                    Progress.ProgressLogTextBox.Text += "\nStarting building query";
                    Progress.ProgressLogScrollViewer.ScrollToBottom();
                    Progress.updateProgress();
                    Progress.updateProgressText("Sending query to the server"); 
                })); 
            }

            if (CurrentInfo.IsImportTypeOfOperation) { CurrentConnectionType = FirstSiteConnectionType; }
            else { CurrentConnectionType = SecondSiteConnectionType; }

            try
            {
                switch (CurrentConnectionType)
                {
                    case ConnectionTypes.SPSiteConnection:

                         CommonExchangeMethods.CommonExchangeMethodsObject.SP_ImportDataToTargetSite(false, CurrentInfo, CurDispatcher, Progress, IsConsoleMode, IsErrorsSkipMode, ref SkippedItems, ref SharedErrors, CurrentFirstUserToken, CurrentSecondUserToken, ref LastActionTime, ref WithoutAttachmentsItemsNum, ref SuccessItemsNum, ref FailedItems, ref TotalItems,  SourceData, SourceItemPermissions, SourceListTemplate);
                        break;

                    case ConnectionTypes.ClientContext:

                        CommonExchangeMethods.CommonExchangeMethodsObject.CC_ImportDataToTargetSite(false, CurrentInfo, CurDispatcher, Progress, IsConsoleMode, IsErrorsSkipMode, ref SkippedItems, ref SharedErrors, IsFirstSiteHasGenericType, IsSecondSiteHasGenericType, CurrentFirstUserCredentials, CurrentSecondUserCredentials, ref LastActionTime, ref WithoutAttachmentsItemsNum, ref SuccessItemsNum, ref FailedItems, ref TotalItems, SourceData, SourceItemPermissions, SourceListTemplate);
                        break;

                    default:
                        break;
                }
               
               if (IsConsoleMode)
               {
                   // Items sent without their attachments still count as complete for the success
                   // message.
                   if (WithoutAttachmentsItemsNum + SuccessItemsNum == TotalItems)
                   {
                       Console.WriteLine("Operation completed. All information has been sent to the SharePoint server successfully.");
                       LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tThe progress has finished. All information had been sent to the sharepoint server successfully.");
                   }
                   else if (SharedErrors == 0)
                   {
                       Console.WriteLine("Operation completed. Some items were skipped.");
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
                   CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => 
                   { 
                       if (WithoutAttachmentsItemsNum + SuccessItemsNum == TotalItems)
                       {
                           Progress.updateFinished("Operation completed. All information has been sent to the SharePoint server successfully.", Progress.ShareErrors);
                           LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tOperation completed. All information has been sent to the SharePoint server successfully.");
                           Progress.ProgressLogTextBox.Text += "\nOperation completed. All information has been sent to the SharePoint server successfully.";
                       }
                       else if (Progress.ShareErrors.Count == 0)
                       {
                           Progress.updateFinished("Operation completed. Some items were skipped.", Progress.ShareErrors);
                           LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tOperation completed. Some items were skipped.");
                           Progress.ProgressLogTextBox.Text += "\nOperation completed. Some items were skipped.";
                       }
                       else
                       {
                           Progress.updateFinished("Operation completed. There were some errors while processing.", Progress.ShareErrors);
                           LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tOperation completed. There were some errors while processing.");
                           Progress.ProgressLogTextBox.Text += "\nOperation completed. There were some errors while processing.";
                       }

                       Hyperlink logFileHyperLink = new Hyperlink() { Inlines = { "View log File" }, NavigateUri = new Uri("http://www.google.com") };
                       logFileHyperLink.RequestNavigate += (sender, e) => { System.Diagnostics.Process.Start("notepad.exe", System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\" + ProgrammInfo.ProgrammName + @"\" + ProgrammInfo.ProgrammName + ".log"); };
                       Progress.ProgressLogScrollViewer.ScrollToBottom();
                   }));
               }
            }
            catch (Exception e)
            {
                if (e.Message == "List creation problem")
                {
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tOperation completed. There were some errors while processing.");
                    if (IsConsoleMode) 
                    {
                        Console.WriteLine("View log File at: " + System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\" + ProgrammInfo.ProgrammName + @"\" + ProgrammInfo.ProgrammName + ".log");
                        Console.WriteLine("Operation completed. There were some errors while processing."); 
                    }
                    else
                    {
                        CurDispatcher.Invoke(DispatcherPriority.Send, new Action(() => 
                        {
                            Hyperlink logFileHyperLink = new Hyperlink();
                            logFileHyperLink.Inlines.Add("View log File");
                            logFileHyperLink.NavigateUri = new Uri("http://www.google.com");
                            logFileHyperLink.RequestNavigate += (sender, args) => { System.Diagnostics.Process.Start("notepad.exe", System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\" + ProgrammInfo.ProgrammName + @"\" + ProgrammInfo.ProgrammName + ".log"); };

                            Paragraph logFileParagraph = new Paragraph();
                            logFileParagraph.Inlines.Add(logFileHyperLink);
                            Progress.ProgressLogLinkTextBox.Document.Blocks.Add(logFileParagraph);

                            Progress.updateFinished("Operation completed. There were some errors while processing.", Progress.ShareErrors);
                            
                            Progress.ProgressLogTextBox.Text += "\nOperation completed. There were some errors while processing.";

                            Progress.ProgressLogScrollViewer.ScrollToBottom();
                        })); 
                    }
                }
                else
                {
                    throw e;
                }
            }
        }        
    }
}
