/*
 * Imports prepared list items into a SharePoint list in one batch, then handles field clearing,
 * permissions, attachments and workflows item by item. It opens the first or second site under the
 * matching user token and can first create the target list. It then snapshots the existing items
 * and their column values, and builds one batch method per input item: an update of a matched
 * existing item or an add. The batch result's method IDs are mapped both to positions in a fresh
 * read of the list and to input items, and every later phase relies on these two dictionaries.
 * Reports go to the console or, through the dispatcher, to the progress object, and each phase
 * stops repeating a given error text after 50 occurrences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Utilities;

namespace JaldaFen.ProceedureDialog
{
    public partial class CommonExchangeMethods
    {
        /// <summary>
        /// Runs the whole import for one target list. The ref counters SuccessItemsNum and
        /// WithoutAttachmentsItemsNum are only incremented here, and SharedErrors only in console
        /// mode, so the values the caller passes in carry into the totals. LastActionTime is reused
        /// as a timer for each phase. TotalItems is read only by the console summary. Each input
        /// item carries its content type in field 0 and its folder in field 1. Field 2 supplies the
        /// folder name or new file reference. Permissions, when not null, is indexed by the same
        /// input position.
        /// </summary>
        public void SP_ImportDataToTargetSite(bool IsOneSiteMode, InfoForShare CurrentInfo, System.Windows.Threading.Dispatcher CurDispatcher, DefaultProgress Progress, bool IsConsoleMode, bool IsErrorSkipMode, ref int SkippedItems, ref int SharedErrors, SPUserToken CurrentFirstUserToken, SPUserToken CurrentSecondUserToken, ref DateTime LastActionTime, ref int WithoutAttachmentsItemsNum, ref int SuccessItemsNum, ref int FailedItems, ref int TotalItems, List<ListItemData> list, List<List<Permission>> Permissions, ListCustomTemplate LCT)
        {
            // Every log line in this method has the same shape: short date, tab, long time, tab,
            // then the text.
            LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "SP_ImportDataToTargetSite started");
            // BatchCMD holds the SetVars of the current item only and is emptied after each item.
            // BatchRoot collects every finished method and is wrapped and sent once.
            StringBuilder BatchCMD = new StringBuilder();
            StringBuilder BatchRoot = new StringBuilder();
            string CurrentUrl;
            SPUserToken CurrentUserToken;
            // Import operations and one-site mode write to the first site with the first token.
            // Any other run writes to the second site with the second token. CurrentUrl and
            // CurrentUserToken are reused later for the batch call.
            if (CurrentInfo.IsImportTypeOfOperation || IsOneSiteMode)
            {
                CurrentUrl = CurrentInfo.FirstSiteUrl;
                CurrentUserToken = CurrentFirstUserToken;
            }
            else
            {
                CurrentUrl = CurrentInfo.SecondSiteUrl;
                CurrentUserToken = CurrentSecondUserToken;
            }
            // The site is opened under the chosen user token, so the reads and writes below run as
            // that user. Both using blocks dispose the site and web however the method leaves.
            using (SPSite SSite = new SPSite(CurrentUrl, CurrentUserToken))
            {
                using (SPWeb SWeb = SSite.OpenWeb())
                {
                    // Lets the object model write without form-digest validation. It is set back
                    // to false only near the end of the sending branch.
                    SWeb.AllowUnsafeUpdates = true;
                    // The disable call comes before the list is created or any item is written.
                    // The matching enable call comes only after attachments, just before workflows
                    // start. So the batch, field clears, permission changes and attachment uploads
                    // all run between the two calls.
                    SP_ItemEventReceiverHandling EventHandler = new SP_ItemEventReceiverHandling();
                    EventHandler.DisableEventFiring();
                    if (CurrentInfo.IsNewDestinationListShouldBeCreated)
                    {
                        try
                        {
                            // Messages go to the console in console mode and to Progress
                            // otherwise, and this split repeats through the whole method.
                            if (IsConsoleMode)
                            {
                                Console.WriteLine("Creating new List");
                            }
                            else
                            {
                                // Dispatcher.Invoke runs the assignment on the dispatcher's thread
                                // and waits for it to finish. SyncMessage is therefore set there
                                // while this method keeps running on its own thread.
                                CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                {
                                    Progress.SyncMessage = "Creating new List";
                                }));
                            }
                            // Creates the list named TargetListName in this web and passes on
                            // whether permissions are preserved. The lookups by that title below
                            // need the list to exist, whether it was made here or was already
                            // there.
                            LCT.CreateList(SWeb, CurrentInfo.TargetListName, CurrentInfo.IsPreservePermissions);
                            if (IsConsoleMode)
                            {
                                Console.WriteLine("New List has been created");
                            }
                            else
                            {
                                CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                {
                                    Progress.SyncMessage = "New List has been created";
                                }));
                            }
                        }
                        catch (Exception ex)
                        {
                            // A message containing this text is handled as a cancel: only a notice
                            // is shown and the method carries on. The later catches repeat this
                            // check, apart from the one around the item lookup.
                            if (!ex.Message.Contains("Thread was being aborted."))
                            {
                                LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "Can't find user or group at the server. Not all permissions were transfered.");
                                // A missing user or group is reported but is not fatal, so the
                                // import goes on with the list as created. Any other creation
                                // error is reported and rethrown as a generic "List creation
                                // problem". That ends the method before any item is read.
                                if (ex.Message.Contains("Can't find user or group at the server"))
                                {
                                    if (IsConsoleMode)
                                    {
                                        Console.WriteLine("Can't find user or group at the server. Not all permissions were transfered.");
                                        // SharedErrors counts only console-mode reports. In window
                                        // mode the same text goes to Progress.ShareErrors with
                                        // item number -1, which ties it to no single item.
                                        SharedErrors++;
                                    }
                                    else
                                    {
                                        Progress.ShareErrors.Add(new ShareErrorsResult(-1, "Can't find user or group at the server. Not all permissions were transfered."));
                                        CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                        {
                                            Progress.SyncMessage = "Can't find user or group at the server. Not all permissions were transfered.";
                                        }));
                                    }
                                }
                                else
                                {
                                    LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "There is an error occured while creating List. Error message: '" + ex.Message + "'");
                                    if (IsConsoleMode)
                                    {
                                        Console.WriteLine("There is an error occured while creating List. Error message: '" + ex.Message + "'");
                                        SharedErrors++;
                                    }
                                    else
                                    {
                                        Progress.ShareErrors.Add(new ShareErrorsResult(-1, "There is an error occured while creating List. Error message: '" + ex.Message + "'"));
                                        CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                        {
                                            Progress.SyncMessage = "There is an error occured while creating List. Error message: '" + ex.Message + "'";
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
                                    CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                    {
                                        Progress.SyncMessage = "You have canceled data transer. Some information may be added incorrectly.";
                                    }));
                                }
                            }
                        }
                    }
                    // The workflow manager and the associations are taken now, before any item
                    // changes, and are used after the attachments phase.
                    SPWorkflowManager NetWorkflowManager = SWeb.Site.WorkflowManager;
                    SPWorkflowAssociationCollection AssociationsCollection = SWeb.Lists[CurrentInfo.TargetListName].WorkflowAssociations;
                    // Lists[...] finds the list by title. The same lookup is repeated later for
                    // the list's ID and for Update.
                    SPList OrigList = SWeb.Lists[CurrentInfo.TargetListName];
                    // This one query object is reused for every later read of the items, so each
                    // read has the same recursive scope.
                    SPQuery OrigQuery = new SPQuery();
                    // RecursiveAll returns items and folders from every subfolder, so the snapshot
                    // covers the whole list. From here on, positions in OrigCollection identify
                    // existing items: OrigColumns, UniqueValues and update method IDs all index
                    // into this order.
                    OrigQuery.ViewAttributes = "Scope='RecursiveAll'";
                    SPListItemCollection OrigCollection = OrigList.GetItems(OrigQuery);
                    // OrigCount splits the batch method IDs: IDs below it are positions of
                    // existing items being updated, and IDs from it upward are new adds. Example:
                    // with 10 existing items, the first add gets ID 10 and the next gets 11.
                    int OrigCount = OrigCollection.Count;
                    // Maps each batch method ID to the index of its input item in list. Update
                    // keys are snapshot positions below OrigCount and add keys start at OrigCount,
                    // so the two kinds never collide. A key below OrigCount also marks that
                    // existing item as already claimed during matching.
                    Dictionary<int, int> ListItemIDToInputItemIDDictionary = new Dictionary<int, int>();
                    // Becomes true once any item enters the batch. While it stays false, nothing
                    // is sent.
                    bool HasSendedData = false;
                    LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "Starting generating query");
                    LastActionTime = System.DateTime.Now;
                    // Keyed by content type ID: RequiredColumns holds required column names with
                    // FileDirRef first, UniqueColumns holds columns that enforce unique values,
                    // and ContentTypeColumns holds the columns that are sent. Keyed by column
                    // name: OrigColumns and UniqueValues each hold one string per snapshot item,
                    // in snapshot order, with null stored as "".
                    Dictionary<string, List<string>> RequiredColumns = new Dictionary<string, List<string>>(), OrigColumns = new Dictionary<string, List<string>>(), UniqueColumns = new Dictionary<string, List<string>>(), UniqueValues = new Dictionary<string, List<string>>(), ContentTypeColumns = new Dictionary<string, List<string>>();
                    Dictionary<string, List<int>> HelpOrigColumns = new Dictionary<string, List<int>>();
                    List<string> ColumnNames = new List<string>();
                    List<int> ColumnKeys = new List<int>();
                    int h, k, k1, k2;
                    #region Gererating OrigColumns for old items handling
                    if (OrigList.Fields.Count > 0)
                    {
                        // ColumnNames and ColumnKeys are parallel lists. The name at a position
                        // belongs to the field whose index in OrigList.Fields is the key at the
                        // same position.
                        for (h = 0; h < OrigList.Fields.Count; h++)
                        {
                            ColumnNames.Add(OrigList.Fields[h].InternalName);
                            ColumnKeys.Add(h);
                        }
                        // FileDirRef is removed from both lists at the same position so that they
                        // stay aligned. It is then inserted at the front with key 0, whether or
                        // not the list had it.
                        if (ColumnNames.IndexOf("FileDirRef") >= 0)
                        {
                            ColumnKeys.RemoveAt(ColumnNames.IndexOf("FileDirRef"));
                            ColumnNames.RemoveAt(ColumnNames.IndexOf("FileDirRef"));
                        }
                        ColumnNames.Insert(0, "FileDirRef");
                        ColumnKeys.Insert(0, 0);
                        for (h = 0; h < OrigList.ContentTypes.Count; h++)
                        {
                            // Each content type gets empty entries in all four per-type
                            // dictionaries. A list whose content types share an ID string would
                            // throw here on the duplicate key.
                            RequiredColumns.Add(OrigList.ContentTypes[h].Id.ToString(), new List<string>());
                            UniqueColumns.Add(OrigList.ContentTypes[h].Id.ToString(), new List<string>());
                            ContentTypeColumns.Add(OrigList.ContentTypes[h].Id.ToString(), new List<string>());
                            HelpOrigColumns.Add(OrigList.ContentTypes[h].Id.ToString(), new List<int>());
                            // FileDirRef values are gathered only on the first content type,
                            // because they do not depend on the type. Every OrigColumns entry
                            // holds one value per snapshot item, so the count of any entry is the
                            // snapshot size.
                            if (OrigColumns.Keys.ToList().IndexOf("FileDirRef") < 0)
                            {
                                OrigColumns.Add("FileDirRef", new List<string>());
                                for (k = 0; k < OrigCollection.Count; k++)
                                {
                                    // Each snapshot item must have a FileDirRef value: a null
                                    // value would throw here, because ToString is called without a
                                    // null guard.
                                    OrigColumns["FileDirRef"].Add(OrigCollection[k]["FileDirRef"].ToString());
                                }
                            }
                            // FileDirRef is in every content type's required list, so the folder
                            // is part of every match and an item in another folder never counts as
                            // the same item.
                            RequiredColumns[OrigList.ContentTypes[h].Id.ToString()].Add("FileDirRef");
                            for (k = 0; k < OrigList.ContentTypes[h].Fields.Count; k++)
                            {
                                // Only visible, writable, non-lookup fields other than ContentType
                                // are sent in the batch for this type. Such a field must also be
                                // among the list's fields, because an IndexOf of -1 makes the
                                // ColumnKeys lookup throw.
                                if (OrigList.ContentTypes[h].Fields[k].Hidden == false && OrigList.ContentTypes[h].Fields[k].ReadOnlyField == false && OrigList.ContentTypes[h].Fields[k].Type != SPFieldType.Lookup && OrigList.ContentTypes[h].Fields[k].InternalName != "ContentType")
                                {
                                    ContentTypeColumns[OrigList.ContentTypes[h].Id.ToString()].Add(OrigList.ContentTypes[h].Fields[k].InternalName);
                                    k1 = ColumnKeys[ColumnNames.IndexOf(OrigList.ContentTypes[h].Fields[k].InternalName)];
                                    HelpOrigColumns[OrigList.ContentTypes[h].Id.ToString()].Add(k1);
                                }
                                if (OrigList.ContentTypes[h].Fields[k].Required == true)
                                {
                                    // A required column's values are collected only once per
                                    // column name, even when several content types require it.
                                    // Each content type still lists the column in its own
                                    // RequiredColumns.
                                    if (OrigColumns.Keys.ToList().IndexOf(OrigList.ContentTypes[h].Fields[k].InternalName) < 0)
                                    {
                                        OrigColumns.Add(OrigList.ContentTypes[h].Fields[k].InternalName, new List<string>());
                                        for (k1 = 0; k1 < OrigCollection.Count; k1++)
                                        {
                                            // The ?? turns a missing value into "", so every
                                            // position keeps a string and the comparisons below do
                                            // not throw.
                                            OrigColumns[OrigList.ContentTypes[h].Fields[k].InternalName].Add((OrigCollection[k1][OrigList.ContentTypes[h].Fields[k].InternalName] ?? "").ToString());
                                        }
                                    }
                                    RequiredColumns[OrigList.ContentTypes[h].Id.ToString()].Add(OrigList.ContentTypes[h].Fields[k].InternalName);
                                }
                                if (OrigList.ContentTypes[h].Fields[k].EnforceUniqueValues == true)
                                {
                                    // A unique column is listed for each content type that has it.
                                    // Its existing values are gathered only once.
                                    UniqueColumns[OrigList.ContentTypes[h].Id.ToString()].Add(OrigList.ContentTypes[h].Fields[k].InternalName);
                                }
                                if (OrigList.ContentTypes[h].Fields[k].EnforceUniqueValues == true && UniqueValues.Keys.ToList().IndexOf(OrigList.ContentTypes[h].Fields[k].InternalName) < 0)
                                {
                                    UniqueValues.Add(OrigList.ContentTypes[h].Fields[k].InternalName, new List<string>());
                                    for (k1 = 0; k1 < OrigCollection.Count; k1++)
                                    {
                                        // Values are stored in snapshot order, so an index into
                                        // this list is also a snapshot position. The unique check
                                        // below compares such an index against p.
                                        UniqueValues[OrigList.ContentTypes[h].Fields[k].InternalName].Add((OrigCollection[k1][OrigList.ContentTypes[h].Fields[k].InternalName] ?? "").ToString());
                                    }
                                }
                            }
                        }

                    }
                    #endregion
                    #region CheckingColumnTypes
                    // Every target column except Attachments must exist on the list with the same
                    // type name as FieldTypes at the same index, so FieldTypes must be parallel to
                    // TargetColumns. The first mismatch throws and stops the import before
                    // anything is sent.
                    for (k = 0; k < CurrentInfo.TargetColumns.Count; k++)
                    {
                        k1 = ColumnNames.IndexOf(CurrentInfo.TargetColumns[k]);
                        if (CurrentInfo.TargetColumns[k] != "Attachments" && (k1 < 0 || OrigList.Fields[ColumnKeys[k1]].Type.ToString() != CurrentInfo.FieldTypes[k].ToString()))
                        {
                            if (IsConsoleMode == false)
                            {
                                CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                {
                                    Progress.SyncMessage = "The field set from the List Associations page differs from the set retrived from the SharePoint server";
                                }));
                            }
                            throw new Exception("The field set from the List Associations page differs from the set retrived from the SharePoint server");
                        }
                    }
                    #endregion
                    #region Resolving users and content types
                    // Field types are read from the first input item only, so every item must
                    // carry the same fields in the same order.
                    if (list.Count > 0)
                    {
                        for (int FieldIndex = 0; FieldIndex < list[0].ItemFieldsData.Count; FieldIndex++)
                        {
                            if (list[0].ItemFieldsData[FieldIndex].FieldType == SPFieldType.User)
                            {
                                for (int ItemIndex = 0; ItemIndex < list.Count; ItemIndex++)
                                {
                                    string UsersValue = list[ItemIndex].ItemFieldsData[FieldIndex].FieldItem;

                                    // A user value is split on ";#", with empty parts dropped, and
                                    // rebuilt as ID and name pairs. Example: "userA;#userB",
                                    // resolved to IDs 12 and 15, becomes "12;#userA;#15;#userB".
                                    // An empty value gives no parts and is left as it is.
                                    string[] AllUsers = UsersValue.Split(new string[] { ";#" }, StringSplitOptions.RemoveEmptyEntries);
                                    for (int UserIndex = 0; UserIndex < AllUsers.Length; UserIndex++)
                                    {
                                        // EnsureUser adds the name to the web if needed and
                                        // returns the user. A name it cannot resolve makes it
                                        // throw, and no catch around this loop stops that from
                                        // ending the method.
                                        SPUser TmpUser = SWeb.EnsureUser(AllUsers[UserIndex]);
                                        if (UserIndex == 0)
                                        {
                                            // The first part replaces the field's text and each
                                            // later part is appended, so the original names
                                            // survive between the IDs.
                                            list[ItemIndex].ItemFieldsData[FieldIndex].FieldItem = TmpUser.ID + ";#" + AllUsers[UserIndex];
                                        }
                                        else
                                        {
                                            list[ItemIndex].ItemFieldsData[FieldIndex].FieldItem += ";#" + TmpUser.ID + ";#" + AllUsers[UserIndex];
                                        }
                                    }

                                }
                            }
                            // The content type value is turned into the matching SPContentTypeId
                            // of the target list and stored in Item. The batch and the
                            // per-content-type dictionaries are keyed by that ID.
                            // A name with no match (CSV carries none) takes the list's first
                            // content type, as the client version does.
                            if (list[0].ItemFieldsData[FieldIndex].FieldType == SPFieldType.ContentTypeId)
                            {
                                for (int ItemIndex = 0; ItemIndex < list.Count; ItemIndex++)
                                {
                                    SPContentTypeId matches = GetContentType(list[ItemIndex].ItemFieldsData[FieldIndex].FieldItem, OrigList.ContentTypes);
                                    list[ItemIndex].ItemFieldsData[FieldIndex].Item = matches.Equals(SPContentTypeId.Empty) ? OrigList.ContentTypes[0].Id : matches;
                                }
                            }
                        }
                    }
                    #endregion
                    Errors AddToQueryError = new Errors();
                    DateTime LogTime = System.DateTime.Now;
                    bool ToLog = false;
                    int count = 0;
                    int SkippedItemsCount = 0;
                    // Builds one batch method per input item. An item can be sent as an update,
                    // sent as an add, skipped by settings, dropped for a unique conflict, or
                    // skipped after an error.
                    for (int i = 0; i < list.Count; i++)
                    {
                        // k3 and p stay -1 unless an existing item matches. k3 is that item's list
                        // item ID and p is its snapshot position, used as the update method ID and
                        // in the unique check.
                        bool IsItemSkipped = false, IsTheSameInfo = false, HasUniqueConflict = false;
                        int k3 = -1, p = -1;
                        // This cast sits outside the try. An item whose field 0 does not hold an
                        // SPContentTypeId therefore ends the whole method instead of being
                        // skipped.
                        SPContentTypeId con = (SPContentTypeId)list[i].ItemFieldsData[0].Item;
                        try
                        {
                            // The folder value is made relative to the list's root folder.
                            // Example: with a root of "/Lists/Tasks", "" becomes "/Lists/Tasks"
                            // and "Sub/A" becomes "/Lists/Tasks/Sub/A". Because this happens
                            // before matching, any FileDirRef comparison uses the rewritten form.
                            list[i].ItemFieldsData[1].FieldItem = OrigList.RootFolder.ServerRelativeUrl + (list[i].ItemFieldsData[1].FieldItem == "" ? "" : "/" + list[i].ItemFieldsData[1].FieldItem);
                            // OrigColumns stays empty when the list has no fields or no content
                            // types, and then no existing item can match.
                            if (OrigColumns.Count > 0)
                            {
                                // Matching runs only under Overwrite and Skip. Under any other
                                // action an item that passes the checks is sent as an add.
                                if (CurrentInfo.IfExistsAction == "Overwrite" || CurrentInfo.IfExistsAction == "Skip")
                                {
                                    // This is a linear scan over the existing items, so its cost
                                    // grows with existing items times input items. An existing
                                    // item matches when every required column of the item's
                                    // content type, folder included, compares equal. The first
                                    // match that no earlier input item has claimed wins; k3 keeps
                                    // its list item ID and p its position in the snapshot.
                                    for (k = 0; k < OrigColumns.ElementAt(0).Value.Count; k++)
                                    {
                                        if (ListItemIDToInputItemIDDictionary.ContainsKey(k)) continue;
                                        bool IsEqualItem = true;
                                        for (k1 = 0; k1 < RequiredColumns[con.ToString()].Count; k1++)
                                        {
                                            for (k2 = 0; k2 < list[i].ItemFieldsData.Count; k2++)
                                            {
                                                // Finds the input field for this required column by
                                                // internal name and compares only the first such
                                                // field. A required column the input item does not
                                                // carry does not block a match.
                                                if (RequiredColumns[con.ToString()][k1] == list[i].ItemFieldsData[k2].FieldInternalName)
                                                {
                                                    string h1 = OrigColumns[RequiredColumns[con.ToString()][k1]][k];
                                                    // Values wrapped in a div are compared by their
                                                    // inner text. Example: "<div class=\"x\">abc</div>"
                                                    // loses everything up to the first ">" and then its
                                                    // last six characters, "</div>", leaving "abc". Both
                                                    // sides are stripped the same way.
                                                    if (h1.Contains("<div class="))
                                                    {
                                                        h1 = h1.Remove(0, h1.IndexOf('>') + 1);
                                                        h1 = h1.Substring(0, h1.Length - 6);
                                                    }
                                                    string h2 = list[i].ItemFieldsData[k2].FieldItem;
                                                    if (h2.Contains("<div class="))
                                                    {
                                                        h2 = h2.Remove(0, h2.IndexOf('>') + 1);
                                                        h2 = h2.Substring(0, h2.Length - 6);
                                                    }
                                                    if (h1 != h2)
                                                    {
                                                        IsEqualItem = false;
                                                    }
                                                    break;
                                                }
                                            }
                                            // One differing column ends the comparison with this
                                            // existing item, and the scan moves to the next one.
                                            if (IsEqualItem == false) break;
                                        }
                                        if (IsEqualItem == true)
                                        {
                                            IsTheSameInfo = true;
                                            k3 = OrigCollection[k].ID;
                                            p = k;
                                            break;
                                        }
                                    }
                                }
                            }
                            // Under Skip a matched item leaves here before any SetVar is written.
                            // It is counted neither as skipped nor as an error, only logged and
                            // shown.
                            if (IsTheSameInfo && CurrentInfo.IfExistsAction == "Skip")
                            {
                                LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "Item N " + (i + 1) + " was skipped by user settings.");
                                if (IsConsoleMode)
                                {
                                    System.Console.WriteLine("Item N " + (i + 1) + " was skipped by user settings.");
                                }
                                else
                                {
                                    CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                    {
                                        Progress.SyncMessage = "Item N " + (i + 1) + " was skipped by user settings.";
                                    }));
                                }
                                continue;
                            }
                            // The first SetVar of every method is the content type: field 0's
                            // internal name with the ID resolved earlier.
                            BatchCMD.Append(String.Format(BatchXMLSetVar, list[i].ItemFieldsData[0].FieldInternalName, list[i].ItemFieldsData[0].Item));

                            #region Making Batch Querry of FieldData By Content Type
                            // SetVars follow the content type's column order, and input fields
                            // outside ContentTypeColumns are never sent. Attachments, FileDirRef
                            // and FileLeafRef are left out here: folder and name travel in
                            // FileRefSetVar, and attachments are uploaded later.
                            for (k = 0; k < ContentTypeColumns[con.ToString()].Count; k++)
                            {
                                foreach (StringFieldItem sgh in list[i].ItemFieldsData)
                                {
                                    if (ContentTypeColumns[con.ToString()][k] == sgh.FieldInternalName)
                                    {
                                        if (sgh.FieldType == SPFieldType.Attachments || sgh.FieldInternalName == "FileDirRef" || sgh.FieldInternalName == "FileLeafRef") continue;
                                        // A field is written when it has a value, or under
                                        // Overwrite when it is empty and not required. Overwrite
                                        // can therefore blank an optional column, while the other
                                        // actions leave it unset. An empty required field goes to
                                        // the else branch instead.
                                        if (!string.IsNullOrEmpty(sgh.FieldItem) || (CurrentInfo.IfExistsAction == "Overwrite" && RequiredColumns[con.ToString()].IndexOf(sgh.FieldInternalName) < 0))
                                        {
                                            int l = UniqueColumns[con.ToString()].IndexOf(sgh.FieldInternalName);
                                            if (l >= 0)
                                            {
                                                // A value already held by an existing item is a
                                                // conflict, except under Overwrite when the only
                                                // holder is the item being overwritten. Example:
                                                // with existing values ["A","B"] and input "A", p =
                                                // 0 gives l1 = 0 and no later "A", so there is no
                                                // conflict. The same input with p = 1 conflicts.
                                                int l1 = UniqueValues[sgh.FieldInternalName].IndexOf(sgh.FieldItem);
                                                if (l1 >= 0)
                                                {
                                                    if (CurrentInfo.IfExistsAction != "Overwrite" || l1 != p || UniqueValues[sgh.FieldInternalName].IndexOf(sgh.FieldItem, l1 + 1) >= 0)
                                                    {
                                                        HasUniqueConflict = true;
                                                        // The break leaves only the loop over input fields
                                                        // for this column. Later columns still add SetVars,
                                                        // but the flag drops the whole item further down.
                                                        break;
                                                    }
                                                }
                                            }
                                            if (sgh.FieldType == SPFieldType.DateTime)
                                            {
                                                if (sgh.FieldItem != "" && sgh.FieldItem != null)
                                                {
                                                    // The date text is parsed with DateTime.Parse and
                                                    // sent in ISO 8601 form. Text it cannot parse
                                                    // throws, and the item is skipped through the catch
                                                    // below.
                                                    BatchCMD.Append(String.Format(BatchXMLSetVar, sgh.FieldInternalName, SPUtility.CreateISO8601DateTimeFromSystemDateTime(DateTime.Parse(sgh.FieldItem))));
                                                }
                                                else
                                                {
                                                    // An empty date reaches here only under Overwrite
                                                    // for an optional column, and it is sent as an empty
                                                    // value.
                                                    BatchCMD.Append(String.Format(BatchXMLSetVar, sgh.FieldInternalName, ""));
                                                }
                                            }
                                            else if (sgh.FieldType != SPFieldType.Attachments)
                                            {
                                                // The ampersand is escaped first so that the
                                                // entities added next are not escaped again. For
                                                // example, "a<b&c" becomes "a&lt;b&amp;c". The
                                                // percent sign is sent as a character reference too.
                                                string FieldItem = sgh.FieldItem.Replace("&", "&amp;");
                                                FieldItem = FieldItem.Replace("<", "&lt;");
                                                FieldItem = FieldItem.Replace(">", "&gt;");
                                                FieldItem = FieldItem.Replace("%", "&#37;");
                                                BatchCMD.Append(String.Format(BatchXMLSetVar, sgh.FieldInternalName, FieldItem));
                                            }
                                        }
                                        else
                                        {
                                            // Throwing here routes an empty required field through
                                            // the same skip handling as any other bad item. The
                                            // message names the field.
                                            if (string.IsNullOrEmpty(sgh.FieldItem) && sgh.FieldInternalName != "FileDirRef" && RequiredColumns[con.ToString()].IndexOf(sgh.FieldInternalName) >= 0)
                                            {
                                                throw new Exception("Required field '" + sgh.FieldInternalName + "' is empty");
                                            }
                                        }
                                    }
                                }
                            }
                            #endregion
                        }
                        catch (Exception ex)
                        {
                            // The first item that cannot be added sets the policy for all later
                            // ones. In console mode they are skipped, or with /abortonerror
                            // building stops as after No below. In the window the user is
                            // asked once: Yes skips this and all later bad items without
                            // asking again, and No stops building, but items already added to the
                            // batch are still sent.
                            if (!ex.Message.Contains("Thread was being aborted."))
                            {
                                if (!ToLog)
                                {
                                    if (IsConsoleMode)
                                    {
                                        if (!IsErrorSkipMode)
                                        {
                                            LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "It was impossible to add Item N " + (i + 1) + " to the batch string. Error message: '" + ex.Message + "' User decided to cancel process.");
                                            System.Console.WriteLine("It is impossible to add some items to the querry. Process is canceled becouse of selected settings. View log File for more details");
                                            SharedErrors++;
                                            break;
                                        }
                                        LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "It was impossible to add Item N " + (i + 1) + " to the batch string. Error message: '" + ex.Message + "'. Incorrect items will be skipped automatically.");
                                        ToLog = true;
                                        System.Console.WriteLine("It is impossible to add some items to the querry. Incorrect items will be skipped automatically. View log File for more details");
                                        SharedErrors++;
                                    }
                                    else
                                    {
                                        if (MessageBox.Show("It is impossible to add some items to the querry. You can skip those items or cancel process.\n Skip those items?", "Error", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                        {
                                            LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "It was impossible to add Item N " + (i + 1) + " to the batch string. Error message: '" + ex.Message + "' User decided to continue process and skip all incorrect items");
                                            ToLog = true;
                                        }
                                        else
                                        {
                                            // The cancel is recorded against this item's one-based
                                            // number before the loop is left.
                                            Progress.ShareErrors.Add(new ShareErrorsResult(i + 1, "It was impossible to add this listItem to the querry. Error message: '" + ex.Message + "' User decided to cancel process."));
                                            LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "It was impossible to add Item N " + (i + 1) + " to the batch string. Error message: '" + ex.Message + "' User decided to cancel process.");
                                            CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                            {
                                                Progress.SyncMessage = "Process was canceled by user";
                                            }));
                                            break;
                                        }
                                    }
                                }
                                IsItemSkipped = true;
                                // SkippedItemsCount feeds the running and final skipped messages.
                                SkippedItemsCount++;
                                if (IsConsoleMode)
                                {
                                    LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "It was impossible to add Item N " + (i + 1) + " to the batch string. Error message: '" + ex.Message + "'. The listItem was skipped");
                                }
                                else
                                {
                                    LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "It was impossible to add Item N " + (i + 1) + " to the batch string. Error message: '" + ex.Message + "' User decided to skip this listItem.");
                                }
                                // Repeated error texts are throttled through the three parallel
                                // lists of an Errors object, where each distinct message has a
                                // count and a disabled flag. Occurrences 1 to 49 are reported. The
                                // 50th sets the flag and reports one "too many errors" notice, and
                                // later ones are only logged. The send, attachment and workflow
                                // phases use the same scheme with their own Errors objects.
                                if (AddToQueryError.ErrorsMessages.IndexOf(ex.Message) < 0)
                                {
                                    AddToQueryError.ErrorsMessages.Add(ex.Message);
                                    AddToQueryError.ErrorsCount.Add(0);
                                    AddToQueryError.IsErrorsLogsDisabled.Add(false);
                                }
                                AddToQueryError.ErrorsCount[AddToQueryError.ErrorsMessages.IndexOf(ex.Message)]++;
                                if (AddToQueryError.ErrorsCount[AddToQueryError.ErrorsMessages.IndexOf(ex.Message)] < 50 && AddToQueryError.IsErrorsLogsDisabled[AddToQueryError.ErrorsMessages.IndexOf(ex.Message)] == false)
                                {
                                    if (IsConsoleMode)
                                    {
                                        System.Console.WriteLine("It was impossible to add Item N " + (i + 1) + " to the batch string. Error message: '" + ex.Message + "' User decided to skip this listItem.");
                                        SharedErrors++;
                                    }
                                    else
                                    {
                                        Progress.ShareErrors.Add(new ShareErrorsResult(i + 1, "It was impossible to add this listItem to the batch string. Error message: '" + ex.Message + "' User decided to skip this listItem."));
                                    }
                                }
                                else
                                {
                                    if (AddToQueryError.IsErrorsLogsDisabled[AddToQueryError.ErrorsMessages.IndexOf(ex.Message)] == false)
                                    {
                                        AddToQueryError.IsErrorsLogsDisabled[AddToQueryError.ErrorsMessages.IndexOf(ex.Message)] = true;
                                        if (IsConsoleMode)
                                        {
                                            System.Console.WriteLine("There are too many errors like \"It was impossible to add this listItem to the batch string. Error message: '" + ex.Message + "'.\". It's useless to write them anymore");
                                            SharedErrors++;
                                        }
                                        else
                                        {
                                            Progress.ShareErrors.Add(new ShareErrorsResult(-1, "There are too many errors like \"It was impossible to add this listItem to the batch string. Error message: '" + ex.Message + "'.\". It's useless to write them anymore"));
                                        }
                                    }
                                }
                                // The running skipped count is shown at most about once a second.
                                // LogTime marks when it was last shown.
                                if ((System.DateTime.Now - LogTime).TotalSeconds > 1)
                                {
                                    if (IsConsoleMode)
                                    {
                                        System.Console.WriteLine(SkippedItemsCount + " items were skipped");
                                    }
                                    else
                                    {
                                        CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                        {
                                            Progress.SyncMessage = SkippedItemsCount + " items were skipped";
                                        }));
                                    }
                                    LogTime = System.DateTime.Now;
                                }
                            }
                        }
                        #region Adding batch querry to total querry
                        if (!IsItemSkipped)
                        {
                            // Under each of these three actions a unique conflict drops the item
                            // with a report. Under Skip a matched item never gets here, having
                            // left at the continue above. Its partial SetVars are discarded when
                            // BatchCMD is cleared.
                            if (HasUniqueConflict && (CurrentInfo.IfExistsAction == "Skip" && IsTheSameInfo == false || CurrentInfo.IfExistsAction == "Overwrite" || CurrentInfo.IfExistsAction == "Try Add"))
                            {
                                LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "Unable add listItem N " + i + ". One more field values, that must be unique already exists. Item skipped.");
                                if (IsConsoleMode)
                                {
                                    System.Console.WriteLine("Unable add listItem N " + i + ". One more field values, that must be unique already exists. Item skipped.");
                                    SharedErrors++;
                                }
                                else
                                {
                                    Progress.ShareErrors.Add(new ShareErrorsResult(i, "Unable add listItem. One more field values, that must be unique already exists. Item skipped."));
                                    CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                    {
                                        Progress.SyncMessage = "Unable add listItem N " + (i + 1) + ". One more field values, that must be unique already exists. Item skipped.";
                                    }));
                                }
                            }
                            else
                            {
                                int FSObjType;
                                string FileRefSetVar;
                                // Content type IDs of derived types begin with their parent's ID,
                                // so this prefix test also catches types derived from Folder. A
                                // folder is sent with FSObjType 1 and a full owsfileref; any other
                                // item gets FSObjType 0 and a RootFolder SetVar.
                                if (con.ToString().StartsWith(SPBuiltInContentTypeId.Folder.ToString()))
                                {
                                    FSObjType = 1;
                                    // Example: parent folder "/Lists/Tasks/Sub" and field 2 "New"
                                    // give "/Lists/Tasks/Sub/New". SecurityElement.Escape then
                                    // replaces XML special characters in the path.
                                    string FolderUrl = list[i].ItemFieldsData[1].FieldItem + "/" + list[i].ItemFieldsData[2].FieldItem;
                                    FileRefSetVar = "<SetVar Name=\"owsfileref\">" + SecurityElement.Escape(FolderUrl) + "</SetVar>";
                                }
                                else
                                {
                                    FSObjType = 0;
                                    FileRefSetVar = "<SetVar Name=\"RootFolder\">" + SecurityElement.Escape(list[i].ItemFieldsData[1].FieldItem) + "</SetVar>";
                                }

                                // A matched item under Overwrite becomes an update whose method ID
                                // is p and whose item ID is k3, and its field 2 value is passed as
                                // owsnewfileref. An unmatched item becomes an add whose ID is
                                // OrigCount plus the number of adds so far.
                                if (IsTheSameInfo == true)
                                {
                                    if (CurrentInfo.IfExistsAction == "Overwrite")
                                    {
                                        FileRefSetVar = FileRefSetVar + "<SetVar Name=\"owsnewfileref\">" + SecurityElement.Escape(list[i].ItemFieldsData[2].FieldItem) + "</SetVar>";
                                        // The format arguments are the method ID, list ID,
                                        // existing item ID, FSObjType, folder SetVars and field
                                        // SetVars, in that order.
                                        BatchRoot.Append(string.Format(BatchXMLUpdateMethod, p, SWeb.Lists[CurrentInfo.TargetListName].ID, k3, FSObjType, FileRefSetVar, BatchCMD));
                                        // Recording p claims this existing item, so no later input
                                        // item can match it.
                                        ListItemIDToInputItemIDDictionary.Add(p, i);
                                        HasSendedData = true;
                                    }
                                    else if (CurrentInfo.IfExistsAction == "Try Add")
                                    {
                                        BatchRoot.Append(string.Format(BatchXMLAddMethod, OrigCount + count, SWeb.Lists[CurrentInfo.TargetListName].ID, FSObjType, FileRefSetVar, BatchCMD));
                                        ListItemIDToInputItemIDDictionary.Add(OrigCount + count, i);
                                        count++;
                                        HasSendedData = true;
                                    }
                                }
                                else
                                {
                                    // count advances only when an add is actually appended, so add
                                    // IDs run consecutively from OrigCount. Example: with
                                    // OrigCount 10 and one item dropped between two adds, the adds
                                    // still get IDs 10 and 11.
                                    BatchRoot.Append(string.Format(BatchXMLAddMethod, OrigCount + count, SWeb.Lists[CurrentInfo.TargetListName].ID, FSObjType, FileRefSetVar, BatchCMD));
                                    ListItemIDToInputItemIDDictionary.Add(OrigCount + count, i);
                                    count++;
                                    HasSendedData = true;
                                }
                            }
                        }
                        #endregion
                        // BatchCMD is emptied for added, skipped and dropped items alike, so no
                        // SetVar carries into the next item.
                        BatchCMD.Length = 0;
                        if (IsConsoleMode == false)
                        {
                            // The building phase moves the bar from 5 toward 20. Example: with 200
                            // items, after index 99 it shows 5 + 100 * 15 / 200 = 12, using
                            // integer division.
                            Progress.Counter = 5 + ((i + 1) * 15 / list.Count);
                            CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                            {
                                Progress.SyncMessage = "Adding Items to the SharePoint list";
                            }));
                        }
                    }
                    if (IsConsoleMode)
                    {
                        System.Console.WriteLine("Totally, " + SkippedItemsCount + " items were skipped");
                    }
                    else
                    {
                        CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                            Progress.SyncMessage = "Totally, " + SkippedItemsCount + " items were skipped";
                        }));
                    }
                    // LastActionTime was set before the column snapshot was built, so this time
                    // covers the snapshot and the whole build.
                    LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "Request has been generated in " + (System.DateTime.Now - LastActionTime).TotalSeconds.ToString("0.##") + " seconds");
                    #region Sending unshared calls to the SharePoint server
                    // When no item entered the batch, the send, the attachment and workflow phases
                    // and the final summary are all passed over.
                    if (HasSendedData)
                    {
                        if (IsConsoleMode)
                        {
                            System.Console.WriteLine("Request has been generated");
                            System.Console.WriteLine("Sending request to the SharePoint server...");
                        }
                        else
                        {
                            CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                            {
                                Progress.SyncMessage = "Sending request to the SharePoint server...";
                            }));
                        }
                        // IsPermissionErrorOcured records a missing principal on any item, for the
                        // notice given once per run. The two counts split result elements into
                        // added and failed.
                        bool IsPermissionErrorOcured = false;
                        Errors ErrorOperations = new Errors();
                        int AddedItemsCount = 0;
                        int FailedItemsCount = 0;
                        // clearValue stays empty when the call is cancelled.
                        string clearValue = "";
                        LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "Sending request to the sharepoint server");
                        LastActionTime = System.DateTime.Now;
                        try
                        {
                            // All methods go out in a single call, wrapped by BatchXMLBanner. The
                            // returned text is parsed as XML below and read as one child element
                            // per method, carrying the method ID in an ID attribute.
                            clearValue = SharePointHelper.AddAllItems(CurrentUrl, string.Format(BatchXMLBanner, BatchRoot), CurrentUserToken);
                        }
                        catch (Exception exx)
                        {
                            if (!exx.Message.Contains("Thread was being aborted."))
                            {
                                LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "There is some error occured while sending request to the server. Error message: '" + exx.Message + "'");
                                if (IsConsoleMode)
                                {
                                    Console.WriteLine("There is some error occured while sending request to the server. Information can be added incorrectly");
                                    SharedErrors++;
                                }
                                else
                                {
                                    Progress.ShareErrors.Add(new ShareErrorsResult(-1, "There is some error occured while sending request to the server. Error message: '" + exx.Message + "'"));
                                    CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                    {
                                        Progress.SyncMessage = "Error occured while sending request to the server";
                                    }));
                                }
                                // The detailed message is already logged and reported, so the
                                // caller receives only a generic exception and the later phases do
                                // not run.
                                throw new Exception("Processed error");
                            }
                            else
                            {
                                if (IsConsoleMode)
                                {
                                    Console.WriteLine("You have canceled data transer. Some information may be added incorrectly.");
                                }
                                else
                                {
                                    CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                    {
                                        Progress.SyncMessage = "You have canceled data transer. Some information may be added incorrectly.";
                                    }));
                                }
                            }
                        }
                        // Reached after the call returns or is cancelled. The time runs from just
                        // before the send.
                        string message = "The request was sent to the sharepoint server successfully in " + (System.DateTime.Now - LastActionTime).TotalSeconds.ToString("0.##") + " seconds";
                        LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + message);
                        if (IsConsoleMode)
                        {
                            Console.WriteLine(message);
                        }
                        else
                        {
                            // The send leaves the bar at 55, and the attachments phase fills the
                            // rest up to 100.
                            Progress.Counter = 55;
                            CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                            {
                                Progress.SyncMessage = message;
                            }));
                        }

                        // The items are read again so that new items are present. An updated
                        // item keeps the position equal to its method ID; new items follow
                        // OrigCount in the order of the adds that succeeded, as a failed add
                        // creates no item. Folders is tried when that position is out of range.
                        OrigList.Update();
                        OrigCollection = OrigList.GetItems(OrigQuery);
                        // An element whose text is empty or a number is treated as a success. Any
                        // other text is treated as the server's error for that method, and the
                        // catches below use it as the message.
                        XElement xe = XElement.Parse(clearValue);
                        Dictionary<int, int> ListItemIDToPositionDictionary = new Dictionary<int, int>();
                        int NewItemPosition = OrigCount, ParsedResult;
                        foreach (XElement ResultElement in xe.Elements())
                        {
                            // Each result element needs an integer ID attribute. A missing or
                            // non-numeric one throws out of the method.
                            int ResultID = int.Parse(ResultElement.Attribute("ID").Value);
                            // Example: with OrigCount 10 and results for IDs 3 (empty), 10 (a
                            // number), 11 (error text) and 12 (a number), the map is 3→3, 10→10
                            // and 12→11, and 11 gets no entry.
                            if (ResultID < OrigCount || ResultElement.Value == "" || int.TryParse(ResultElement.Value, out ParsedResult))
                            {
                                ListItemIDToPositionDictionary.Add(ResultID, ResultID < OrigCount ? ResultID : NewItemPosition++);
                            }
                        }
                        // This second pass over the results clears blank fields on updated items,
                        // applies permissions, and counts each element as added or failed.
                        foreach (var item in xe.Nodes())
                        {
                            LastActionTime = System.DateTime.Now;
                            XElement xe1 = (XElement)item;
                            int ListItemID = int.Parse(xe1.Attribute("ID").Value);
                            try
                            {
                                SPListItem SRLI = null;
                                try
                                {
                                    // A result with no mapped position, such as a failed add,
                                    // throws KeyNotFoundException here. The inner catch swallows
                                    // it and SRLI stays null, and the error text then throws from
                                    // the parse further down.
                                    SRLI = OrigCollection[ListItemIDToPositionDictionary[ListItemID]];
                                }
                                catch (Exception ex)
                                {
                                    if (ex is ArgumentOutOfRangeException) SRLI = OrigList.Folders[ListItemIDToPositionDictionary[ListItemID]];
                                }
                                if (xe1.Value == string.Empty)
                                {
                                    // An ID below OrigCount is an update method, and
                                    // ListItemIDToInputItemIDDictionary leads back to its input
                                    // item and content type.
                                    if (int.Parse(xe1.Attribute("ID").Value) < OrigCount)
                                    {
                                        // For an update with an empty result, the columns of the
                                        // item's content type that the input left blank or did not
                                        // carry are set to null and the item is saved. Example:
                                        // with columns Title, Notes and Due and only Title filled
                                        // in, Notes and Due are cleared.
                                        List<string> HasDefaultFields = new List<string>();
                                        SPContentTypeId CurrContentType = (SPContentTypeId)list[ListItemIDToInputItemIDDictionary[ListItemID]].ItemFieldsData[0].Item;
                                        for (int n = 0; n < ContentTypeColumns[CurrContentType.ToString()].Count; n++)
                                        {

                                            foreach (StringFieldItem sgh in list[ListItemIDToInputItemIDDictionary[ListItemID]].ItemFieldsData)
                                            {
                                                if (ContentTypeColumns[CurrContentType.ToString()][n] == sgh.FieldInternalName && !string.IsNullOrEmpty(sgh.FieldItem))
                                                {
                                                    HasDefaultFields.Add(sgh.FieldInternalName);
                                                }
                                            }
                                        }
                                        // When every column was filled in, there is nothing to
                                        // clear and the item is not saved again.
                                        if (HasDefaultFields.Count < ContentTypeColumns[CurrContentType.ToString()].Count)
                                        {
                                            List<string> NeedToClear = new List<string>();
                                            for (int n = 0; n < ContentTypeColumns[CurrContentType.ToString()].Count; n++)
                                            {
                                                NeedToClear.Add(ContentTypeColumns[CurrContentType.ToString()][n]);
                                            }
                                            foreach (string FieldName in HasDefaultFields)
                                            {
                                                NeedToClear.Remove(FieldName);
                                            }
                                            for (int ClearIndex = 0; ClearIndex < NeedToClear.Count; ClearIndex++)
                                            {
                                                SRLI[NeedToClear[ClearIndex]] = null;

                                            }
                                            SRLI.Update();
                                        }
                                    }
                                }

                                else
                                {
                                    // A number passes here. Any other text makes int.Parse throw,
                                    // so the item falls to the catch, where that text becomes the
                                    // error message.
                                    int.Parse(xe1.Value);
                                }

                                bool IsItemPermissionError = false;
                                // Permissions are applied only when preserving them, and
                                // Permissions is indexed by the input position this method came
                                // from.
                                if (CurrentInfo.IsPreservePermissions)
                                {
                                    int tmp = ListItemIDToInputItemIDDictionary[ListItemID];
                                    // Stored permissions replace the item's own. Passing true to
                                    // BreakRoleInheritance copies the inherited assignments, which
                                    // are then removed one by one. The item ends with only the
                                    // stored assignments that can be resolved.
                                    if (Permissions != null && Permissions[tmp] != null && Permissions[tmp].Count > 0)
                                    {
                                        SRLI.BreakRoleInheritance(true);
                                        while (SRLI.RoleAssignments.Count > 0)
                                        {
                                            SRLI.RoleAssignments.Remove(0);
                                        }
                                        for (int i1 = 0; i1 < Permissions[tmp].Count; i1++)
                                        {
                                            SPPrincipal SPP = SharePointHelper.MemberDefined(SWeb, Permissions[tmp][i1].MemberName);
                                            // Each stored entry needs a principal found by
                                            // MemberDefined and at least one role type. Otherwise
                                            // the entry is logged and the item counts as failed,
                                            // while the other entries are still applied.
                                            if (SPP != null && Permissions[tmp][i1].RoleDefinitionBindingsTypes.Count > 0)
                                            {
                                                SPRoleAssignment SPRA = new SPRoleAssignment(SPP);
                                                for (int i2 = 0; i2 < Permissions[tmp][i1].RoleDefinitionBindingsTypes.Count; i2++)
                                                {
                                                    // Role definitions are looked up in this web by
                                                    // their built-in type, and all of them are bound to
                                                    // one assignment for the principal.
                                                    SPRA.RoleDefinitionBindings.Add(SWeb.RoleDefinitions.GetByType(Permissions[tmp][i1].RoleDefinitionBindingsTypes[i2]));
                                                }
                                                SRLI.RoleAssignments.Add(SPRA);
                                            }
                                            else
                                            {
                                                IsPermissionErrorOcured = IsItemPermissionError = true;
                                                LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "Can't find a user or group '" + Permissions[tmp][i1].MemberName + "' on the Sharepoint server. Not all SPPermissions were set correctly.");
                                            }
                                        }
                                        // A single Update saves every role change for the item.
                                        SRLI.Update();
                                    }
                                    else if (Permissions != null)
                                    {
                                        // An item with no stored permissions is set back to
                                        // inherit from its parent. A CSV carries no permissions,
                                        // so its items are left as they are.
                                        SRLI.ResetRoleInheritance();
                                    }
                                }
                                // An item with a missing principal is counted as failed;
                                // IsPermissionErrorOcured keeps the run-wide warning.
                                if (IsItemPermissionError)
                                {
                                    FailedItemsCount++;
                                }
                                else
                                {
                                    AddedItemsCount++;
                                    // This phase shows progress only when more than three seconds
                                    // have passed since LastActionTime, which is reset at the
                                    // start of each result element.
                                    if ((System.DateTime.Now - LastActionTime).TotalSeconds > 3)
                                    {
                                        if (IsConsoleMode)
                                        {
                                            Console.WriteLine(AddedItemsCount + " items succsessfully added, " + FailedItemsCount + " items were added with errors or were not added at all");
                                        }
                                        else
                                        {
                                            CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                            {
                                                Progress.SyncMessage = AddedItemsCount + " items succsessfully added, " + FailedItemsCount + " items were added with errors or were not added at all";
                                            }));
                                        }
                                        LastActionTime = System.DateTime.Now;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                if (!ex.Message.Contains("Thread was being aborted."))
                                {
                                    // Any other exception marks the item failed. The message is
                                    // the exception's own when the result text is empty or a
                                    // number, and otherwise the result text with newlines turned
                                    // into spaces.
                                    FailedItemsCount++;
                                    int ParsedValue;
                                    string ErrorMessage = xe1.Value == "" || int.TryParse(xe1.Value, out ParsedValue) ? ex.Message : xe1.Value.Replace("\n\n", " ").Replace("\n", " ");
                                    // The log gives the one-based input number and the method ID.
                                    // Both come from the result element's ID.
                                    LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "Item N '" + (ListItemIDToInputItemIDDictionary[ListItemID] + 1) + "' ID '" + ListItemID + "' It was impossible to upload this listItem to the sharepoint server. Error message from sharepoint server: '" + ErrorMessage + "'");
                                    if (ErrorOperations.ErrorsMessages.IndexOf(ErrorMessage) < 0)
                                    {
                                        ErrorOperations.ErrorsMessages.Add(ErrorMessage);
                                        ErrorOperations.ErrorsCount.Add(0);
                                        ErrorOperations.IsErrorsLogsDisabled.Add(false);
                                    }
                                    ErrorOperations.ErrorsCount[ErrorOperations.ErrorsMessages.IndexOf(ErrorMessage)]++;
                                    if (ErrorOperations.ErrorsCount[ErrorOperations.ErrorsMessages.IndexOf(ErrorMessage)] < 50 && ErrorOperations.IsErrorsLogsDisabled[ErrorOperations.ErrorsMessages.IndexOf(ErrorMessage)] == false)
                                    {
                                        if (IsConsoleMode)
                                        {
                                            Console.WriteLine("Item N '" + (ListItemIDToInputItemIDDictionary[ListItemID] + 1) + "' It was impossible to upload this listItem to the sharepoint server. Error message from sharepoint server: '" + ErrorMessage + "'");
                                            SharedErrors++;
                                        }
                                        else
                                        {
                                            Progress.ShareErrors.Add(new ShareErrorsResult(ListItemIDToInputItemIDDictionary[ListItemID] + 1, "It was impossible to upload this listItem to the sharepoint server. Error message from sharepoint server: '" + ErrorMessage + "'"));
                                            CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                            {
                                                Progress.SyncMessage = "It was impossible to upload this listItem to the sharepoint server. Error message from sharepoint server: '" + ErrorMessage + "'";
                                            }));
                                        }
                                    }
                                    else
                                    {
                                        if (ErrorOperations.IsErrorsLogsDisabled[ErrorOperations.ErrorsMessages.IndexOf(ErrorMessage)] == false)
                                        {
                                            ErrorOperations.IsErrorsLogsDisabled[ErrorOperations.ErrorsMessages.IndexOf(ErrorMessage)] = true;
                                            if (IsConsoleMode)
                                            {
                                                System.Console.WriteLine("There are too many errors like \"It was impossible to upload this listItem to the sharepoint server. Error message from sharepoint server: '" + ErrorMessage + "'\". It's useless to write them anymore");
                                                SharedErrors++;
                                            }
                                            else
                                            {
                                                Progress.ShareErrors.Add(new ShareErrorsResult(-1, "There are too many errors like \"It was impossible to upload this listItem to the sharepoint server. Error message from sharepoint server: '" + ErrorMessage + "'\". It's useless to write them anymore"));
                                                CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                                {
                                                    Progress.SyncMessage = "There are too many errors like \"It was impossible to upload this listItem to the sharepoint server. Error message from sharepoint server: '" + ErrorMessage + "'\". It's useless to write them anymore";
                                                }));
                                            }
                                        }

                                    }
                                }
                            }
                        }
                        // The missing-principal notice is given once per run, after all results,
                        // however many items lacked a principal.
                        if (IsPermissionErrorOcured)
                        {
                            if (IsConsoleMode)
                            {
                                System.Console.WriteLine("Can't find user or group at the server. Not all permissions were transfered.");
                                SharedErrors++;
                            }
                            else
                            {
                                Progress.ShareErrors.Add(new ShareErrorsResult(-1, "Can't find user or group at the server. Not all permissions were transfered."));
                                CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                {
                                    Progress.SyncMessage = "Can't find user or group at the server. Not all permissions were transfered.";
                                }));
                            }
                        }

                        if (IsConsoleMode)
                        {
                            System.Console.WriteLine("Totally, " + AddedItemsCount + " items succsessfully added, " + FailedItemsCount + " items were added with errors or were not added at all");
                        }
                        else
                        {
                            CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                            {
                                Progress.SyncMessage = "Totally, " + AddedItemsCount + " items succsessfully added, " + FailedItemsCount + " items were added with errors or were not added at all";
                            }));
                        }
                        LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "Totally, " + AddedItemsCount + " items succsessfully added, " + FailedItemsCount + " items were added with errors or were not added at all");

                        #endregion

                        #region Adding Attachments

                        // This third pass over the results replaces attachments on updated items
                        // and uploads the input files. The results are counted into the ref
                        // counters and into two local tallies.
                        bool HasNoErrors = false;
                        int NoAttachmentCount = 0;
                        int WithAttachmentNum = 0;
                        Errors AttachmentsErrors = new Errors();
                        DateTime ErrorsTimeAttachments = System.DateTime.Now;
                        if (IsConsoleMode)
                        {
                            Console.WriteLine("Starting adding attachments. Please wait...");
                        }
                        else
                        {
                            CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                            {
                                Progress.SyncMessage = "Starting adding attachments. Please wait...";
                            }));
                        }
                        LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "Starting adding attachments");
                        // lkl counts every result element that this pass visits and drives the
                        // progress bar below.
                        int lkl = 0;
                        foreach (var item in xe.Nodes())
                        {
                            LastActionTime = System.DateTime.Now;
                            XElement xe1 = (XElement)item;
                            // HasNoErrors is worked out again for each element. Empty or numeric
                            // text passes; any other text means the method failed, so the item
                            // gets no attachment work and no count here.
                            HasNoErrors = true;
                            try
                            {
                                if (xe1.Value != "")
                                {
                                    int.Parse(xe1.Value);
                                }
                            }
                            catch (Exception ex)
                            {
                                if (!ex.Message.Contains("Thread was being aborted."))
                                {
                                    HasNoErrors = false;
                                }
                            }
                            int ListItemID = int.Parse(xe1.Attribute("ID").Value);
                            if (HasNoErrors)
                            {
                                try
                                {
                                    bool HasSomeAttachment = false;
                                    // For an updated item, all current attachments are deleted
                                    // first. The count is read once and the first remaining
                                    // attachment is deleted each time, because each deletion
                                    // shifts the rest down. Example: three attachments give three
                                    // deletions at index 0.
                                    if (ListItemID < OrigCount)
                                    {
                                        for (int n = OrigCollection[ListItemIDToPositionDictionary[ListItemID]].Attachments.Count, m = 0; m < n; m++)
                                        {
                                            OrigCollection[ListItemIDToPositionDictionary[ListItemID]].Attachments.DeleteNow(OrigCollection[ListItemIDToPositionDictionary[ListItemID]].Attachments[0]);
                                        }
                                    }
                                    // The list is updated and its items read again for every
                                    // result, so the uploads below use an item fetched after the
                                    // deletions.
                                    SWeb.Lists[CurrentInfo.TargetListName].Update();
                                    OrigCollection = OrigList.GetItems(OrigQuery);
                                    bool HasError = false;
                                    foreach (StringFieldItem SFI in list[ListItemIDToInputItemIDDictionary[ListItemID]].ItemFieldsData)
                                    {
                                        // Every Attachments field with a non-null list is
                                        // uploaded. A file that fails is logged and counted, but
                                        // the item's remaining files are still uploaded.
                                        if (SFI.FieldType == SPFieldType.Attachments && SFI.Attachments != null)
                                        {
                                            for (int AttachmentIndex = 0; AttachmentIndex < SFI.Attachments.Count; AttachmentIndex++)
                                            {
                                                try
                                                {
                                                    // AddNow stores each file at once, on the item at
                                                    // the mapped position in the latest read.
                                                    OrigCollection[ListItemIDToPositionDictionary[ListItemID]].Attachments.AddNow(SFI.Attachments[AttachmentIndex].Name, SFI.Attachments[AttachmentIndex].File);
                                                    HasSomeAttachment = true;
                                                }
                                                catch (Exception ex)
                                                {
                                                    if (!ex.Message.Contains("Thread was being aborted."))
                                                    {
                                                        LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "It was impossible to attach File '" + SFI.Attachments[AttachmentIndex].Name + "' to the Item N '" + (ListItemIDToInputItemIDDictionary[ListItemID] + 1) + "' ID '" + ListItemID + "' . Error message: '" + ex.Message + "'");
                                                        HasError = true;
                                                        if (AttachmentsErrors.ErrorsMessages.IndexOf(ex.Message) < 0)
                                                        {
                                                            AttachmentsErrors.ErrorsMessages.Add(ex.Message);
                                                            AttachmentsErrors.ErrorsCount.Add(0);
                                                            AttachmentsErrors.IsErrorsLogsDisabled.Add(false);
                                                        }
                                                        AttachmentsErrors.ErrorsCount[AttachmentsErrors.ErrorsMessages.IndexOf(ex.Message)]++;
                                                        if (AttachmentsErrors.ErrorsCount[AttachmentsErrors.ErrorsMessages.IndexOf(ex.Message)] < 50 && AttachmentsErrors.IsErrorsLogsDisabled[AttachmentsErrors.ErrorsMessages.IndexOf(ex.Message)] == false)
                                                        {
                                                            if (IsConsoleMode)
                                                            {
                                                                System.Console.WriteLine("It was impossible to attach File '" + SFI.Attachments[AttachmentIndex].Name + "' to the Item N " + (ListItemIDToInputItemIDDictionary[ListItemID] + 1) + ". Error message: '" + ex.Message + "'");
                                                                SharedErrors++;
                                                            }
                                                            else
                                                            {
                                                                Progress.ShareErrors.Add(new ShareErrorsResult(ListItemIDToInputItemIDDictionary[ListItemID], "It was impossible to attach File '" + SFI.Attachments[AttachmentIndex].Name + "'. Error message: '" + ex.Message + "'"));
                                                                CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                                                {
                                                                    Progress.SyncMessage = "It was impossible to attach File '" + SFI.Attachments[AttachmentIndex].Name + "'. Error message: '" + ex.Message + "'";
                                                                }));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (AttachmentsErrors.IsErrorsLogsDisabled[AttachmentsErrors.ErrorsMessages.IndexOf(ex.Message)] == false)
                                                            {
                                                                AttachmentsErrors.IsErrorsLogsDisabled[AttachmentsErrors.ErrorsMessages.IndexOf(ex.Message)] = true;
                                                                if (IsConsoleMode)
                                                                {
                                                                    System.Console.WriteLine("There are too many errors like \"It was impossible to attach File . Error message: '" + ex.Message + "'\". It's useless to write them anymore");
                                                                    SharedErrors++;
                                                                }
                                                                else
                                                                {
                                                                    Progress.ShareErrors.Add(new ShareErrorsResult(-1, "There are too many errors like \"It was impossible to attach File . Error message: '" + ex.Message + "'\". It's useless to write them anymore"));
                                                                    CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                                                    {
                                                                        Progress.SyncMessage = "There are too many errors like \"It was impossible to attach File . Error message: '" + ex.Message + "'\". It's useless to write them anymore";
                                                                    }));
                                                                }
                                                            }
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
                                                            CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                                            {
                                                                Progress.SyncMessage = "You have canceled data transer. Some information may be added incorrectly.";
                                                            }));
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // An item with any failed upload counts toward
                                    // WithoutAttachmentsItemsNum. Otherwise it counts toward
                                    // SuccessItemsNum and toward either WithAttachmentNum or
                                    // NoAttachmentCount.
                                    if (HasError == true)
                                    {
                                        WithoutAttachmentsItemsNum++;
                                    }
                                    else
                                    {
                                        SuccessItemsNum++;
                                        if (HasSomeAttachment == true)
                                        {
                                            WithAttachmentNum++;
                                            LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "All attachments to Item N '" + (ListItemIDToInputItemIDDictionary[ListItemID] + 1) + "' ID '" + ListItemID + "' was added successfully in " + (System.DateTime.Now - LastActionTime).TotalSeconds.ToString("0.##") + " seconds");
                                        }
                                        else
                                        {
                                            NoAttachmentCount++;
                                            LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "Item N '" + (ListItemIDToInputItemIDDictionary[ListItemID] + 1) + "' ID '" + ListItemID + "' has no attachment.");
                                        }
                                    }

                                    // Detailed counts are shown at most every three seconds, timed
                                    // by ErrorsTimeAttachments rather than by LastActionTime.
                                    if ((System.DateTime.Now - ErrorsTimeAttachments).TotalSeconds > 3)
                                    {
                                        if (IsConsoleMode)
                                        {
                                            Console.WriteLine(WithAttachmentNum + " items were added with their attachments, " + NoAttachmentCount + " items has no attachments and " + WithoutAttachmentsItemsNum + " items were added with attachments error");
                                        }
                                        else
                                        {
                                            // A ref parameter cannot be used inside a lambda, so
                                            // its value is copied to a local first. Invoke waits
                                            // for the lambda to run, so the copy is current when
                                            // it is shown.
                                            int tmpWithoutAttachmentsItemsNum = WithoutAttachmentsItemsNum;
                                            CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                            {
                                                // Example: 30 items handled out of 120 gives 55 + 30
                                                // * 45 / 120 = 66.
                                                Progress.Counter = 55 + (WithAttachmentNum + NoAttachmentCount + tmpWithoutAttachmentsItemsNum) * 45 / list.Count;
                                                if (IsPermissionErrorOcured == false)
                                                {
                                                    Progress.SyncMessage = WithAttachmentNum + NoAttachmentCount + " of " + list.Count + " processed, " + tmpWithoutAttachmentsItemsNum + " items were added with attachments error";
                                                }
                                                else
                                                {
                                                    Progress.SyncMessage = "Can't find user or group at the server. Not all permissions were transfered." + Environment.NewLine + (WithAttachmentNum + NoAttachmentCount) + " of " + list.Count + " processed, " + tmpWithoutAttachmentsItemsNum + " items were added with attachments error";
                                                }
                                            }));
                                        }
                                        ErrorsTimeAttachments = System.DateTime.Now;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (ex.Message.Contains("Thread was being aborted."))
                                    {
                                        if (IsConsoleMode)
                                        {
                                            Console.WriteLine("You have canceled data transer. Some information may be added incorrectly.");
                                        }
                                        else
                                        {
                                            CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                            {
                                                Progress.SyncMessage = "You have canceled data transer. Some information may be added incorrectly.";
                                            }));
                                        }
                                    }
                                    else
                                    {
                                        LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "It was impossible to attach files to the Item N '" + (ListItemIDToInputItemIDDictionary[ListItemID] + 1) + "' ID '" + ListItemID + "' . Error message: '" + ex.Message + "'");
                                        // A failure outside the per-file catch, such as during the
                                        // deletions or the fresh read, counts as an attachment
                                        // error for the whole item.
                                        WithoutAttachmentsItemsNum++;
                                        if (AttachmentsErrors.ErrorsMessages.IndexOf(ex.Message) < 0)
                                        {
                                            AttachmentsErrors.ErrorsMessages.Add(ex.Message);
                                            AttachmentsErrors.ErrorsCount.Add(0);
                                            AttachmentsErrors.IsErrorsLogsDisabled.Add(false);
                                        }
                                        AttachmentsErrors.ErrorsCount[AttachmentsErrors.ErrorsMessages.IndexOf(ex.Message)]++;
                                        if (AttachmentsErrors.ErrorsCount[AttachmentsErrors.ErrorsMessages.IndexOf(ex.Message)] < 50 && AttachmentsErrors.IsErrorsLogsDisabled[AttachmentsErrors.ErrorsMessages.IndexOf(ex.Message)] == false)
                                        {
                                            if (IsConsoleMode)
                                            {
                                                System.Console.WriteLine("It was impossible to attach files to the Item N " + (ListItemIDToInputItemIDDictionary[ListItemID] + 1) + ". Error message: '" + ex.Message + "'");
                                                SharedErrors++;
                                            }
                                            else
                                            {
                                                Progress.ShareErrors.Add(new ShareErrorsResult(ListItemIDToInputItemIDDictionary[ListItemID] + 1, "It was impossible to attach files. Error message: '" + ex.Message + "'"));
                                                CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                                {
                                                    Progress.SyncMessage = "It was impossible to attach files. Error message: '" + ex.Message + "'";
                                                }));
                                            }
                                        }
                                        else
                                        {
                                            if (AttachmentsErrors.IsErrorsLogsDisabled[AttachmentsErrors.ErrorsMessages.IndexOf(ex.Message)] == false)
                                            {
                                                AttachmentsErrors.IsErrorsLogsDisabled[AttachmentsErrors.ErrorsMessages.IndexOf(ex.Message)] = true;
                                                if (IsConsoleMode)
                                                {
                                                    System.Console.WriteLine("There are too many errors like \"It was impossible to attach File . Error message: '" + ex.Message + "'\". It's useless to write them anymore");
                                                    SharedErrors++;
                                                }
                                                else
                                                {
                                                    Progress.ShareErrors.Add(new ShareErrorsResult(-1, "There are too many errors like \"It was impossible to attach File . Error message: '" + ex.Message + "'\". It's useless to write them anymore"));
                                                    CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                                    {
                                                        Progress.SyncMessage = "There are too many errors like \"It was impossible to attach File . Error message: '" + ex.Message + "'\". It's useless to write them anymore";
                                                    }));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            lkl++;
                            if (IsConsoleMode == false)
                            {
                                // The bar reaches 100 here only when every input item produced a
                                // result element. Example: 40 elements for 80 input items end at
                                // 55 + 40 * 45 / 80 = 77, and the final step sets 100 anyway.
                                Progress.Counter = 55 + lkl * 45 / list.Count;
                                CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                {
                                    Progress.SyncMessage = "Adding Attachments";
                                }));
                            }
                        }
                        if (IsConsoleMode)
                        {
                            Console.WriteLine(WithAttachmentNum + " items were added with attachments, " + NoAttachmentCount + " items has no attachments and " + WithoutAttachmentsItemsNum + " items were added with attachment error");
                        }
                        else
                        {
                            // The ref counter is copied for the lambda, as above.
                            int tmpWithoutAttachmentsItemsNum = WithoutAttachmentsItemsNum;
                            CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                            {
                                if (IsPermissionErrorOcured == false)
                                {
                                    Progress.SyncMessage = WithAttachmentNum + " items were added with attachments, " + NoAttachmentCount + " items has no attachments and " + tmpWithoutAttachmentsItemsNum + " items were added with attachment error";
                                }
                                else
                                {
                                    Progress.SyncMessage = "Can't find user or group at the server. Not all permissions were transfered." + Environment.NewLine + WithAttachmentNum + " items were added with attachments, " + NoAttachmentCount + " items has no attachments and " + tmpWithoutAttachmentsItemsNum + " items were added with attachment error";
                                }
                            }));
                        }
                        if (WithoutAttachmentsItemsNum == 0)
                        {
                            LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "Attachments successfully added in " + (System.DateTime.Now - LastActionTime).TotalSeconds.ToString("0.##") + " seconds");
                        }
                        else
                        {
                            LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "Attachments added with error in " + (System.DateTime.Now - LastActionTime).TotalSeconds.ToString("0.##") + " seconds");
                        }

                        #endregion

                        #region Working with workflows

                        // Event firing is turned back on before workflows start, so every earlier
                        // write ran with it off.
                        EventHandler.EnableEventFiring();

                        // Workflows run only when the settings do not skip them, and only for
                        // results whose text is empty or a number.
                        if (CurrentInfo.IsWorkflowsShouldBeSkipped == false)
                        {
                            // Workflow errors have their own throttle, separate from those of the
                            // earlier phases.
                            Errors WorkflowsErrors = new Errors();
                            if (IsConsoleMode)
                            {
                                Console.WriteLine("Starting workflows. Please wait...");
                            }
                            else
                            {
                                CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                {
                                    Progress.SyncMessage = "Starting workflows. Please wait...";
                                }));
                            }
                            LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "Starting workflows");
                            // The items are read again, so the positions from
                            // ListItemIDToPositionDictionary index into the list as it stands
                            // after the attachments.
                            OrigCollection = OrigList.GetItems(OrigQuery);
                            foreach (var item in xe.Nodes())
                            {
                                XElement xe1 = (XElement)item;
                                HasNoErrors = true;
                                try
                                {
                                    if (xe1.Value != "")
                                    {
                                        int.Parse(xe1.Value);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (!ex.Message.Contains("Thread was being aborted."))
                                    {
                                        HasNoErrors = false;
                                    }
                                }
                                if (HasNoErrors)
                                {
                                    int ListItemID = int.Parse(xe1.Attribute("ID").Value);
                                    try
                                    {
                                        // An association starts on new items when it auto-starts
                                        // on create, and on updated items when it auto-starts on
                                        // change, each time with its own association data. IDs at
                                        // or above OrigCount are the new items. A failure ends the
                                        // loop for that item, so later associations are not tried
                                        // on it.
                                        for (int i = 0; i < AssociationsCollection.Count; i++)
                                        {
                                            if (ListItemID >= OrigCount && AssociationsCollection[i].AutoStartCreate)
                                            {
                                                NetWorkflowManager.StartWorkflow(OrigCollection[ListItemIDToPositionDictionary[ListItemID]], AssociationsCollection[i], AssociationsCollection[i].AssociationData, true);
                                            }
                                            else if (ListItemID < OrigCount && AssociationsCollection[i].AutoStartChange)
                                            {
                                                NetWorkflowManager.StartWorkflow(OrigCollection[ListItemIDToPositionDictionary[ListItemID]], AssociationsCollection[i], AssociationsCollection[i].AssociationData, true);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        if (!ex.Message.Contains("Thread was being aborted."))
                                        {
                                            LogSystem.LogSystemObject.WriteLogMessage(System.DateTime.Now.ToShortDateString() + "\t" + System.DateTime.Now.ToLongTimeString() + "\t" + "It was impossible to start workflow on the Item N '" + (ListItemIDToInputItemIDDictionary[ListItemID] + 1) + "' ID '" + ListItemID + "' . Error message: '" + ex.Message + "'");
                                            if (WorkflowsErrors.ErrorsMessages.IndexOf(ex.Message) < 0)
                                            {
                                                WorkflowsErrors.ErrorsMessages.Add(ex.Message);
                                                WorkflowsErrors.ErrorsCount.Add(0);
                                                WorkflowsErrors.IsErrorsLogsDisabled.Add(false);
                                            }
                                            WorkflowsErrors.ErrorsCount[WorkflowsErrors.ErrorsMessages.IndexOf(ex.Message)]++;
                                            if (WorkflowsErrors.ErrorsCount[WorkflowsErrors.ErrorsMessages.IndexOf(ex.Message)] < 50 && WorkflowsErrors.IsErrorsLogsDisabled[WorkflowsErrors.ErrorsMessages.IndexOf(ex.Message)] == false)
                                            {
                                                if (IsConsoleMode)
                                                {
                                                    System.Console.WriteLine("It was impossible to start workflow on the Item N " + (ListItemIDToInputItemIDDictionary[ListItemID] + 1) + ". Error message: '" + ex.Message + "'");
                                                    SharedErrors++;
                                                }
                                                else
                                                {
                                                    Progress.ShareErrors.Add(new ShareErrorsResult(ListItemIDToInputItemIDDictionary[ListItemID] + 1, "It was impossible to start workflow. Error message: '" + ex.Message + "'"));
                                                    CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                                    {
                                                        Progress.SyncMessage = "It was impossible to start workflow. Error message: '" + ex.Message + "'";
                                                    }));
                                                }
                                            }
                                            else
                                            {
                                                if (WorkflowsErrors.IsErrorsLogsDisabled[WorkflowsErrors.ErrorsMessages.IndexOf(ex.Message)] == false)
                                                {
                                                    WorkflowsErrors.IsErrorsLogsDisabled[WorkflowsErrors.ErrorsMessages.IndexOf(ex.Message)] = true;
                                                    if (IsConsoleMode)
                                                    {
                                                        System.Console.WriteLine("There are too many errors like \"It was impossible to start workflow. Error message: '" + ex.Message + "'\". It's useless to write them anymore");
                                                        SharedErrors++;
                                                    }
                                                    else
                                                    {
                                                        // Unlike the other phases, this "too many errors"
                                                        // notice carries the item number rather than -1.
                                                        Progress.ShareErrors.Add(new ShareErrorsResult(ListItemIDToInputItemIDDictionary[ListItemID] + 1, "There are too many errors like \"It was impossible to start workflow. Error message: '" + ex.Message + "'\". It's useless to write them anymore"));
                                                        CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                                        {
                                                            Progress.SyncMessage = "There are too many errors like \"It was impossible to start workflow. Error message: '" + ex.Message + "'\". It's useless to write them anymore";
                                                        }));
                                                    }
                                                }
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
                                                CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                                {
                                                    Progress.SyncMessage = "You have canceled data transer. Some information may be added incorrectly.";
                                                }));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                        // Unsafe updates are turned off only here, at the end of the sending
                        // branch, and the using blocks close the web in every case.
                        SWeb.AllowUnsafeUpdates = false;
                        if (IsConsoleMode)
                        {
                            // The console summary counts items with attachment errors as added.
                            // Example: TotalItems 100, SuccessItemsNum 90 and
                            // WithoutAttachmentsItemsNum 5 print "95 of 100". The other 5 are
                            // reported as skipped when SharedErrors is 0, and as not added
                            // otherwise.
                            Console.WriteLine((SuccessItemsNum + WithoutAttachmentsItemsNum) + " of " + TotalItems + " items successfully added.");
                            if (WithoutAttachmentsItemsNum != 0)
                            {
                                Console.WriteLine(WithoutAttachmentsItemsNum + " items were added with an error while attaching a file.");
                            }
                            if (WithoutAttachmentsItemsNum + SuccessItemsNum != TotalItems)
                            {
                                if (SharedErrors == 0)
                                {
                                    Console.WriteLine((TotalItems - WithoutAttachmentsItemsNum - SuccessItemsNum) + " items were skipped (see log file for details).");
                                }
                                else
                                {
                                    Console.WriteLine((TotalItems - WithoutAttachmentsItemsNum - SuccessItemsNum) + " items were not added due to errors (see log file for details).");
                                }
                            }
                            // The log path is shown whenever not every item fully succeeded or a
                            // principal was missing. It is built from the application-data folder
                            // and the program name.
                            if (SuccessItemsNum != TotalItems || IsPermissionErrorOcured == true)
                            {
                                Console.WriteLine("View log File at: " + System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + ProgrammInfo.ProgrammName + "\\" + ProgrammInfo.ProgrammName + ".log");
                            }

                        }
                        else
                        {
                            // Both ref counters are copied so the lambda can read them.
                            int tmpWithoutAttachmentsItemsNum = WithoutAttachmentsItemsNum;
                            int tmpSuccessItemsNum = SuccessItemsNum;
                            CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                            {
                                Progress.Counter = 100;
                                if (IsPermissionErrorOcured == true)
                                {
                                    Progress.SyncMessage = "Can't find user or group at the server. Not all permissions were transfered." + Environment.NewLine + tmpSuccessItemsNum + " of " + list.Count + " items successfully added. " + tmpWithoutAttachmentsItemsNum + " items were added with an error while attaching a file.";
                                }
                                else
                                {
                                    Progress.SyncMessage = tmpSuccessItemsNum + " of " + list.Count + " items successfully added.";
                                }
                            }));
                            // The final counts are stored in these static DefaultProgress fields,
                            // then the bar is set to 100 and the finish message is shown.
                            DefaultProgress.SuccessItems = SuccessItemsNum;
                            DefaultProgress.WithoutAttachItems = WithoutAttachmentsItemsNum;
                            Progress.Counter = 100;
                            CurDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                            {
                                Progress.SyncMessage = "Transfering data has been finished";
                            }));
                        }
                    }
                }
            }
        }
    }
}
