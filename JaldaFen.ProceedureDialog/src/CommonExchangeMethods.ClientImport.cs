/*
 * Imports prepared list items into a list on a SharePoint site through the client object model. It
 * creates the list first when asked, then adds permissions and attachments to each item the server
 * accepted. The single method picks the site URL and credentials and opens both a ClientContext
 * and the ASMX Lists proxy. It rewrites user and content-type field values in the input to
 * target-site values, then hands the items to CC_BulkQuerryGeneration, which fills the Scopes and
 * FinalItems dictionaries through ref. Discussion boards get a second pass that places each reply
 * in its parent thread's folder. Once a request has been generated it is sent, each scope is
 * checked, and totals flow back through the ref counters and to the console or the DefaultProgress
 * UI.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using System.IO;
using System.Net;
using System.Xml;
using System.Windows.Resources;
using System.Threading;

using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Utilities;



using JaldaFen.ProceedureDialog.Web_Service;

namespace JaldaFen.ProceedureDialog
{
    public partial class CommonExchangeMethods
    {
        /// <summary>
        /// Runs the whole import on one ClientContext, so all queued requests share one connection
        /// and one ExecuteQuery batch state. The ref counters are only added to, never reset, so
        /// the caller's starting values carry over into the totals. TotalItems is only read. The
        /// list argument is changed in place: user fields are rewritten and content-type fields get
        /// a resolved Id. Permissions is read by the same index as list. LCT is read for the list
        /// type and, when a new list is requested, is used to create it. An exception other than a
        /// thread abort ends the method.
        /// </summary>
        public void CC_ImportDataToTargetSite(
            bool IsOneSiteMode, 
            InfoForShare CurrentInfo, 
            Dispatcher CurDispatcher, 
            DefaultProgress Progress, 
            bool IsConsoleMode, 
            bool IsErrorSkipMode, 
            ref int SkippedItems, 
            ref int SharedErrors, 
            bool IsFirstSiteHasGenericType, 
            bool IsSecondSiteHasGenericType,
            NetworkCredential CurrentFirstUserCredentials,
            NetworkCredential CurrentSecondUserCredentials,
            ref DateTime LastActionTime, 
            ref int AttachmentsErrorItemsNum, 
            ref int SuccessItemsNum, 
            ref int FailedItems, 
            ref int TotalItems,
            List<ListItemData> list,    
            List<List<Permission>> Permissions, ListCustomTemplate LCT)
        {
            // Every log line in this method starts with the same date, tab, time, tab prefix, so
            // the log can be split on tabs.
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tCC_ImportDataToTargetSite started");

            string SiteStr;
            bool SiteHasGenericType;
            NetworkCredential SiteCredentials;
            // Import operations and one-site mode always write to the first site; only the other
            // case writes to the second site. The URL, the generic-type flag and the credentials
            // are always taken from the same site, so they stay consistent.
            if (CurrentInfo.IsImportTypeOfOperation || IsOneSiteMode)
            {
                SiteStr = CurrentInfo.FirstSiteUrl;
                SiteHasGenericType = IsFirstSiteHasGenericType;
                SiteCredentials = CurrentFirstUserCredentials;
            }
            else
            {
                SiteStr = CurrentInfo.SecondSiteUrl;
                SiteHasGenericType = IsSecondSiteHasGenericType;
                SiteCredentials = CurrentSecondUserCredentials;
            }

            // The ASMX endpoint is built from the site URL, adding a slash only when one is
            // missing, so a URL with or without a trailing slash both end in
            // "/_vti_bin/lists.asmx". An empty site URL would throw here, since the last character
            // is read directly.
            string sURL = SiteStr[SiteStr.Length - 1] == '/' ? SiteStr : SiteStr + "/";
            sURL += @"_vti_bin/lists.asmx";
            
            // This web-service proxy is used only for reading, deleting and adding attachments
            // further down; everything else goes through the ClientContext.
            Lists MyListsService = new Lists();
            MyListsService.Url = sURL;
            MyListsService.Credentials = SiteCredentials;

            using (ClientContext ctx = new Microsoft.SharePoint.Client.ClientContext(SiteStr))
            {
                // On a generic-type site, plain network credentials are enough. Otherwise a claims
                // helper signs in with the same user name and password.
                if (SiteHasGenericType)
                {
                    ctx.Credentials = SiteCredentials;
                    ctx.ExecuteQuery();
                }
                else
                {
                    // The helper's cookie container is also handed to the ASMX proxy, so
                    // attachment calls use the same sign-in cookies as the client context.
                    MsOnlineClaims.MsOnlineClaimsHelper claimsHelper = new MsOnlineClaims.MsOnlineClaimsHelper(SiteStr, SiteCredentials.UserName, SiteCredentials.Password);
                    MyListsService.CookieContainer = claimsHelper.CookieContainer;

                    // The handler runs for every request this context sends, not just the next
                    // one, so it must be attached before the first ExecuteQuery.
                    ctx.ExecutingWebRequest += new EventHandler<WebRequestEventArgs>(claimsHelper.clientContext_ExecutingWebRequest);
                    ctx.Credentials = SiteCredentials;
                    ctx.ExecuteQuery();
                }
                
                
                #region List Creation
                // List creation runs before anything reads the list by title below; if it is
                // skipped, the target list must already exist, or GetByTitle fails at the next
                // ExecuteQuery.
                if (CurrentInfo.IsNewDestinationListShouldBeCreated)
                {
                    LastActionTime = DateTime.Now;
                    try
                    {
                        // Invoke on the dispatcher is synchronous, so an empty action blocks this
                        // worker until the UI thread has reached it at Normal priority, giving the
                        // UI a chance to catch up.
                        if (IsConsoleMode)
                            Console.WriteLine("Creating new List");
                        else
                            CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate { });
                        // The preserve-permissions flag is passed on, so the new list can receive
                        // the source permissions as it is made.
                        LCT.CreateList(ctx, CurrentInfo.TargetListName, CurrentInfo.IsPreservePermissions);
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tNew list has been created in " + (DateTime.Now - LastActionTime).TotalSeconds.ToString("0.##") + " seconds");
                        LastActionTime = DateTime.Now;
                        if (IsConsoleMode)
                            Console.WriteLine("New List has been created");
                        else
                            CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate { });
                    }
                    catch (Exception ex)
                    {
                        // A thread abort is recognised only by this message text; it is treated as
                        // the user cancelling, so it is neither logged as a failure nor rethrown.
                        if (!ex.Message.Contains("Thread was being aborted."))
                        {
                            // A missing user or group only means some permissions were lost. It is
                            // reported, but the import goes on with the list that was created.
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
                                    // An index of -1 in ShareErrorsResult is used throughout for
                                    // errors that belong to no single item.
                                    Progress.ShareErrors.Add(new ShareErrorsResult(-1, "Can't find user or group at the server. Not all permissions were transfered."));
                                    CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate { });
                                }
                            }
                            else
                            {
                                // Any other creation error is logged with its message, then
                                // reported through the console or the error list.
                                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tThere is an error occured while creating List. Error message: '" + ex.Message + "'");

                                if (IsConsoleMode)
                                {
                                    Console.WriteLine("There is an error occured while creating List. Error message: '" + ex.Message + "'");
                                    SharedErrors++;
                                }
                                else
                                {
                                    Progress.ShareErrors.Add(new ShareErrorsResult(-1, "There is an error occured while creating List. Error message: '" + ex.Message + "'"));

                                    CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate { });
                                }
                                // The new exception carries only a fixed text; the original
                                // message survives only in the log and the reported error.
                                throw new Exception("List creation problem");
                            }
                        }
                        else
                        {
                            // After a cancellation the method does not return here; it goes on to
                            // read the list by title.
                            if (IsConsoleMode)
                                Console.WriteLine("You have canceled data transer. Some information may be added incorrectly.");
                            else
                                CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate { });
                        }
                    } 
                }
                #endregion

                // The list is fetched by title, so the target list name must match the list's
                // title on the target site.
                List l = ctx.Web.Lists.GetByTitle(CurrentInfo.TargetListName);
                ctx.Load(l);
                ctx.ExecuteQuery();

                CamlQuery query = new CamlQuery();
                // RecursiveAll returns items inside folders too, such as discussion replies stored
                // in thread folders, not just those at the top level.
                query.ViewXml = "<View Scope='RecursiveAll'/>";
                ListItemCollection items = l.GetItems(query);

                // The items are loaded in one round trip. Fields and content types are then queued
                // together and sent in a second one.
                ctx.Load(items);
                ctx.ExecuteQuery();
                ctx.Load(l.Fields);

                // The content types must be loaded before the content-type loop below, which reads
                // l.ContentTypes and falls back to its first entry.
                ctx.Load(l.ContentTypes);

                ctx.ExecuteQuery();

                int ItemsCount = items.Count;
                bool IsClalbackQueryGenerated = false;
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tStarting generating query");

                LastActionTime = DateTime.Now;

                // Only discussion boards take the two-pass path further down: threads first, then
                // replies placed into their thread folders. A CSV file carries no list template.
                bool IsDiscussionBoard = LCT != null && LCT.ListType == (int)SPListTemplateType.DiscussionBoard;
                bool IsErrorHappend = false;

                // With an empty input the field rewriting is skipped, since list[0] gives the
                // field layout for every item.
                if (list.Count >0)
                {
                    bool IsUserSkipped = false;
                    
                        // Field positions are taken from the first item only, so every item must
                        // list its fields in the same order and with the same types; otherwise the
                        // wrong field is rewritten.
                        for (int currentField = 0; currentField < list[0].ItemFieldsData.Count; currentField++)
                        {
                            // User fields come in as names joined by ";#" and must be turned into
                            // target-site user IDs before items are written.
                            if (list[0].ItemFieldsData[currentField].FieldType == SPFieldType.User)
                            {
                                for (int currenListItem=0;currenListItem<list.Count;currenListItem++)
                                {
                                    // RemoveEmptyEntries drops empty pieces, so an empty value or
                                    // a doubled separator yields no lookup for that slot.
                                    var usersList = list[currenListItem].ItemFieldsData[currentField].FieldItem.Split(new[] { ";#" }, StringSplitOptions.RemoveEmptyEntries);
                                    // The value is cleared first and rebuilt only from users that
                                    // resolve. If none resolve, the field stays null.
                                    list[currenListItem].ItemFieldsData[currentField].FieldItem = null;
                                    for (int i = 0; i < usersList.Length; i++)
                                    {
                                        try
                                        {
                                            // EnsureUser resolves the name on the target site and
                                            // can add it to the site's users. Each name costs one
                                            // round trip to the server.
                                            Microsoft.SharePoint.Client.User usr = ctx.Web.EnsureUser(usersList[i]);
                                            ctx.Load(usr);
                                            ctx.ExecuteQuery();

                                            // Resolved users are appended as id;#name pairs. For
                                            // example, "alice;#bob" with IDs 7 and 9 becomes
                                            // "7;#alice;#9;#bob". If only bob resolves, it becomes
                                            // "9;#bob".
                                            if (list[currenListItem].ItemFieldsData[currentField].FieldItem == null)
                                                list[currenListItem].ItemFieldsData[currentField].FieldItem = usr.Id.ToString() + ";#" + usersList[i];
                                            else
                                                list[currenListItem].ItemFieldsData[currentField].FieldItem += ";#" + usr.Id.ToString() + ";#" + usersList[i];
                                        }
                                        catch
                                        {
                                            // A name that fails to resolve is dropped and logged,
                                            // and the remaining names in the same field are still
                                            // tried.
                                            IsUserSkipped = true;
                                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tCan't find user or group '" + usersList[i] + "'. User or group skipped.");     
                                        }
                                    }
                                }
                            }
                            else if (list[0].ItemFieldsData[currentField].FieldType == SPFieldType.ContentTypeId)
                            {
                                // Content-type values are turned into an Id object stored in Item,
                                // while the text in FieldItem is left as it was.
                                for (int currenListItem = 0; currenListItem < list.Count; currenListItem++)
                                {
                                    var ContId = GetContentType(list[currenListItem].ItemFieldsData[currentField].FieldItem, l.ContentTypes);
                                    // When no match comes back, the list's first content type is
                                    // used. This needs at least one content type on the list, or
                                    // indexing [0] fails.
                                    list[currenListItem].ItemFieldsData[currentField].Item = ContId ?? l.ContentTypes[0].Id;
                                }
                            }
                        }
                        // Missing users are reported once for the whole input, however many names
                        // were dropped; each name is in the log.
                        if (IsUserSkipped)
                        {
                            if (IsConsoleMode)
                            {
                                Console.WriteLine("Can't find user or group at the server. Some field may have incorrect values.");
                                SharedErrors++;
                            }
                            else
                            {
                                Progress.ShareErrors.Add(new ShareErrorsResult(-1, "Can't find user or group at the server. Some field may have incorrect values."));
                                CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate { });
                            }
                        }
                }

                // These dictionaries are keyed by the item's index in the input list, so skipped
                // items leave gaps and the loops below go over the keys.
                var Scopes = new Dictionary<int, ExceptionHandlingScope>();
                var FinalItems = new Dictionary<int, SP_CCListItemWithId>();
                int SkippedItemsCount = 0;

                // The first pass runs over the whole input with start index 0 and the reply flag
                // false. If the generator returns false, the method stops here with nothing sent
                // and no counters updated beyond what the generator changed.
                if (!CC_BulkQuerryGeneration(CurrentInfo, CurDispatcher, Progress, IsConsoleMode, IsErrorSkipMode, ref SkippedItems, ref SharedErrors, ctx, l, items, list, IsDiscussionBoard, false, ref IsClalbackQueryGenerated, ref Scopes, ref FinalItems, ref SkippedItemsCount, 0))
                    return;

                if (IsDiscussionBoard)
                {
                    // The second pass walks the input by index, so i is the same key the first
                    // pass used for that item.
                    for (int i = 0; i < list.Count; i++)
                    {
                        // Only replies get the second pass, one at a time, each wrapped in a
                        // one-item list.
                        if (list[i].isReply)
                        {
                            List<ListItemData> ListItem = new List<ListItemData>();
                            ListItem.Add(list[i]);

                            // The parent thread is looked up in FinalItems by the reply's parent
                            // index, so that parent must have been handled by the first pass, or
                            // the lookup throws. Because ExecuteQuery sends everything queued on
                            // ctx so far, this round trip also carries any requests still pending
                            // from the first pass.
                            ctx.Load(FinalItems[list[i].ItemFieldsDataRelativeParentItemId].Item);
                            ctx.ExecuteQuery();

                            CamlQuery ReplyQuery = new CamlQuery();
                            ReplyQuery.ViewXml = "<View/>";
                            // The query is limited to the parent thread's folder, taken from its
                            // FileRef, so the generator sees only the items already in that
                            // thread.
                            ReplyQuery.FolderServerRelativeUrl = FinalItems[list[i].ItemFieldsDataRelativeParentItemId].Item["FileRef"].ToString();
                            ctx.ExecuteQuery();
                            // The reply query is queued only after FolderServerRelativeUrl has
                            // been set, so the folder limit applies when it is sent.
                            ListItemCollection ReplyListItemCollection = l.GetItems(ReplyQuery);
                            ctx.Load(ReplyListItemCollection);
                            ctx.ExecuteQuery();

                            // Passing i as the start index keeps the reply's entries in Scopes and
                            // FinalItems under its own input index, next to the first-pass
                            // entries. A false result ends the method as in the first pass.
                            if (!CC_BulkQuerryGeneration(CurrentInfo, CurDispatcher, Progress, IsConsoleMode, IsErrorSkipMode, ref SkippedItems, ref SharedErrors, ctx, l, ReplyListItemCollection, ListItem, IsDiscussionBoard, true, ref IsClalbackQueryGenerated, ref Scopes, ref FinalItems, ref SkippedItemsCount, i))
                                return;
                        }
                    }
                }


                // The skipped-item total is printed only for discussion boards.
                if (IsDiscussionBoard && !IsErrorHappend)
                {
                    if (IsConsoleMode)
                        Console.WriteLine("Totally, " + SkippedItemsCount + " items were skipped");
                    else
                        CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate { });
                }


                // This logs how long request generation took, from the LastActionTime set before
                // the field rewriting.
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tRequest has been generated in " + (DateTime.Now - LastActionTime).TotalSeconds.ToString("0.##") + " seconds");
                LastActionTime = DateTime.Now;

                // All sending and post-processing below depends on the generator having set this
                // flag through ref; otherwise the method ends with only the rewriting done.
                if (IsClalbackQueryGenerated)
                {
                    if (IsConsoleMode)
                    {
                        Console.WriteLine("Request has been generated");
                        Console.WriteLine("Sending request to the sharepoint server...");
                    }
                    else
                        CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate { });

                    #region Bulk Request
                    // Sending is a single ExecuteQuery, which carries every create and update
                    // still queued on ctx. Per-item server errors are caught by their
                    // exception-handling scopes instead of failing the whole call.
                    try
                    {
                        // Reloading items only adds a read to the batch; the queued writes go with
                        // it in the same round trip.
                        ctx.Load(items);
                        ctx.ExecuteQuery();

                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tThe request was sent to the sharepoint server successfully in " + (DateTime.Now - LastActionTime).TotalSeconds.ToString("0.##") + " seconds");
                        LastActionTime = DateTime.Now;
                        if (IsConsoleMode)
                            Console.WriteLine("The request was sent to the sharepoint server successfully");
                        else
                            CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate { });

                    }
                    catch (Exception ex)
                    {
                        // Any failure of the bulk send other than a cancellation is logged and
                        // reported, then rethrown as "Processed error", ending the import before
                        // permissions and attachments. A cancellation is swallowed, and the
                        // per-item checks still run.
                        if (!ex.Message.Contains("Thread was being aborted."))
                        {
                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tThere is some error occured while sending request to the server. Error message: '" + ex.Message + "'");

                            if (IsConsoleMode)
                            {
                                Console.WriteLine("There is some error occured while sending request to the server. Information can be added incorrectly");
                                SharedErrors++;
                            }
                            else
                            {
                                Progress.ShareErrors.Add(new ShareErrorsResult(-1, "There is some error occured while sending request to the server. Error message: '" + ex.Message + "'"));

                                CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate { });
                            }

                            throw new Exception("Processed error");
                        }
                    }
                    #endregion

                    #region Setting up Permissions

                    // The bulk send counts as the first 40% of the UI progress bar; the per-item
                    // loop below fills the remaining 60.
                    if (!IsConsoleMode)
                    {
                        Progress.Counter = 40;
                        CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate { });
                    }
                    #endregion

                    #region Attachments
                    // Missing principals are only flagged while items are processed and are
                    // reported once after the loop.
                    bool HaveNoPermission = false;
                    // One throttling record holds permission, attachment and upload errors. Its
                    // three lists run in parallel by index: message text, occurrence count and a
                    // flag that stops further reports. The same message text from different stages
                    // shares one counter.
                    Errors AttachmentsErrors = new Errors();

                    // This holds the time of the last periodic status line, which is written at
                    // most once every three seconds.
                    DateTime LastTimerAction = DateTime.Now;
                    int NoAttachmentCount = 0;
                    int WithAttachmentNum = 0;

                    if (IsConsoleMode)
                        Console.WriteLine("Starting adding attachments. Please wait...");
                    else
                        CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate { });

                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tStarting adding attachments");

                    // This counts the scopes processed so far. It gives the position shown in
                    // messages and progress, which is not the same as the tempI key once items
                    // were skipped.
                    int IndexOfItemInList = 0;

                    // Going over Scopes' keys visits only items the generator queued, so skipped
                    // input items are never touched here.
                    foreach (int tempI in Scopes.Keys)
                    {
                        LastActionTime = DateTime.Now;
                        // A ServerErrorCode of -1 means the scope recorded no server error, so the
                        // item was created or updated.
                        if (Scopes[tempI].ServerErrorCode == -1)
                        {
                            // An ID of -1 marks an entry whose ID is not set yet; it is taken from
                            // the item the bulk request returned, because the ASMX attachment
                            // calls below need the numeric ID.
                            if (FinalItems[tempI].ID == -1)
                                FinalItems[tempI].ID = FinalItems[tempI].Item.Id;

                            #region Permissions
                            // Permissions are handled only when preserving is enabled. All their
                            // requests for one item are queued and then sent in one ExecuteQuery.
                            if (CurrentInfo.IsPreservePermissions)
                            {
                                try
                                {
                                    // Permissions is indexed by the same input index as list. An
                                    // item needs a non-empty saved set to get unique permissions.
                                    if ((Permissions != null) && (Permissions[tempI] != null) && (Permissions[tempI].Count > 0))
                                        {
                                            // BreakRoleInheritance(true, true) copies the
                                            // inherited assignments and clears unique permissions
                                            // on child objects. The copied assignments are removed
                                            // next, so only the saved set remains.
                                            FinalItems[tempI].Item.BreakRoleInheritance(true, true);

                                            // Index 0 is deleted until none remain, which relies
                                            // on each DeleteObject taking its assignment out of
                                            // the collection.
                                            while (FinalItems[tempI].Item.RoleAssignments.Count > 0)
                                            {
                                                FinalItems[tempI].Item.RoleAssignments[0].DeleteObject();
                                            }


                                            // Each saved member is looked up on the target site.
                                            // Only members that are found and have at least one
                                            // role get an assignment.
                                            for (int currentUser = 0; currentUser < Permissions[tempI].Count; currentUser++)
                                            {
                                                Microsoft.SharePoint.Client.Principal UserWithPermission;

                                                // A null principal means the member could not be
                                                // matched on the target site.
                                                UserWithPermission = SharePointHelper.MemberDefined(ctx, ctx.Web, Permissions[tempI][currentUser].MemberName);

                                                if ((UserWithPermission != null) && (Permissions[tempI][currentUser].RoleDefinitionBindingsTypes.Count > 0))
                                                {
                                                        // All roles of one member are gathered into one
                                                        // binding collection, so each member gets a single
                                                        // role assignment.
                                                        RoleDefinitionBindingCollection iRoleDefinition = new RoleDefinitionBindingCollection(ctx);

                                                        for (int RDBInd = 0; RDBInd < Permissions[tempI][currentUser].RoleDefinitionBindingsTypes.Count; RDBInd++)
                                                        {
                                                            
                                                            // Each stored role type is turned into RoleType by
                                                            // its name. A name that is not a RoleType member
                                                            // throws, and the catch below reports it as a
                                                            // permission error for this item.
                                                            iRoleDefinition.Add(ctx.Web.RoleDefinitions.GetByType((RoleType)Enum.Parse(typeof(RoleType), Permissions[tempI][currentUser].RoleDefinitionBindingsTypes[RDBInd].ToString())));
                                                        }
                                                        // The role assignment is queued here; it reaches the
                                                        // server with the ExecuteQuery after Update.
                                                        FinalItems[tempI].Item.RoleAssignments.Add(UserWithPermission, iRoleDefinition);
                                                }
                                                else
                                                {
                                                    // A missing member does not stop the other members
                                                    // of this item from being assigned; it is only
                                                    // logged and flagged.
                                                    HaveNoPermission = true;
                                                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tCan't find a user or group '" + Permissions[tempI][currentUser].MemberName + "' on the SharePoint server. Not all permissions were set correctly.");
                                                }
                                            }

                                            // Update is queued after all role changes, so the
                                            // whole permission change for this item goes in the
                                            // next round trip.
                                            FinalItems[tempI].Item.Update();
                                        }
                                        else if (Permissions != null)
                                        {

                                            // Items without saved permissions go back to
                                            // inheriting from the list. Otherwise they could keep
                                            // unique permissions they did not have at the source.
                                            // A CSV carries no permissions, so its items are left
                                            // as they are.
                                            FinalItems[tempI].Item.ResetRoleInheritance();

                                        }


                                    // When Permissions is null, nothing was queued in this block,
                                    // and this ExecuteQuery sends nothing for permissions.
                                    ctx.ExecuteQuery();
                                }
                                catch (Exception Ex)
                                {
                                    // Permission failures never stop the import; they only enter
                                    // the shared throttling record below.
                                    if (!Ex.Message.Contains("Thread was being aborted."))
                                    {
                                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tThere is an error occured while setting permissons. Error message: '" + Ex.Message + "'");
                                        // A new message text gets a fresh slot in all three
                                        // parallel lists at once, so the same index stays valid in
                                        // each of them.
                                        if (AttachmentsErrors.ErrorsMessages.IndexOf(Ex.Message) < 0)
                                        {
                                            AttachmentsErrors.ErrorsMessages.Add(Ex.Message);
                                            AttachmentsErrors.ErrorsCount.Add(0);
                                            AttachmentsErrors.IsErrorsLogsDisabled.Add(false);
                                        }

                                        // The count is raised before it is tested, so the first
                                        // occurrence is counted as 1.
                                        AttachmentsErrors.ErrorsCount[AttachmentsErrors.ErrorsMessages.IndexOf(Ex.Message)]++;

                                        // Occurrences 1 to 49 of a message are each reported. The
                                        // 50th fails this test and goes to the else branch. Every
                                        // occurrence is still written to the log above.
                                        if ((AttachmentsErrors.ErrorsCount[AttachmentsErrors.ErrorsMessages.IndexOf(Ex.Message)] < 50) && (!AttachmentsErrors.IsErrorsLogsDisabled[AttachmentsErrors.ErrorsMessages.IndexOf(Ex.Message)]))
                                        {

                                            if (IsConsoleMode)
                                            {
                                                Console.WriteLine("There is an error occured while setting permissons. Error message: '" + Ex.Message + "'");
                                                SharedErrors++;
                                            }
                                            else
                                            {
                                                Progress.ShareErrors.Add(new ShareErrorsResult(tempI, "There is an error occured while setting permissons. Error message: '" + Ex.Message + "'"));

                                                CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate { });
                                            }

                                        }
                                        else
                                        {
                                            // The "too many errors" notice is given once per
                                            // message text; after that the flag silences the
                                            // message for the rest of the run.
                                            if (!AttachmentsErrors.IsErrorsLogsDisabled[AttachmentsErrors.ErrorsMessages.IndexOf(Ex.Message)])
                                            {
                                                AttachmentsErrors.IsErrorsLogsDisabled[AttachmentsErrors.ErrorsMessages.IndexOf(Ex.Message)] = true;
                                                if (IsConsoleMode)
                                                {
                                                    Console.WriteLine("There are too many errors like \"There is an error occured while setting permissons. Error message: '" + Ex.Message + "'\". It's useless to write them anymore");
                                                    SharedErrors++;
                                                }
                                                else
                                                {
                                                    Progress.ShareErrors.Add(new ShareErrorsResult(-1, "There are too many errors like \"There is an error occured while setting permissons. Error message: '" + Ex.Message + "'\". It's useless to write them anymore"));

                                                    CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate { });
                                                }
                                            }
                                        }

                                    }
                                    else
                                    {
                                        // A cancellation here is only reported, and the loop goes
                                        // on to this item's attachments.
                                        if (IsConsoleMode)
                                            Console.WriteLine("You have canceled data transer. Some information may be added incorrectly.");
                                        else
                                            CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate { });
                                    }
                                }
                            }
                            #endregion

                            #region Attachments
                            try
                            {
                                bool IsThereAttachSuc = false;
                                bool IsThereError = false;

                                // The current attachments of the target item are read through the
                                // ASMX service by list name and item ID. This call or a delete
                                // that fails lands in the outer catch and marks the whole item as
                                // an attachment failure.
                                XmlNode node = MyListsService.GetAttachmentCollection(CurrentInfo.TargetListName, FinalItems[tempI].ID.ToString());

                                // Existing attachments are deleted before the source ones are
                                // added, so the item ends up with the source set and re-adding a
                                // file of the same name does not conflict with an old one.
                                foreach (XmlNode xmlDoc in node.ChildNodes)
                                {
                                    if (xmlDoc.ChildNodes.Count > 0)
                                    {
                                        foreach (XmlNode ChildNode in xmlDoc.ChildNodes)
                                        {
                                            // Where an entry has child nodes, each child's Value
                                            // is passed as the attachment to delete; otherwise the
                                            // entry's own Value is used.
                                            MyListsService.DeleteAttachment(CurrentInfo.TargetListName, FinalItems[tempI].ID.ToString(), ChildNode.Value);
                                        }
                                    }
                                    else
                                    {
                                        MyListsService.DeleteAttachment(CurrentInfo.TargetListName, FinalItems[tempI].ID.ToString(), xmlDoc.Value);
                                    }
                                }

                                // The source data is read by the same input index tempI.
                                foreach (StringFieldItem SFI in list[tempI].ItemFieldsData)
                                {

                                    // Only attachment fields with a non-null list are uploaded;
                                    // other fields were already written by the bulk request.
                                    if ((SFI.FieldType == Microsoft.SharePoint.SPFieldType.Attachments) && (SFI.Attachments != null))
                                        for (int j = 0; j < SFI.Attachments.Count; j++)
                                            try
                                            {
                                                // Each file is added in its own try, so one failed
                                                // upload does not stop the others on the same item.
                                                MyListsService.AddAttachment(CurrentInfo.TargetListName, FinalItems[tempI].ID.ToString(), SFI.Attachments[j].Name, SFI.Attachments[j].File);

                                                IsThereAttachSuc = true;
                                            }
                                            catch (Exception Ex)
                                            {
                                                // A failed file counts for the item only through
                                                // IsThereError; the item is still processed to the
                                                // end.
                                                if (!Ex.Message.Contains("Thread was being aborted."))
                                                {
                                                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tIt was impossible to attach File '" + SFI.Attachments[j].Name + "' to the Item N '" + (IndexOfItemInList + 1) + "' ID '" + FinalItems[tempI] + "' . Error message: '" + Ex.Message + "'");

                                                    // One failed file is enough to move the whole item
                                                    // from the success count to the attachment-error
                                                    // count.
                                                    IsThereError = true;

                                                    if (AttachmentsErrors.ErrorsMessages.IndexOf(Ex.Message) < 0)
                                                    {
                                                        AttachmentsErrors.ErrorsMessages.Add(Ex.Message);
                                                        AttachmentsErrors.ErrorsCount.Add(0);
                                                        AttachmentsErrors.IsErrorsLogsDisabled.Add(false);
                                                    }

                                                    AttachmentsErrors.ErrorsCount[AttachmentsErrors.ErrorsMessages.IndexOf(Ex.Message)]++;

                                                    // This uses the same 49-reports-then-one-notice
                                                    // throttling as permission errors, sharing its
                                                    // counters.
                                                    if ((AttachmentsErrors.ErrorsCount[AttachmentsErrors.ErrorsMessages.IndexOf(Ex.Message)] < 50) && (!AttachmentsErrors.IsErrorsLogsDisabled[AttachmentsErrors.ErrorsMessages.IndexOf(Ex.Message)]))
                                                    {

                                                        if (IsConsoleMode)
                                                        {
                                                            Console.WriteLine("It was impossible to attach File '" + SFI.Attachments[j].Name + "' to the Item N " + (IndexOfItemInList + 1) + ". Error message: '" + Ex.Message + "'");
                                                            SharedErrors++;
                                                        }
                                                        else
                                                        {
                                                            Progress.ShareErrors.Add(new ShareErrorsResult(IndexOfItemInList, "It was impossible to attach File '" + SFI.Attachments[j].Name + "'. Error message: '" + Ex.Message + "'"));

                                                            CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate { });
                                                        }

                                                    }
                                                    else
                                                    {
                                                        // Attachment failures and permission failures with
                                                        // the same message text stop each other's reports,
                                                        // since they share one slot.
                                                        if (!AttachmentsErrors.IsErrorsLogsDisabled[AttachmentsErrors.ErrorsMessages.IndexOf(Ex.Message)])
                                                        {
                                                            AttachmentsErrors.IsErrorsLogsDisabled[AttachmentsErrors.ErrorsMessages.IndexOf(Ex.Message)] = true;
                                                            if (IsConsoleMode)
                                                            {
                                                                Console.WriteLine("There are too many errors like \"It was impossible to attach File . Error message: '" + Ex.Message + "'\". It's useless to write them anymore");
                                                                SharedErrors++;
                                                            }
                                                            else
                                                            {
                                                                Progress.ShareErrors.Add(new ShareErrorsResult(-1, "There are too many errors like \"It was impossible to attach File . Error message: '" + Ex.Message + "'\". It's useless to write them anymore"));

                                                                CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate { });
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    if (IsConsoleMode)
                                                        Console.WriteLine("You have canceled data transer. Some information may be added incorrectly.");
                                                    else
                                                        CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate { });
                                                }

                                            }

                                }


                                // Each item lands in exactly one bucket. Any failed file sends it
                                // to AttachmentsErrorItemsNum. Otherwise it counts as a success,
                                // split into with-attachments when at least one file was added, or
                                // no-attachments. For example, three files with one failure counts
                                // only as an attachment error.
                                if (IsThereError)
                                    AttachmentsErrorItemsNum++;
                                else
                                {
                                    SuccessItemsNum++;
                                    if (IsThereAttachSuc)
                                    {
                                        WithAttachmentNum++;
                                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tAll attachments to Item N '" + (IndexOfItemInList + 1) + "' ID '" + FinalItems[tempI] + "' was added successfully in " + (DateTime.Now - LastActionTime).TotalSeconds.ToString("0.##") + " seconds");
                                    }
                                    else
                                    {
                                        NoAttachmentCount++;
                                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tItem N '" + (IndexOfItemInList + 1) + "' ID '" + FinalItems[tempI] + "' has no attachment.");
                                    }
                                }
                                
                            }
                            catch (Exception Ex)
                            {
                                // Reaching this catch means the existing attachments could not be
                                // read or cleared. The item is counted as an attachment error,
                                // even though its data was written.
                                if (!Ex.Message.Contains("Thread was being aborted."))
                                {
                                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tThere is an error occured while attaching files to the Item N '" + (IndexOfItemInList + 1) + "' ID '" + FinalItems[tempI] + "' . Error message: '" + Ex.Message + "'");

                                    // This catch is reached only when the inner per-file catch did
                                    // not apply, so an item is never counted twice here.
                                    AttachmentsErrorItemsNum++;

                                    if (AttachmentsErrors.ErrorsMessages.IndexOf(Ex.Message) < 0)
                                    {
                                        AttachmentsErrors.ErrorsMessages.Add(Ex.Message);
                                        AttachmentsErrors.ErrorsCount.Add(0);
                                        AttachmentsErrors.IsErrorsLogsDisabled.Add(false);
                                    }

                                    AttachmentsErrors.ErrorsCount[AttachmentsErrors.ErrorsMessages.IndexOf(Ex.Message)]++;

                                    // This uses the same throttling rule as above; the 50th repeat
                                    // of a message triggers the one-time notice.
                                    if ((AttachmentsErrors.ErrorsCount[AttachmentsErrors.ErrorsMessages.IndexOf(Ex.Message)] < 50) && (!AttachmentsErrors.IsErrorsLogsDisabled[AttachmentsErrors.ErrorsMessages.IndexOf(Ex.Message)]))
                                    {

                                        if (IsConsoleMode)
                                        {
                                            Console.WriteLine("There is an error occured while attaching files to the Item N " + (IndexOfItemInList + 1) + ". Error message: '" + Ex.Message + "'");
                                            SharedErrors++;
                                        }
                                        else
                                        {
                                            Progress.ShareErrors.Add(new ShareErrorsResult(IndexOfItemInList + 1, "There is an error occured while attaching files. Error message: '" + Ex.Message + "'"));

                                            CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate { });
                                        }

                                    }
                                    else
                                    {
                                        if (!AttachmentsErrors.IsErrorsLogsDisabled[AttachmentsErrors.ErrorsMessages.IndexOf(Ex.Message)])
                                        {
                                            AttachmentsErrors.IsErrorsLogsDisabled[AttachmentsErrors.ErrorsMessages.IndexOf(Ex.Message)] = true;
                                            if (IsConsoleMode)
                                            {
                                                Console.WriteLine("There are too many errors like \"There is an error occured while attaching File . Error message: '" + Ex.Message + "'\". It's useless to write them anymore");
                                                SharedErrors++;
                                            }
                                            else
                                            {
                                                Progress.ShareErrors.Add(new ShareErrorsResult(-1, "There are too many errors like \"There is an error occured while attaching File . Error message: '" + Ex.Message + "'\". It's useless to write them anymore"));

                                                CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate { });
                                            }
                                        }
                                    }

                                }
                                else
                                {
                                    if (IsConsoleMode)
                                        Console.WriteLine("You have canceled data transer. Some information may be added incorrectly.");
                                    else
                                        CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate { });
                                }
                            }
                            #endregion
                        }
                        else
                        {
                            // An item whose scope recorded a server error gets no permissions or
                            // attachments and counts only in FailedItems.
                            FailedItems++;
                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tIt was impossible to upload Item N '" + tempI + "' to the sharepoint server. Error message from sharepoint server: '" + Scopes[tempI].ErrorMessage + "' server error value: '" + Scopes[tempI].ServerErrorValue + "'");

                            // The server's error message is the throttling key, so one repeated
                            // server error across many items is reported at most 49 times plus one
                            // notice.
                            if (AttachmentsErrors.ErrorsMessages.IndexOf(Scopes[tempI].ErrorMessage) < 0)
                            {
                                AttachmentsErrors.ErrorsMessages.Add(Scopes[tempI].ErrorMessage);
                                AttachmentsErrors.ErrorsCount.Add(0);
                                AttachmentsErrors.IsErrorsLogsDisabled.Add(false);
                            }

                            AttachmentsErrors.ErrorsCount[AttachmentsErrors.ErrorsMessages.IndexOf(Scopes[tempI].ErrorMessage)]++;

                            // Console output uses the loop position, while the log line above uses
                            // the input key tempI.
                            if ((AttachmentsErrors.ErrorsCount[AttachmentsErrors.ErrorsMessages.IndexOf(Scopes[tempI].ErrorMessage)] < 50) && (!AttachmentsErrors.IsErrorsLogsDisabled[AttachmentsErrors.ErrorsMessages.IndexOf(Scopes[tempI].ErrorMessage)]))
                            {
                                if (IsConsoleMode)
                                {
                                    Console.WriteLine("It was impossible to upload Item N '" + IndexOfItemInList + "' to the sharepoint server. Error message from sharepoint server: '" + Scopes[tempI].ErrorMessage + "' server error value: '" + Scopes[tempI].ServerErrorValue + "'");
                                    SharedErrors++;
                                }
                                else
                                {
                                    Progress.ShareErrors.Add(new ShareErrorsResult(IndexOfItemInList, "It was impossible to upload this listItem to the sharepoint server. Error message from sharepoint server: '" + Scopes[tempI].ErrorMessage + "' server error value: '" + Scopes[tempI].ServerErrorValue + "'"));

                                    CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate { });
                                }
                            }
                            else
                            {
                                if (!AttachmentsErrors.IsErrorsLogsDisabled[AttachmentsErrors.ErrorsMessages.IndexOf(Scopes[tempI].ErrorMessage)])
                                {
                                    AttachmentsErrors.IsErrorsLogsDisabled[AttachmentsErrors.ErrorsMessages.IndexOf(Scopes[tempI].ErrorMessage)] = true;
                                    if (IsConsoleMode)
                                    {
                                        Console.WriteLine("There are too many errors like \"It was impossible to upload this listItem to the sharepoint server. Error message from sharepoint server: '" + Scopes[tempI].ErrorMessage + "' server error value: '" + Scopes[tempI].ServerErrorValue + "'\". It's useless to write them anymore");
                                        SharedErrors++;
                                    }
                                    else
                                    {
                                        Progress.ShareErrors.Add(new ShareErrorsResult(-1, "There are too many errors like \"It was impossible to upload this listItem to the sharepoint server. Error message from sharepoint server: '" + Scopes[tempI].ErrorMessage + "' server error value: '" + Scopes[tempI].ServerErrorValue + "'\". It's useless to write them anymore"));

                                        CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate { });
                                    }
                                }
                            }
                        }

                        // A status line is written at most once every three seconds, checked after
                        // each item, so a slow item can stretch the gap.
                        if ((DateTime.Now - LastTimerAction).TotalSeconds > 3)
                        {
                            if (IsConsoleMode)
                                Console.WriteLine(WithAttachmentNum + " items are added with their attachments, " + NoAttachmentCount + " items has no attachments and " + AttachmentsErrorItemsNum + " items are added with attachments error, " + FailedItems + " items were added with errors or were not added at all");
                            else
                            {
                                // Ref parameters cannot be used inside an anonymous method, so
                                // their current values are copied into locals first.
                                // WithAttachmentNum and NoAttachmentCount are plain locals and are
                                // captured directly.
                                int tmpWithoutAttachmentsItemsNum = AttachmentsErrorItemsNum;
                                int tmpFailedItems = FailedItems;

                                // Invoke waits for the delegate to run, so the message shows the
                                // counts as they are at this moment.
                                CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                                {
                                    Progress.Message = WithAttachmentNum + " items are added with their attachments, " + NoAttachmentCount + " items has no attachments and " + tmpWithoutAttachmentsItemsNum + " items are added with attachments error, " + tmpFailedItems + " items were added with errors or were not added at all";
                                });
                            }
                            LastTimerAction = DateTime.Now;
                        }

                        // The position is raised for every scope, whether the item succeeded or
                        // failed, so the progress reaches list.Count only when every input item
                        // had a scope.
                        IndexOfItemInList++;

                        if (!IsConsoleMode)
                        {
                            // Integer arithmetic spreads the last 60 points over the input size.
                            // For example, with 10 items, after 5 the counter is 40 + 5 * 60 / 10
                            // = 70, and after 10 it is 100.
                            Progress.Counter = (40 + (IndexOfItemInList * 60 / list.Count));
                            CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate { });
                        }
                    }

                    // The final totals use the same text as the periodic status, so the last line
                    // agrees with the counts built in the loop.
                    if (IsConsoleMode)
                        Console.WriteLine("Totally " + WithAttachmentNum + " items are added with their attachments, " + NoAttachmentCount + " items has no attachments, " + AttachmentsErrorItemsNum + " items are added with attachments error, " + (FailedItems) + " items were added with errors or were not added at all");
                    else
                    {
                        // These are copied into locals again, because the UI delegate cannot
                        // capture the ref parameters directly.
                        int tmpWithoutAttachmentsItemsNum = AttachmentsErrorItemsNum;
                        int tmpFailedItems = FailedItems;
                        CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                        {
                            Progress.Message = WithAttachmentNum + " items are added with their attachments, " + NoAttachmentCount + " items has no attachments and " + tmpWithoutAttachmentsItemsNum + " items are added with attachments error, " + tmpFailedItems + " items were added with errors or were not added at all";

                        });
                    }

                    // The timing measures only from the start of the last item processed, since
                    // LastActionTime was reset at the top of each pass through the loop.
                    if (AttachmentsErrorItemsNum == 0)
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tAttachments successfully added in " + (DateTime.Now - LastActionTime).TotalSeconds.ToString("0.##") + " seconds");
                    else
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tAttachments added with errors in " + (DateTime.Now - LastActionTime).TotalSeconds.ToString("0.##") + " seconds");

                    // Missing permission members are reported once here for the whole run; each
                    // member's name is in the log.
                    if (HaveNoPermission)
                    {
                        if (IsConsoleMode)
                        {
                            Console.WriteLine("Can't find user or group at the server. Not all permissions were transfered.");
                            SharedErrors++;
                        }
                        else
                        {
                            Progress.ShareErrors.Add(new ShareErrorsResult(-1, "Can't find user or group at the server. Not all permissions were transfered."));
                            CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate { });
                        }
                    }

                    if (IsConsoleMode)
                    {
                        // Added items are successes plus attachment errors, since an item with
                        // failed attachments was still written.
                        Console.WriteLine((SuccessItemsNum + AttachmentsErrorItemsNum) + " of " + TotalItems + " items were added.");

                        if (AttachmentsErrorItemsNum != 0)
                            Console.WriteLine(AttachmentsErrorItemsNum + " items produced an error while adding an attachment.");
                        if (SkippedItems != 0)
                            Console.WriteLine(SkippedItems + " items were skipped (see log file for details).");
                        // Items not added are what is left of TotalItems. For example, with 100
                        // total, 90 successes, 4 attachment errors and 3 skipped, the message
                        // reports 3 items not added.
                        if (AttachmentsErrorItemsNum + SuccessItemsNum + SkippedItems != TotalItems)
                            Console.WriteLine((TotalItems - AttachmentsErrorItemsNum - SuccessItemsNum - SkippedItems) + " items were not added due to errors (see log file for details).");
                        // The log path is shown whenever not every item succeeded. It is built
                        // from the roaming application-data folder and the program name, used both
                        // as folder and file name.
                        if (SuccessItemsNum != TotalItems)
                            Console.WriteLine("View log file at: " + Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + ProgrammInfo.ProgrammName + "\\" + ProgrammInfo.ProgrammName + ".log");
                    }
                    else
                    {
                        // These are copied into locals so the UI delegate can read the ref
                        // counters' values.
                        int tmpSuccessItemsNum = SuccessItemsNum;
                        int tmpWithoutAttachmentsItemsNum = AttachmentsErrorItemsNum;

                        CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                        {

                            Progress.Message = "Total " + tmpSuccessItemsNum + " of " + list.Count + " items are added to the list. " + tmpWithoutAttachmentsItemsNum + " items doesn't have attachments.";
                        });
                        // The totals are stored on the DefaultProgress type itself, not on this
                        // Progress instance, so they can be read after the dialog's progress
                        // object is gone.
                        DefaultProgress.SuccessItems = SuccessItemsNum;
                        DefaultProgress.WithoutAttachItems = AttachmentsErrorItemsNum;
                        // Setting the counter to 100 marks the end of the run, even when the
                        // per-item formula ended lower.
                        Progress.Counter = 100;
                        CurDispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate { });

                    }
                    #endregion
                }
            }
        }
    }
}
