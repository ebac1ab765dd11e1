/*
 * Builds, without sending it, a SharePoint client-object-model batch that copies prepared source
 * items into a target list. The method first reads the target list's fields and content types.
 * From them it works out, per content type, which fields identify an existing item, which must
 * hold unique values and which may be written, and it checks the requested column set against the
 * server. It then walks the source items and looks for a match among the already loaded target
 * items. For each item it queues an overwrite, a new item, a folder, a discussion or a reply
 * inside its own server-side exception scope. Skips and failures are counted, logged and reported
 * to the console or the progress dialog, and a cancel decision ends the walk with false.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Utilities;
using System.Windows;
using System.Windows.Controls;

using Microsoft.SharePoint;
using System.Windows.Forms.Integration;
using System.Windows.Threading;

namespace JaldaFen.ProceedureDialog
{
    public partial class CommonExchangeMethods
    {

        /// <summary>
        /// Returns true when every source item was handled and false when a failure led to
        /// cancelling. CurList.Fields, CurList.ContentTypes, CurList.DefaultDisplayFormUrl and
        /// listItems must already be loaded, because they are read directly. listItems must carry
        /// FileDirRef, ContentTypeId and the values of required and unique fields. Queued items and
        /// their scopes come back through InputListIdVSTargetListId and Scopes under the key
        /// InputIndexOffset + i, so a call with a larger offset adds new keys. SkippedItems counts
        /// only items skipped as existing; SkippedItemsCount counts every skip.
        /// </summary>
        private bool CC_BulkQuerryGeneration(InfoForShare CurrentInfo, Dispatcher CurDispatcher, DefaultProgress Progress, bool IsConsoleMode, bool IsErrorSkipMode, ref int SkippedItems, ref int SharedErrors, ClientContext clientContext, List CurList, ListItemCollection listItems, List<ListItemData> list, bool isDiscussionBoardTemplate, bool isReplyMode, ref bool IsAtLeastOneItemWillBeAdded, ref Dictionary<int, ExceptionHandlingScope> Scopes, ref Dictionary<int, SP_CCListItemWithId> InputListIdVSTargetListId, ref int SkippedItemsCount, int InputIndexOffset)
        {
            // Keyed by content-type id: FileDirRef plus every required field of that content type.
            // These key fields decide whether a source item matches a target item. They must not
            // be empty in the source, and an overwrite never clears them.
            Dictionary<string, List<string>> TargetHiddenFieldsFieldsByType = new Dictionary<string, List<string>>();
            // Keyed by field internal name: the text value of that field on each target item, in
            // listItems order, so index j here is item j in listItems. It holds FileDirRef and
            // every required field; null values are stored as empty strings.
            Dictionary<string, List<string>> TargetListUniqueFieldValues = new Dictionary<string, List<string>>();
            // Keyed by content-type id: the fields of that content type with EnforceUniqueValues
            // set. Every name placed here also gets an entry in TargetListUniqueFieldNaie, and the
            // uniqueness check relies on that.
            Dictionary<string, List<string>> CurrentListHiddenFieldsNaieToSet = new Dictionary<string, List<string>>();
            // Keyed by unique field internal name: the value of that field on each target item, in
            // listItems order, used to find collisions with a source value and to tell whether a
            // hit is the matched item itself.
            Dictionary<string, List<string>> TargetListUniqueFieldNaie = new Dictionary<string, List<string>>();
            // Keyed by content-type id: the writable fields (not hidden, not read-only, not
            // lookup, not ContentType) in content-type order. The write loops below take their
            // field names only from this list.
            Dictionary<string, List<string>> TargetHiddenFieldsFieldsToSetByType = new Dictionary<string, List<string>>();
            // Parallel to the write list: position k holds the CurList.Fields index of the name at
            // position k there. The overwrite clearing step and the currency check use it to reach
            // the list-level field object.
            Dictionary<string, List<int>> ListFieldsIndexesWriteOrderT = new Dictionary<string, List<int>>();
            // InternalNames and InternalNamesIndexes are parallel lists. Position p holds a list
            // field's internal name and that field's index in CurList.Fields. After FileDirRef is
            // moved to the front, positions no longer equal field indexes, so every lookup goes
            // through InternalNamesIndexes.
            List<string> InternalNames = new List<string>();
            List<int> InternalNamesIndexes = new List<int>();

            if (CurList.Fields.Count > 0)
            {
                for (int i = 0; i < CurList.Fields.Count; i++)
                {
                    InternalNames.Add(CurList.Fields[i].InternalName);
                    InternalNamesIndexes.Add(i);
                }
                // FileDirRef is removed from wherever it sits and reinserted at position 0, paired
                // with index 0. If the list has no FileDirRef field the name is still added, so a
                // name lookup for it always succeeds and resolves to field 0.
                if (InternalNames.IndexOf("FileDirRef") >= 0)
                {
                    InternalNamesIndexes.RemoveAt(InternalNames.IndexOf("FileDirRef"));
                    InternalNames.RemoveAt(InternalNames.IndexOf("FileDirRef"));
                }
                InternalNames.Insert(0, "FileDirRef");
                InternalNamesIndexes.Insert(0, 0);

                // One pass per content type. Each pass first creates empty per-type lists, so
                // every content type on the list has an entry even if none of its fields qualify.
                // A later lookup by a source item's content-type id throws KeyNotFoundException
                // for a type that is not in CurList.ContentTypes.
                for (int i = 0; i < CurList.ContentTypes.Count; i++)
                {
                    TargetHiddenFieldsFieldsByType.Add(CurList.ContentTypes[i].Id.ToString(), new List<string>());
                    CurrentListHiddenFieldsNaieToSet.Add(CurList.ContentTypes[i].Id.ToString(), new List<string>());
                    TargetHiddenFieldsFieldsToSetByType.Add(CurList.ContentTypes[i].Id.ToString(), new List<string>());
                    ListFieldsIndexesWriteOrderT.Add(CurList.ContentTypes[i].Id.ToString(), new List<int>());
                    // Each content type's fields are loaded and fetched with a separate
                    // ExecuteQuery round trip before their flags are read; reading them unloaded
                    // would throw. These are the only server calls in this method, and everything
                    // in the item loop is only queued.
                    clientContext.Load(CurList.ContentTypes[i].Fields);
                    clientContext.ExecuteQuery();
                    // The FileDirRef values of all target items are collected once, on the first
                    // content type, because the folder location always takes part in matching.
                    if (TargetListUniqueFieldValues.Keys.ToList().IndexOf("FileDirRef") < 0)
                    {
                        TargetListUniqueFieldValues.Add("FileDirRef", new List<string>());
                        for (int k = 0; k < listItems.Count; k++)
                        {
                            TargetListUniqueFieldValues["FileDirRef"].Add(listItems[k].FieldValues["FileDirRef"].ToString());
                        }
                    }
                    // FileDirRef is a key field for every content type, so a match always requires
                    // the same folder path.
                    TargetHiddenFieldsFieldsByType[CurList.ContentTypes[i].Id.ToString()].Add("FileDirRef");
                    for (int j = 0; j < CurList.ContentTypes[i].Fields.Count; j++)
                    {
                        // A field enters the write list only if it passes all four tests, so
                        // lookups and the ContentType field are never copied through the write
                        // loops.
                        if (!CurList.ContentTypes[i].Fields[j].Hidden && !CurList.ContentTypes[i].Fields[j].ReadOnlyField && CurList.ContentTypes[i].Fields[j].FieldTypeKind != FieldType.Lookup && CurList.ContentTypes[i].Fields[j].InternalName != "ContentType")
                        {
                            TargetHiddenFieldsFieldsToSetByType[CurList.ContentTypes[i].Id.ToString()].Add(CurList.ContentTypes[i].Fields[j].InternalName);
                            // Each writable content-type field is looked up by name among the
                            // list's fields. A name absent from InternalNames gives IndexOf -1,
                            // and the indexer then throws ArgumentOutOfRangeException, which
                            // nothing in this part of the method catches.
                            int tmpIndex = InternalNamesIndexes[InternalNames.IndexOf(CurList.ContentTypes[i].Fields[j].InternalName)];
                            ListFieldsIndexesWriteOrderT[CurList.ContentTypes[i].Id.ToString()].Add(tmpIndex);
                        }
                        // Required fields become key fields for this content type. Their target
                        // values are gathered only the first time the name is seen, because
                        // several content types can share a field.
                        if (CurList.ContentTypes[i].Fields[j].Required)
                        {
                            if (TargetListUniqueFieldValues.Keys.ToList().IndexOf(CurList.ContentTypes[i].Fields[j].InternalName) < 0)
                            {
                                TargetListUniqueFieldValues.Add(CurList.ContentTypes[i].Fields[j].InternalName, new List<string>());
                                for (int k = 0; k < listItems.Count; k++)
                                {
                                    TargetListUniqueFieldValues[CurList.ContentTypes[i].Fields[j].InternalName].Add((listItems[k][CurList.ContentTypes[i].Fields[j].InternalName] ?? "").ToString());
                                }
                            }
                            TargetHiddenFieldsFieldsByType[CurList.ContentTypes[i].Id.ToString()].Add(CurList.ContentTypes[i].Fields[j].InternalName);
                        }
                        // Unique fields are recorded per content type, while their target values
                        // are gathered once per field name across all content types.
                        if (CurList.ContentTypes[i].Fields[j].EnforceUniqueValues)
                        {
                            CurrentListHiddenFieldsNaieToSet[CurList.ContentTypes[i].Id.ToString()].Add(CurList.ContentTypes[i].Fields[j].InternalName);
                            if (TargetListUniqueFieldNaie.Keys.ToList().IndexOf(CurList.ContentTypes[i].Fields[j].InternalName) < 0)
                            {
                                TargetListUniqueFieldNaie.Add(CurList.ContentTypes[i].Fields[j].InternalName, new List<string>());
                                for (int k = 0; k < listItems.Count; k++)
                                {
                                    TargetListUniqueFieldNaie[CurList.ContentTypes[i].Fields[j].InternalName].Add((listItems[k][CurList.ContentTypes[i].Fields[j].InternalName] ?? "").ToString());
                                }
                            }
                        }
                    }
                }
            }
            // Checks that every requested column other than Attachments exists on the target list
            // and that its FieldTypeKind name equals the name of the expected type. The two are
            // compared as strings because they are values of different enum types. TargetColumns
            // and FieldTypes are read at the same index, so they must have the same length and
            // order.
            for (int i = 0; i < CurrentInfo.TargetColumns.Count; i++)
            {
                int CurTargetColumnVal = InternalNames.IndexOf(CurrentInfo.TargetColumns[i]);
                if (CurrentInfo.TargetColumns[i] != "Attachments")
                {
                    if ((CurTargetColumnVal < 0) || (CurList.Fields[InternalNamesIndexes[CurTargetColumnVal]].FieldTypeKind.ToString() != CurrentInfo.FieldTypes[i].ToString()))
                    {
                        // Before the exception leaves the method, the dialog's OK button is
                        // re-enabled on the UI thread through the dispatcher, since Progress
                        // belongs to that thread.
                        if (IsConsoleMode == false)
                        {
                            CurDispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                            {
                                Progress.btnOK.IsEnabled = true;
                            }));
                        }
                        throw new Exception("The field set from the List Associations page differs from the set retrived from the SharePoint server");
                    }
                }
            }
            // Derives the list's root URL from its display form URL. The loop strips everything up
            // to each '/' until only the last segment is left, then the original URL is cut just
            // before that segment. For "/sites/a/Lists/Tasks/DispForm.aspx" the loop leaves
            // "DispForm.aspx" and the result is "/sites/a/Lists/Tasks".
            string TargetListURL = CurList.DefaultDisplayFormUrl;
            while (TargetListURL.IndexOf('/') >= 0)
            {
                TargetListURL = TargetListURL.Substring(TargetListURL.IndexOf('/') + 1);
            }
            TargetListURL = CurList.DefaultDisplayFormUrl.Substring(0, CurList.DefaultDisplayFormUrl.IndexOf(TargetListURL) - 1);
            // Rewrites each source item's FileDirRef from a path relative to the list into a full
            // server-relative folder. With the example above, an empty value becomes
            // "/sites/a/Lists/Tasks" and "Sub/Inner" becomes "/sites/a/Lists/Tasks/Sub/Inner".
            // Only the first FileDirRef entry of each item is changed, and the caller's list is
            // changed in place.
            for (int j = 0; j < list.Count; j++)
            {
                for (int i = 0; i < list[j].ItemFieldsData.Count; i++)
                {
                    if (list[j].ItemFieldsData[i].FieldInternalName == "FileDirRef")
                    {
                        if (list[j].ItemFieldsData[i].FieldItem == "")
                        {
                            list[j].ItemFieldsData[i].FieldItem = TargetListURL;
                        }
                        else
                        {
                            list[j].ItemFieldsData[i].FieldItem = TargetListURL + "/" + list[j].ItemFieldsData[i].FieldItem;
                        }
                        break;
                    }
                }
            }

            // Per-call report state. tmpErrors groups messages by text so that each distinct text
            // is reported at most 49 times and then once as "too many". SkipWindowShowTime is set
            // only here, so the skipped-count status below appears for skips that happen more than
            // a second after the loop begins.
            Errors tmpErrors = new Errors();
            DateTime SkipWindowShowTime = DateTime.Now;
            // IsProcessMustBeCanceled ends the walk once the current item's scope is closed.
            // IsErrorMessageServeResult records that the skip-or-cancel choice has been made, so
            // later failures are skipped without asking again. The currency warning flag limits
            // that warning to one showing per call.
            bool IsProcessMustBeCanceled = false;
            bool IsErrorMessageServeResult = false;
            bool IsAnyCurrencyTypeWarningMessageShowsAlredy = false;

            // On a list that is not a discussion board every item is processed. On a discussion
            // board the method runs in two modes: without isReplyMode only top-level items are
            // queued, and with it only replies. Replies therefore find their parents already
            // stored in InputListIdVSTargetListId.
            for (int i = 0; i < list.Count; i++)
            {
                //if its discussion board, just parse fiels that was used and not process item if it generates by discussion or sreply mode
                if (!isDiscussionBoardTemplate || (!list[i].isReply && !isReplyMode) || (list[i].isReply && isReplyMode))
                {
                    // Each item gets its own server-side exception scope. Requests queued inside
                    // StartTry run on the server within that scope. The empty StartCatch below
                    // makes the server absorb a failure of this item instead of failing the whole
                    // batch, and the scope's state after execution shows whether this item failed.
                    ExceptionHandlingScope scope = new ExceptionHandlingScope(clientContext);
                    using (scope.StartScope())
                    {
                        using (scope.StartTry())
                        {
                            // Per-item flags. IsItemAlreadyExists and foundItemIndex describe a
                            // match among the loaded target items, and IsMustSkipItem marks a
                            // unique-value conflict. IsMustBreakCatch marks that the local catch
                            // has already handled and reported this item.
                            bool IsItemAlreadyExists = false;
                            bool IsMustBreakCatch = false;
                            bool IsMustSkipItem = false;
                            int foundItemIndex = -1;
                            // The first field entry of every source item must hold the
                            // ContentTypeId object in Item. Its string form is the key into all
                            // the per-content-type dictionaries built above.
                            ContentTypeId CurContetTypeId = (ContentTypeId)list[i].ItemFieldsData[0].Item;
                            // This C# try catches failures raised while the request is built on
                            // the client, such as an unreadable date, an empty required field, a
                            // missing parent reply or a duplicate dictionary key. Server errors
                            // only appear when the batch runs, and they go to the exception scope
                            // instead.
                            try
                            {
                                // The match search runs only for the Overwrite and Skip actions.
                                // The number of target items comes from the first collected value
                                // list, and each such list holds one value per listItems entry. An
                                // item matches when every key field it carries equals the target
                                // value and the content types are the same. The first match wins.
                                if (TargetListUniqueFieldValues.Count > 0)
                                {
                                    if (CurrentInfo.IfExistsAction == "Overwrite" || CurrentInfo.IfExistsAction == "Skip")
                                    {
                                        for (int j = 0; j < TargetListUniqueFieldValues.ElementAt(0).Value.Count; j++)
                                        {
                                            bool IsItemAlreadyExistsTmp = true;
                                            for (int k = 0; k < TargetHiddenFieldsFieldsByType[CurContetTypeId.ToString()].Count; k++)
                                            {
                                                // Key fields that the source item does not carry are
                                                // never compared, so they cannot prevent a match.
                                                for (int p = 0; p < list[i].ItemFieldsData.Count; p++)
                                                {
                                                    if (TargetHiddenFieldsFieldsByType[CurContetTypeId.ToString()][k] == list[i].ItemFieldsData[p].FieldInternalName)
                                                    {
                                                        // Multi-line text is compared by the text between
                                                        // the first "<div>" and the next "</div>" on each
                                                        // side, so "<div>Hello</div>" on one side equals
                                                        // "Hello" on the other. A value without both tags is
                                                        // compared whole.
                                                        if (list[i].ItemFieldsData[p].FieldType == SPFieldType.Note)
                                                        {
                                                            string SourceItemValue = TargetListUniqueFieldValues[TargetHiddenFieldsFieldsByType[CurContetTypeId.ToString()][k]][j];
                                                            if (SourceItemValue.IndexOf("<div>") >= 0 && SourceItemValue.IndexOf("</div>") >= 0)
                                                            {
                                                                SourceItemValue = SourceItemValue.Substring(SourceItemValue.IndexOf("<div>") + 5);
                                                                SourceItemValue = SourceItemValue.Substring(0, SourceItemValue.IndexOf("</div>"));
                                                            }
                                                            string DestinationItemValue = list[i].ItemFieldsData[p].FieldItem;
                                                            if (DestinationItemValue.IndexOf("<div>") >= 0 && DestinationItemValue.IndexOf("</div>") >= 0)
                                                            {
                                                                DestinationItemValue = DestinationItemValue.Substring(DestinationItemValue.IndexOf("<div>") + 5);
                                                                DestinationItemValue = DestinationItemValue.Substring(0, DestinationItemValue.IndexOf("</div>"));
                                                            }
                                                            if (SourceItemValue != DestinationItemValue)
                                                            {
                                                                IsItemAlreadyExistsTmp = false;
                                                                break;
                                                            }
                                                        }
                                                        else if (TargetListUniqueFieldValues[TargetHiddenFieldsFieldsByType[CurContetTypeId.ToString()][k]][j] != list[i].ItemFieldsData[p].FieldItem)
                                                        {
                                                            IsItemAlreadyExistsTmp = false;
                                                            break;
                                                        }
                                                    }
                                                }
                                                if (!IsItemAlreadyExistsTmp)
                                                {
                                                    break;
                                                }
                                            }
                                            // FileDirRef is a key field for every content type, so
                                            // the key-count test always passes. The content-type
                                            // test keeps an item from matching a target item of
                                            // another type that has the same key values.
                                            if (IsItemAlreadyExistsTmp && TargetHiddenFieldsFieldsByType[CurContetTypeId.ToString()].Count > 0 && listItems[j]["ContentTypeId"].ToString() == CurContetTypeId.ToString())
                                            {
                                                IsItemAlreadyExists = true;
                                                foundItemIndex = j;
                                                break;
                                            }
                                        }
                                    }
                                }
                                // An existing item under Skip is counted in both skip counters and
                                // nothing is written for it. Reports go through tmpErrors. The
                                // first occurrence raises the count to 1, and occurrences 1 to 49
                                // are printed or added to ShareErrors. The 50th switches to a
                                // single "too many" notice, and later ones are only counted.
                                // SharedErrors grows only in console mode.
                                if (IsItemAlreadyExists && CurrentInfo.IfExistsAction == "Skip")
                                {
                                    SkippedItems++;
                                    SkippedItemsCount++;

                                    LogSystem.LogSystemObject.WriteLogMessage("" + DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tItem N " + (i + 1) + " was skipped by user settings.");

                                    string tmpErrorsMessage = "Item was skipped by user settings.";
                                    if (tmpErrors.ErrorsMessages.IndexOf(tmpErrorsMessage) < 0)
                                    {
                                        tmpErrors.ErrorsMessages.Add(tmpErrorsMessage);
                                        tmpErrors.ErrorsCount.Add(0);
                                        tmpErrors.IsErrorsLogsDisabled.Add(false);
                                    }
                                    // The counter is found by message text, so identical texts
                                    // from different items share one count.
                                    tmpErrors.ErrorsCount[tmpErrors.ErrorsMessages.IndexOf(tmpErrorsMessage)] = tmpErrors.ErrorsCount[tmpErrors.ErrorsMessages.IndexOf(tmpErrorsMessage)] + 1;
                                    if (tmpErrors.ErrorsCount[tmpErrors.ErrorsMessages.IndexOf(tmpErrorsMessage)] < 50 && !tmpErrors.IsErrorsLogsDisabled[tmpErrors.ErrorsMessages.IndexOf(tmpErrorsMessage)])
                                    {
                                        if (IsConsoleMode)
                                        {
                                            Console.WriteLine("Item N " + (i + 1) + " was skipped by user settings.");
                                            SharedErrors++;
                                        }
                                        else
                                        {
                                            // In the dialog each report is stored in ShareErrors
                                            // with its one-based item number, and the status label
                                            // is updated through the dispatcher.
                                            Progress.ShareErrors.Add(new ShareErrorsResult((i + 1), "Item N " + (i + 1) + " was skipped by user settings."));
                                            CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                                            {
                                                Progress.StatusLbl.Content = "Item N " + (i + 1) + " was skipped by user settings.";
                                            });
                                        }
                                    }
                                    else if (!tmpErrors.IsErrorsLogsDisabled[tmpErrors.ErrorsMessages.IndexOf(tmpErrorsMessage)])
                                    {
                                        // Reporting for this text is switched off for the rest of
                                        // the call; later occurrences still raise its count.
                                        tmpErrors.IsErrorsLogsDisabled[tmpErrors.ErrorsMessages.IndexOf(tmpErrorsMessage)] = true;
                                        if (IsConsoleMode)
                                        {
                                            Console.WriteLine("There are too many errors like \"" + tmpErrorsMessage + "\". It's useless to write them anymore");
                                            SharedErrors++;
                                        }
                                        else
                                        {
                                            Progress.ShareErrors.Add(new ShareErrorsResult(-1, "There are too many errors like \"" + tmpErrorsMessage + "'\". It's useless to write them anymore"));
                                        }
                                    }
                                    // continue leaves the try block and both scope blocks through
                                    // their using statements. No item request is queued, and the
                                    // progress bar is not advanced for this item.
                                    continue;
                                }

                                // Checks the item's fields against target values that must stay
                                // unique. A field is tested when it has a value, or, under
                                // Overwrite, when it is not a key field. Fields without enforced
                                // uniqueness for this content type are passed over. A value not
                                // found in the target is accepted, and under Overwrite so is a
                                // value found only on the matched item itself. Any other hit sets
                                // IsMustSkipItem and stops the scan.
                                foreach (StringFieldItem SFI in list[i].ItemFieldsData)
                                {
                                    if ((!string.IsNullOrEmpty(SFI.FieldItem) && (SFI.FieldInternalName != "FileDirRef")) || (((CurrentInfo.IfExistsAction == "Overwrite") && (TargetHiddenFieldsFieldsByType[CurContetTypeId.ToString()].IndexOf(SFI.FieldInternalName) < 0))))
                                    {
                                        int CurrentListRequiredFieldsIndex = CurrentListHiddenFieldsNaieToSet[CurContetTypeId.ToString()].IndexOf(SFI.FieldInternalName);
                                        if (CurrentListRequiredFieldsIndex < 0)
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            // Worked example: target values ["A","B","A"], source
                                            // "A", Overwrite, foundItemIndex 0. The first hit is
                                            // index 0, which equals foundItemIndex, but a second
                                            // hit at index 2 exists, so the item is marked. With
                                            // foundItemIndex 1 the first hit at 0 differs and the
                                            // item is marked at once.
                                            int idtCurrentFieldsNameIndex = TargetListUniqueFieldNaie[SFI.FieldInternalName].IndexOf(SFI.FieldItem);
                                            if (idtCurrentFieldsNameIndex < 0 ||
                                                ((CurrentInfo.IfExistsAction == "Overwrite") &&
                                                 ((idtCurrentFieldsNameIndex == foundItemIndex) &&
                                                  (TargetListUniqueFieldNaie[SFI.FieldInternalName].IndexOf(SFI.FieldItem, idtCurrentFieldsNameIndex + 1) < 0)))
                                                )
                                            {
                                                continue;
                                            }
                                            IsMustSkipItem = true;
                                            break;
                                        }

                                    }
                                    else if (string.IsNullOrEmpty(SFI.FieldItem) && SFI.FieldInternalName != "FileDirRef" && TargetHiddenFieldsFieldsByType[CurContetTypeId.ToString()].IndexOf(SFI.FieldInternalName) >= 0)
                                    {
                                        throw new Exception("Required field '" + SFI.FieldInternalName + "' is empty");
                                    }
                                }

                                // For a new top-level discussion, the Title value becomes the
                                // subject passed to CreateNewDiscussion. If Title appears more
                                // than once the last one wins, and with no Title the subject is
                                // empty.
                                ListItem CurItem = null;
                                string tmpDiscussionTitlePart = "";

                                if (isDiscussionBoardTemplate && !isReplyMode)
                                {
                                    foreach (StringFieldItem SFI in list[i].ItemFieldsData)
                                    {
                                        if (SFI.FieldInternalName == "Title")
                                        {
                                            tmpDiscussionTitlePart = SFI.FieldItem;
                                        }
                                    }
                                }

                                if (IsItemAlreadyExists)
                                {
                                    // Overwrite reuses the matched target item. FieldsForClearence
                                    // starts with every writable list field of the content type
                                    // that is not a key field or Attachments. Each field that
                                    // receives a source value is removed from it, and the fields
                                    // that remain are reset to their defaults, so the target holds
                                    // only what the source supplies.
                                    if (CurrentInfo.IfExistsAction == "Overwrite")
                                    {
                                        CurItem = listItems[foundItemIndex];
                                        List<string> FieldsForClearence = new List<string>();

                                        for (int k = 0; k < TargetHiddenFieldsFieldsToSetByType[CurContetTypeId.ToString()].Count; k++)
                                        {
                                            int id = ListFieldsIndexesWriteOrderT[CurContetTypeId.ToString()][k];
                                            // The list-level flags of the field are tested here in
                                            // addition to the content-type flags used to build the
                                            // write list.
                                            if (!CurList.Fields[id].Hidden && !CurList.Fields[id].ReadOnlyField && CurList.Fields[id].InternalName != "ContentType" && TargetHiddenFieldsFieldsByType[CurContetTypeId.ToString()].IndexOf(CurList.Fields[id].InternalName) < 0 && CurList.Fields[id].InternalName != "Attachments")
                                            {
                                                FieldsForClearence.Add(CurList.Fields[id].InternalName);
                                            }
                                        }
                                        // A reply carries ThreadIndex as its fourth field entry.
                                        // It is copied only when that entry's name confirms it, so
                                        // items with another layout are left unchanged.
                                        if (isReplyMode)
                                        {
                                            if (list[i].ItemFieldsData[3].FieldInternalName == "ThreadIndex")
                                            {
                                                CurItem[list[i].ItemFieldsData[3].FieldInternalName] = list[i].ItemFieldsData[3].FieldItem;
                                            }
                                        }

                                        // Writes values in content-type field order. Attachments,
                                        // FileDirRef, FileLeafRef and empty values are never
                                        // written here, so an existing item keeps its folder and
                                        // name. A ContentTypeId entry is not written but still
                                        // counts as supplied for the clearing list.
                                        for (int k = 0; k < TargetHiddenFieldsFieldsToSetByType[CurContetTypeId.ToString()].Count; k++)
                                        {
                                            foreach (StringFieldItem SFI in list[i].ItemFieldsData)
                                            {
                                                if (TargetHiddenFieldsFieldsToSetByType[CurContetTypeId.ToString()][k] == SFI.FieldInternalName && SFI.FieldType != SPFieldType.Attachments && SFI.FieldInternalName != "FileDirRef" && SFI.FieldInternalName != "FileLeafRef" && !string.IsNullOrEmpty(SFI.FieldItem))
                                                {
                                                    if (SFI.FieldType != SPFieldType.ContentTypeId)
                                                    {
                                                        if (SFI.FieldType == SPFieldType.DateTime)
                                                        {
                                                            // DateTime.Parse uses the current culture and throws
                                                            // on text it cannot read, which sends this item to
                                                            // the catch below.
                                                            CurItem[SFI.FieldInternalName] = DateTime.Parse(SFI.FieldItem);
                                                        }
                                                        else if (SFI.FieldType == SPFieldType.User)
                                                        {
                                                            CurItem[SFI.FieldInternalName] = SFI.FieldItem;
                                                        }
                                                        else if (SFI.FieldType == SPFieldType.Text)
                                                        {
                                                            CurItem[SFI.FieldInternalName] = SFI.FieldItem;
                                                        }
                                                        else if (SFI.FieldType == SPFieldType.Note)
                                                        {
                                                            CurItem[SFI.FieldInternalName] = SFI.FieldItem;
                                                        }
                                                        else if (SFI.FieldType == SPFieldType.Currency || SFI.FieldType == SPFieldType.Number)
                                                        {
                                                            // Numbers are parsed with the current culture first.
                                                            // If that fails, a comma after the first character
                                                            // is turned into a dot and the parse is retried;
                                                            // otherwise dots are turned into commas. A value
                                                            // that fails every attempt is written as 0, because
                                                            // TryParse leaves 0 in its out value. For example,
                                                            // "abc" has no comma, is retried unchanged and is
                                                            // written as 0.
                                                            double DoubleField = 0.0;
                                                            if (!double.TryParse(SFI.FieldItem, out DoubleField))
                                                            {
                                                                if (SFI.FieldItem.IndexOf(',') > 0)
                                                                {
                                                                    double.TryParse(SFI.FieldItem.Replace(',', '.'), out DoubleField);
                                                                }
                                                                else
                                                                {
                                                                    double.TryParse(SFI.FieldItem.Replace('.', ','), out DoubleField);
                                                                }
                                                            }
                                                            CurItem[SFI.FieldInternalName] = DoubleField;
                                                            if (SFI.FieldType == SPFieldType.Currency)
                                                            {
                                                                // A currency locale of -1 means the source gave
                                                                // none. Otherwise the target field's locale is read
                                                                // from the list field found through the parallel
                                                                // write-order index. A difference is logged and
                                                                // shown once per call, and the value is still
                                                                // written unchanged.
                                                                if (SFI.CurrencyLocaleId != -1)
                                                                {
                                                                    string TargetContentTypeId = CurContetTypeId.ToString();
                                                                    int idtFullTargetHiddenFieldNameIndex = ListFieldsIndexesWriteOrderT[TargetContentTypeId][TargetHiddenFieldsFieldsToSetByType[TargetContentTypeId].IndexOf(SFI.FieldInternalName)];
                                                                    if ((((FieldCurrency)CurList.Fields[idtFullTargetHiddenFieldNameIndex]).CurrencyLocaleId != SFI.CurrencyLocaleId) && (!IsAnyCurrencyTypeWarningMessageShowsAlredy))
                                                                    {
                                                                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t[Warning] Currency type of Source List and Target List are different(Culture locales are different).");
                                                                        if (IsConsoleMode)
                                                                        {
                                                                            Console.WriteLine("[Warning] Currency type of Source List and Target List are different.");
                                                                        }
                                                                        else
                                                                        {
                                                                            // MessageBox.Show inside Dispatcher.Invoke holds
                                                                            // this method until the user closes the box, because
                                                                            // Invoke waits for the delegate to finish.
                                                                            CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                                                                            {
                                                                                MessageBox.Show("[Warning] Currency type of Source List and Target List are different.");
                                                                                Progress.btnOK.IsEnabled = true;
                                                                            });
                                                                        }
                                                                        IsAnyCurrencyTypeWarningMessageShowsAlredy = true;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Any other field type is handed to
                                                            // ParseAndSetFieldValue as text, and the client
                                                            // library does the conversion.
                                                            CurItem.ParseAndSetFieldValue(SFI.FieldInternalName, SFI.FieldItem);
                                                        }
                                                    }
                                                    FieldsForClearence.Remove(SFI.FieldInternalName);
                                                }
                                            }
                                        }
                                        // Fields left in the clearing list are set to the
                                        // DefaultValue of the matching list field, which
                                        // GetFieldByInternalName finds.
                                        for (int k = 0; k < FieldsForClearence.Count; k++)
                                        {
                                            CurItem[FieldsForClearence[k]] = GetFieldByInternalName(CurList.Fields, FieldsForClearence[k]).DefaultValue;
                                        }
                                        // Update only queues the change. Both output dictionaries
                                        // use the global key InputIndexOffset + i, and a key
                                        // already present makes Add throw, which sends the item to
                                        // the catch below. The existing item's Id is stored
                                        // because it is already known.
                                        CurItem.Update();

                                        Scopes.Add(InputIndexOffset + i, scope);
                                        InputListIdVSTargetListId.Add(InputIndexOffset + i, new SP_CCListItemWithId(CurItem, CurItem.Id));
                                        IsAtLeastOneItemWillBeAdded = true;
                                    }
                                    else if (CurrentInfo.IfExistsAction == "Try Add")
                                    {
                                        // Content-type ids are hierarchical strings, and a
                                        // folder-derived type starts with the folder id.
                                        // Discussion ids also start with the folder id, so they
                                        // are excluded here and created by the discussion calls.
                                        // Folders are added as folder objects, named by
                                        // FileLeafRef and placed in the FileDirRef path built
                                        // earlier.
                                        if (CurContetTypeId.ToString().StartsWith(Microsoft.SharePoint.SPBuiltInContentTypeId.Folder.ToString()) && !CurContetTypeId.ToString().StartsWith(Microsoft.SharePoint.SPBuiltInContentTypeId.Discussion.ToString()))
                                        {
                                            ListItemCreationInformation itemCreateInfo = new ListItemCreationInformation();
                                            itemCreateInfo.UnderlyingObjectType = FileSystemObjectType.Folder;
                                            for (int j = 0; j < list[i].ItemFieldsData.Count; j++)
                                            {
                                                if (list[i].ItemFieldsData[j].FieldInternalName == "FileLeafRef")
                                                {
                                                    itemCreateInfo.LeafName = list[i].ItemFieldsData[j].FieldItem;
                                                }
                                                else if (list[i].ItemFieldsData[j].FieldInternalName == "FileDirRef")
                                                {
                                                    itemCreateInfo.FolderUrl = list[i].ItemFieldsData[j].FieldItem;
                                                }
                                            }
                                            CurItem = CurList.AddItem(itemCreateInfo);
                                        }
                                        else
                                        {
                                            // A plain item is added in the FileDirRef folder under
                                            // the FileLeafRef name when one is given. Its first
                                            // field entry, the content type, is then set from the
                                            // stored object.
                                            if (!isDiscussionBoardTemplate)
                                            {
                                                ListItemCreationInformation itemCreateInfo = new ListItemCreationInformation();
                                                for (int j = 0; j < list[i].ItemFieldsData.Count; j++)
                                                {
                                                    if (list[i].ItemFieldsData[j].FieldInternalName == "FileLeafRef")
                                                    {
                                                        itemCreateInfo.LeafName = list[i].ItemFieldsData[j].FieldItem;
                                                    }
                                                    else if (list[i].ItemFieldsData[j].FieldInternalName == "FileDirRef")
                                                    {
                                                        itemCreateInfo.FolderUrl = list[i].ItemFieldsData[j].FieldItem;
                                                    }
                                                }
                                                CurItem = CurList.AddItem(itemCreateInfo);
                                                CurItem[list[i].ItemFieldsData[0].FieldInternalName] = list[i].ItemFieldsData[0].Item;
                                            }
                                            else
                                            {
                                                if (!isReplyMode)
                                                {
                                                    CurItem = Microsoft.SharePoint.Client.Utilities.Utility.CreateNewDiscussion(clientContext, CurList, tmpDiscussionTitlePart);
                                                }
                                                else
                                                {
                                                    // A reply is attached to its parent's queued item,
                                                    // found by ItemFieldsDataRelativeParentItemId among
                                                    // the keys already in InputListIdVSTargetListId. An
                                                    // unknown parent throws KeyNotFoundException, and
                                                    // the catch then skips the reply or cancels the run.
                                                    CurItem = Microsoft.SharePoint.Client.Utilities.Utility.CreateNewDiscussionReply(clientContext, InputListIdVSTargetListId[list[i].ItemFieldsDataRelativeParentItemId].Item);
                                                    if (list[i].ItemFieldsData[3].FieldInternalName == "ThreadIndex")
                                                    {
                                                        CurItem[list[i].ItemFieldsData[3].FieldInternalName] = list[i].ItemFieldsData[3].FieldItem;
                                                    }
                                                }
                                            }
                                        }
                                        // On a new item, a ContentTypeId value is set and queued
                                        // with an immediate Update. DateTime, User, Number and
                                        // Currency are written only when non-empty; empty ones
                                        // fall through to the final branch and reach
                                        // ParseAndSetFieldValue as an empty string. Text and Note
                                        // are written even when empty or null.
                                        for (int k = 0; k < TargetHiddenFieldsFieldsToSetByType[CurContetTypeId.ToString()].Count; k++)
                                        {
                                            foreach (StringFieldItem SFI in list[i].ItemFieldsData)
                                            {
                                                if (TargetHiddenFieldsFieldsToSetByType[CurContetTypeId.ToString()][k] == SFI.FieldInternalName && SFI.FieldType != SPFieldType.Attachments && SFI.FieldInternalName != "FileDirRef" && SFI.FieldInternalName != "FileLeafRef" && SFI.FieldType != SPFieldType.Attachments)
                                                {
                                                    if (SFI.FieldType == SPFieldType.ContentTypeId)
                                                    {
                                                        CurItem[SFI.FieldInternalName] = SFI.Item;
                                                        // This Update queues the content type change before
                                                        // the remaining values are set.
                                                        CurItem.Update();
                                                    }
                                                    else if (SFI.FieldType == SPFieldType.DateTime && SFI.FieldItem != "" && SFI.FieldItem != null)
                                                    {
                                                        CurItem[SFI.FieldInternalName] = DateTime.Parse(SFI.FieldItem);
                                                    }
                                                    else if (SFI.FieldType == SPFieldType.User && SFI.FieldItem != "" && SFI.FieldItem != null)
                                                    {
                                                        CurItem[SFI.FieldInternalName] = SFI.FieldItem;
                                                    }
                                                    else if (SFI.FieldType == SPFieldType.Text)
                                                    {
                                                        CurItem[SFI.FieldInternalName] = SFI.FieldItem;
                                                    }
                                                    else if (SFI.FieldType == SPFieldType.Note)
                                                    {
                                                        CurItem[SFI.FieldInternalName] = SFI.FieldItem;
                                                    }
                                                    else if ((SFI.FieldType == SPFieldType.Currency || SFI.FieldType == SPFieldType.Number) && SFI.FieldItem != "" && SFI.FieldItem != null)
                                                    {
                                                        double DoubleField = 0.0;
                                                        if (!double.TryParse(SFI.FieldItem, out DoubleField))
                                                        {
                                                            if (SFI.FieldItem.IndexOf(',') > 0)
                                                            {
                                                                double.TryParse(SFI.FieldItem.Replace(',', '.'), out DoubleField);
                                                            }
                                                            else
                                                            {
                                                                double.TryParse(SFI.FieldItem.Replace('.', ','), out DoubleField);
                                                            }
                                                        }
                                                        CurItem[SFI.FieldInternalName] = DoubleField;
                                                        if (SFI.FieldType == SPFieldType.Currency)
                                                        {
                                                            if (SFI.CurrencyLocaleId != -1)
                                                            {
                                                                string TargetContentTypeId = CurContetTypeId.ToString();
                                                                int idtFullTargetHiddenFieldNameIndex = ListFieldsIndexesWriteOrderT[TargetContentTypeId][TargetHiddenFieldsFieldsToSetByType[TargetContentTypeId].IndexOf(SFI.FieldInternalName)];
                                                                if ((((FieldCurrency)CurList.Fields[idtFullTargetHiddenFieldNameIndex]).CurrencyLocaleId != SFI.CurrencyLocaleId) && (!IsAnyCurrencyTypeWarningMessageShowsAlredy))
                                                                {
                                                                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t[Warning] Currency type of Source List and Target List are different(Culture locales are different).");
                                                                    if (IsConsoleMode)
                                                                    {
                                                                        Console.WriteLine("[Warning] Currency type of Source List and Target List are different.");
                                                                    }
                                                                    else
                                                                    {
                                                                        CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                                                                        {
                                                                            MessageBox.Show("[Warning] Currency type of Source List and Target List are different.");
                                                                            Progress.btnOK.IsEnabled = true;
                                                                        });
                                                                    }
                                                                    IsAnyCurrencyTypeWarningMessageShowsAlredy = true;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        CurItem.ParseAndSetFieldValue(SFI.FieldInternalName, SFI.FieldItem ?? "");
                                                    }
                                                }
                                            }
                                        }
                                        // New items are stored with Id -1, because a new item has
                                        // no Id until the batch is executed.
                                        CurItem.Update();
                                        Scopes.Add(InputIndexOffset + i, scope);
                                        InputListIdVSTargetListId.Add(InputIndexOffset + i, new SP_CCListItemWithId(CurItem, -1));
                                        IsAtLeastOneItemWillBeAdded = true;
                                    }
                                }
                                else
                                {
                                    // No match was found. The item is created as a folder, plain
                                    // item, discussion or reply in the same way as under Try Add
                                    // above, and its fields are written by the same rules.
                                    if (CurContetTypeId.ToString().StartsWith(Microsoft.SharePoint.SPBuiltInContentTypeId.Folder.ToString()) && !CurContetTypeId.ToString().StartsWith(Microsoft.SharePoint.SPBuiltInContentTypeId.Discussion.ToString()))
                                    {
                                        ListItemCreationInformation itemCreateInfo = new ListItemCreationInformation();
                                        itemCreateInfo.UnderlyingObjectType = FileSystemObjectType.Folder;
                                        for (int j = 0; j < list[i].ItemFieldsData.Count; j++)
                                        {
                                            if (list[i].ItemFieldsData[j].FieldInternalName == "FileLeafRef")
                                            {
                                                itemCreateInfo.LeafName = list[i].ItemFieldsData[j].FieldItem;
                                            }
                                            else if (list[i].ItemFieldsData[j].FieldInternalName == "FileDirRef")
                                            {
                                                itemCreateInfo.FolderUrl = list[i].ItemFieldsData[j].FieldItem;
                                            }
                                        }
                                        CurItem = CurList.AddItem(itemCreateInfo);
                                    }
                                    else
                                    {
                                        if (!isDiscussionBoardTemplate)
                                        {
                                            ListItemCreationInformation itemCreateInfo = new ListItemCreationInformation();
                                            for (int j = 0; j < list[i].ItemFieldsData.Count; j++)
                                            {
                                                if (list[i].ItemFieldsData[j].FieldInternalName == "FileLeafRef")
                                                {
                                                    itemCreateInfo.LeafName = list[i].ItemFieldsData[j].FieldItem;
                                                }
                                                else if (list[i].ItemFieldsData[j].FieldInternalName == "FileDirRef")
                                                {
                                                    itemCreateInfo.FolderUrl = list[i].ItemFieldsData[j].FieldItem;
                                                }
                                            }
                                            CurItem = CurList.AddItem(itemCreateInfo);
                                            CurItem[list[i].ItemFieldsData[0].FieldInternalName] = list[i].ItemFieldsData[0].Item;
                                        }
                                        else
                                        {
                                            if (!isReplyMode)
                                            {
                                                CurItem = Microsoft.SharePoint.Client.Utilities.Utility.CreateNewDiscussion(clientContext, CurList, tmpDiscussionTitlePart);
                                            }
                                            else
                                            {
                                                CurItem = Microsoft.SharePoint.Client.Utilities.Utility.CreateNewDiscussionReply(clientContext, InputListIdVSTargetListId[list[i].ItemFieldsDataRelativeParentItemId].Item);
                                                if (list[i].ItemFieldsData[3].FieldInternalName == "ThreadIndex")
                                                {
                                                    CurItem[list[i].ItemFieldsData[3].FieldInternalName] = list[i].ItemFieldsData[3].FieldItem;
                                                }
                                            }
                                        }
                                    }
                                    for (int k = 0; k < TargetHiddenFieldsFieldsToSetByType[CurContetTypeId.ToString()].Count; k++)
                                    {
                                        foreach (StringFieldItem SFI in list[i].ItemFieldsData)
                                        {
                                            if (TargetHiddenFieldsFieldsToSetByType[CurContetTypeId.ToString()][k] == SFI.FieldInternalName && SFI.FieldType != SPFieldType.Attachments && SFI.FieldInternalName != "FileDirRef" && SFI.FieldInternalName != "FileLeafRef")
                                            {
                                                if (SFI.FieldType == SPFieldType.ContentTypeId)
                                                {
                                                    CurItem[SFI.FieldInternalName] = SFI.Item;
                                                    CurItem.Update();
                                                }
                                                else if (SFI.FieldType == SPFieldType.DateTime && SFI.FieldItem != "" && SFI.FieldItem != null)
                                                {
                                                    CurItem[SFI.FieldInternalName] = DateTime.Parse(SFI.FieldItem);
                                                }
                                                else if (SFI.FieldType == SPFieldType.User && SFI.FieldItem != "" && SFI.FieldItem != null)
                                                {
                                                    CurItem[SFI.FieldInternalName] = SFI.FieldItem;
                                                }
                                                else if (SFI.FieldType == SPFieldType.Text)
                                                {
                                                    CurItem[SFI.FieldInternalName] = SFI.FieldItem;
                                                }
                                                else if (SFI.FieldType == SPFieldType.Note)
                                                {
                                                    CurItem[SFI.FieldInternalName] = SFI.FieldItem;
                                                }
                                                else if ((SFI.FieldType == SPFieldType.Currency || SFI.FieldType == SPFieldType.Number) && SFI.FieldItem != "" && SFI.FieldItem != null)
                                                {
                                                    double DoubleField = 0.0;
                                                    if (!double.TryParse(SFI.FieldItem, out DoubleField))
                                                    {
                                                        if (SFI.FieldItem.IndexOf(',') > 0)
                                                        {
                                                            double.TryParse(SFI.FieldItem.Replace(',', '.'), out DoubleField);
                                                        }
                                                        else
                                                        {
                                                            double.TryParse(SFI.FieldItem.Replace('.', ','), out DoubleField);
                                                        }
                                                    }
                                                    CurItem[SFI.FieldInternalName] = DoubleField;
                                                    if (SFI.FieldType == SPFieldType.Currency)
                                                    {
                                                        if (SFI.CurrencyLocaleId != -1)
                                                        {
                                                            string TargetContentTypeId = CurContetTypeId.ToString();
                                                            int idtFullTargetHiddenFieldNameIndex = ListFieldsIndexesWriteOrderT[TargetContentTypeId][TargetHiddenFieldsFieldsToSetByType[TargetContentTypeId].IndexOf(SFI.FieldInternalName)];
                                                            if ((((FieldCurrency)CurList.Fields[idtFullTargetHiddenFieldNameIndex]).CurrencyLocaleId != SFI.CurrencyLocaleId) && (!IsAnyCurrencyTypeWarningMessageShowsAlredy))
                                                            {
                                                                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t[Warning] Currency type of Source List and Target List are different(Culture locales are different).");
                                                                if (IsConsoleMode)
                                                                {
                                                                    Console.WriteLine("[Warning] Currency type of Source List and Target List are different.");
                                                                }
                                                                else
                                                                {
                                                                    CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                                                                    {
                                                                        MessageBox.Show("[Warning] Currency type of Source List and Target List are different.");
                                                                        Progress.btnOK.IsEnabled = true;
                                                                    });
                                                                }
                                                                IsAnyCurrencyTypeWarningMessageShowsAlredy = true;
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    CurItem.ParseAndSetFieldValue(SFI.FieldInternalName, SFI.FieldItem ?? "");
                                                }
                                            }
                                        }
                                    }
                                    CurItem.Update();
                                    Scopes.Add(InputIndexOffset + i, scope);
                                    InputListIdVSTargetListId.Add(InputIndexOffset + i, new SP_CCListItemWithId(CurItem, -1));
                                    IsAtLeastOneItemWillBeAdded = true;
                                }
                                // The item and its role assignments are requested here so they are
                                // filled in when the batch runs; until then CurItem holds no
                                // server data.
                                clientContext.Load(CurItem);
                                clientContext.Load(CurItem, LI => LI.RoleAssignments);
                            }
                            catch (Exception ex)
                            {
                                // A failure whose message contains "Thread was being aborted." is
                                // neither reported nor counted. A real ThreadAbortException is
                                // raised again by the runtime at the end of the catch block.
                                if (!ex.Message.Contains("Thread was being aborted."))
                                {
                                    // The skip-or-cancel choice is made only on the first failure.
                                    // Console mode follows IsErrorSkipMode, and the dialog asks
                                    // the user with a Yes/No box. Choosing skip sets
                                    // IsErrorMessageServeResult so later failures are skipped
                                    // without a prompt; choosing cancel sets
                                    // IsProcessMustBeCanceled.
                                    if (!IsErrorMessageServeResult)
                                    {
                                        if (IsConsoleMode)
                                        {
                                            if (IsErrorSkipMode)
                                            {
                                                IsErrorMessageServeResult = true;
                                                LogSystem.LogSystemObject.WriteLogMessage("" + DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tIt was impossible to add Item N " + (i + 1) + " to the batch string. Error message: '" + ex.Message + "' Incorrect items will be skipped automatically.");
                                                Console.WriteLine("It is impossible to add some items to the querry. Incorrect items will be skipped automatically. View log File for more details");
                                                SharedErrors++;
                                            }
                                            else
                                            {
                                                LogSystem.LogSystemObject.WriteLogMessage("" + DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tIt was impossible to add Item N " + (i + 1) + " to the batch string. Error message: '" + ex.Message + "' User decided to cancel process.");
                                                Console.WriteLine("It is impossible to add some items to the querry. Process is canceled becouse of selected settings. View log File for more details");
                                                IsProcessMustBeCanceled = true;
                                            }
                                        }
                                        else
                                        {
                                            // Yes keeps the run going and skips every later
                                            // failing item without asking. No logs the error, adds
                                            // it to ShareErrors, posts a status message and
                                            // cancels.
                                            if (MessageBox.Show("It is impossible to add some items to the querry. You can skip those items or cancel process.\n Skip those items?", "Error", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                            {
                                                LogSystem.LogSystemObject.WriteLogMessage("" + DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tIt was impossible to add Item N " + (i + 1) + " to the batch string. Error message: '" + ex.Message + "' User decided to continue process and skip all incorrect items.");
                                                IsErrorMessageServeResult = true;
                                            }
                                            else
                                            {
                                                LogSystem.LogSystemObject.WriteLogMessage("" + DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tIt was impossible to add Item N " + (i + 1) + " to the batch string. Error message: '" + ex.Message + "' User decided to cancel process.");
                                                Progress.ShareErrors.Add(new ShareErrorsResult((i + 1), "It was impossible to add this listItem to the querry. Error message: '" + ex.Message + "' User decided to cancel process."));
                                                CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                                                {
                                                    Progress.StatusLbl.Content = "Ошибка добавления элемента. Процесс будет отменен.";
                                                });
                                                IsProcessMustBeCanceled = true;
                                            }
                                        }
                                    }

                                    // When the run continues, the failing item is counted in
                                    // SkippedItemsCount. IsMustBreakCatch keeps the
                                    // unique-conflict report below from counting it a second time.
                                    // Its message is grouped by exception text with the same
                                    // 49-then-one limit used for other reports.
                                    if (!IsProcessMustBeCanceled)
                                    {
                                        IsMustBreakCatch = true;
                                        SkippedItemsCount++;

                                        if (IsConsoleMode)
                                        {
                                            LogSystem.LogSystemObject.WriteLogMessage("" + DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tIt was impossible to add Item N " + (i + 1) + " to the batch string. Error message: '" + ex.Message + "'. The listItem was skipped");
                                        }
                                        else
                                        {
                                            LogSystem.LogSystemObject.WriteLogMessage("" + DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tIt was impossible to add Item N " + (i + 1) + " to the batch string. Error message: '" + ex.Message + "' User decided to skip this listItem.");
                                        }

                                        if (tmpErrors.ErrorsMessages.IndexOf(ex.Message) < 0)
                                        {
                                            tmpErrors.ErrorsMessages.Add(ex.Message);
                                            tmpErrors.ErrorsCount.Add(0);
                                            tmpErrors.IsErrorsLogsDisabled.Add(false);
                                        }
                                        tmpErrors.ErrorsCount[tmpErrors.ErrorsMessages.IndexOf(ex.Message)] = tmpErrors.ErrorsCount[tmpErrors.ErrorsMessages.IndexOf(ex.Message)] + 1;
                                        if (tmpErrors.ErrorsCount[tmpErrors.ErrorsMessages.IndexOf(ex.Message)] < 50 && !tmpErrors.IsErrorsLogsDisabled[tmpErrors.ErrorsMessages.IndexOf(ex.Message)])
                                        {
                                            if (IsConsoleMode)
                                            {
                                                Console.WriteLine("It was impossible to add Item N " + (i + 1) + " to the batch string. Error message: '" + ex.Message + "' User decided to skip this listItem.");
                                                SharedErrors++;
                                            }
                                            else
                                            {
                                                Progress.ShareErrors.Add(new ShareErrorsResult((i + 1), "It was impossible to add this listItem to the batch string. Error message: '" + ex.Message + "' User decided to skip this listItem."));

                                                CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                                                {
                                                    Progress.StatusLbl.Content = "It was impossible to add Item N " + (i + 1) + ". Error message: '" + ex.Message + "'";
                                                });
                                            }
                                        }
                                        else if (!tmpErrors.IsErrorsLogsDisabled[tmpErrors.ErrorsMessages.IndexOf(ex.Message)])
                                        {
                                            tmpErrors.IsErrorsLogsDisabled[tmpErrors.ErrorsMessages.IndexOf(ex.Message)] = true;
                                            if (IsConsoleMode)
                                            {
                                                Console.WriteLine("There are too many errors like \"It was impossible to add this listItem to the batch string. Error message: '" + ex.Message + "'.\". It's useless to write them anymore");
                                                SharedErrors++;
                                            }
                                            else
                                            {
                                                Progress.ShareErrors.Add(new ShareErrorsResult(-1, "There are too many errors like \"It was impossible to add this listItem to the batch string. Error message: '" + ex.Message + "'.\". It's useless to write them anymore"));

                                                CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                                                {
                                                    Progress.StatusLbl.Content = "There are too many errors like \"" + ex.Message + "\"";
                                                });
                                            }
                                        }

                                        // Once more than a second has passed since the loop began,
                                        // every skip shows the running skip count.
                                        if ((DateTime.Now - SkipWindowShowTime).TotalSeconds > 1)
                                        {
                                            if (IsConsoleMode)
                                            {
                                                Console.WriteLine(SkippedItemsCount + " items were skipped");
                                            }
                                            if (!IsConsoleMode)
                                            {
                                                // The count is copied into a local because a ref
                                                // parameter cannot be used inside an anonymous
                                                // method.
                                                int tmpSkippedItemsCount = SkippedItemsCount;
                                                CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate ()
                                                {
                                                    Progress.StatusLbl.Content = tmpSkippedItemsCount + " items were skipped";
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                            // A unique-value conflict is reported only if the catch did not handle
                            // this item and the run is not being cancelled. The test passes under
                            // Overwrite and Try Add. Under Skip it passes only when no match was
                            // found, because a matched item under Skip has already left through
                            // continue.
                            if (!IsMustBreakCatch && !IsProcessMustBeCanceled)
                            {
                                if (IsMustSkipItem)
                                {
                                    if ((CurrentInfo.IfExistsAction == "Skip" && !IsItemAlreadyExists) || ((CurrentInfo.IfExistsAction == "Overwrite") || (CurrentInfo.IfExistsAction == "Try Add")))
                                    {
                                        SkippedItemsCount++;

                                        LogSystem.LogSystemObject.WriteLogMessage("" + DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tUnable add listItem N " + i + ". One more field values, that must be unique already exists. Item skipped.");
                                        string tmpErrorsMessage = "Unable to add listItem. One more field values, that must be unique already exists. Item skipped.";
                                        if (tmpErrors.ErrorsMessages.IndexOf(tmpErrorsMessage) < 0)
                                        {
                                            tmpErrors.ErrorsMessages.Add(tmpErrorsMessage);
                                            tmpErrors.ErrorsCount.Add(0);
                                            tmpErrors.IsErrorsLogsDisabled.Add(false);
                                        }
                                        tmpErrors.ErrorsCount[tmpErrors.ErrorsMessages.IndexOf(tmpErrorsMessage)] = tmpErrors.ErrorsCount[tmpErrors.ErrorsMessages.IndexOf(tmpErrorsMessage)] + 1;
                                        if (tmpErrors.ErrorsCount[tmpErrors.ErrorsMessages.IndexOf(tmpErrorsMessage)] < 50 && !tmpErrors.IsErrorsLogsDisabled[tmpErrors.ErrorsMessages.IndexOf(tmpErrorsMessage)])
                                        {
                                            if (IsConsoleMode)
                                            {
                                                Console.WriteLine("Unable to add listItem N " + (i + 1) + ". One more field values, that must be unique already exists. Item skipped.");
                                                SharedErrors++;
                                            }
                                            else
                                            {
                                                Progress.ShareErrors.Add(new ShareErrorsResult((i + 1), "Unable add listItem. One more field values, that must be unique already exists. Item skipped."));
                                                CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                                                {
                                                    Progress.StatusLbl.Content = "Unable to add listItem N " + (i + 1) + ". Item skipped.";
                                                });
                                            }
                                        }
                                        else if (!tmpErrors.IsErrorsLogsDisabled[tmpErrors.ErrorsMessages.IndexOf(tmpErrorsMessage)])
                                        {
                                            tmpErrors.IsErrorsLogsDisabled[tmpErrors.ErrorsMessages.IndexOf(tmpErrorsMessage)] = true;
                                            if (IsConsoleMode)
                                            {
                                                Console.WriteLine("There are too many errors like \"" + tmpErrorsMessage + "\". It's useless to write them anymore");
                                                SharedErrors++;
                                            }
                                            else
                                            {
                                                Progress.ShareErrors.Add(new ShareErrorsResult(-1, "There are too many errors like \"" + tmpErrorsMessage + "'\". It's useless to write them anymore"));
                                            }
                                        }
                                    }
                                }
                            }
                            // The dialog's bar moves from 5 to 20 during this phase, using integer
                            // division. With 30 items, the tenth item gives 5 + 10 * 15 / 30 = 10,
                            // and the last gives 5 + 30 * 15 / 30 = 20.
                            if (!IsConsoleMode && !IsProcessMustBeCanceled)
                            {
                                Progress.Counter = 5 + ((i + 1) * 15 / list.Count);
                                CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate ()
                                {
                                    Progress.ProgressBar.Value = Progress.Counter;
                                });
                            }

                        }
                        // The empty catch makes a server error inside this item's try a recorded
                        // scope failure instead of an error for the whole batch.
                        using (scope.StartCatch())
                        {
                        }
                    }
                    // Cancelling returns false right after the current scope is closed, and items
                    // already queued stay pending on clientContext. Only the dialog gets a
                    // cancellation status.
                    if (IsProcessMustBeCanceled)
                    {
                        if (IsConsoleMode)
                        {
                            return false;
                        }
                        else
                        {
                            CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                            {
                                Progress.StatusLbl.Content = "Отмена процесса";
                            });
                            return false;
                        }
                    }
                }
            }
            // true means every item was queued, skipped or reported. This method sends none of the
            // queued requests.
            return true;
        }
    }
}
