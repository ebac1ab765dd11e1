/*
 * Reads every item of one SharePoint list through the client object model and returns them as
 * ListItemData, along with per-item permission lists and a ListCustomTemplate built from the list.
 * The operation direction and site mode decide which site URL and credentials are used. Column
 * sets come from CurrentInfo in two-site mode, or are built from the list's own fields in one-site
 * mode, and the titles are stored in the shared SourceTitles member. Items are fetched recursively
 * and converted by CC_GetItemsData; for discussion boards, a second pass queries each discussion's
 * folder and converts those items too.
 */
using JaldaFen.ProceedureDialog.MsOnlineClaims;

using Microsoft.SharePoint.Client;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using System.Security;
using System.Linq.Expressions;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Windows;
namespace JaldaFen.ProceedureDialog {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Windows.Documents;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Client;

    public partial class CommonExchangeMethods {


        /// <summary>
        /// LastActionTime is overwritten with the start time and later used to log the elapsed
        /// seconds, so callers see when reading began.
        /// </summary>
        public List<ListItemData> CC_GetDataFromSourceSite(bool IsOneSiteMode, InfoForShare CurrentInfo, bool IsFirstSiteHasGenericType, bool IsSecondSiteHasGenericType, System.Net.NetworkCredential CurrentFirstUserCredentials, System.Net.NetworkCredential CurrentSecondUserCredentials, ref DateTime LastActionTime, out List<List<Permission>> Permissions, out ListCustomTemplate LCT) {
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tCC_GetDataFromSourceSite started");
            string SiteURL;
            bool CurrentSiteHasGenericType;
            NetworkCredential CurrentUserCredentials;
            // Only an import between two sites reads from the second site; one-site mode and every
            // export read from the first site.
            if ((CurrentInfo.IsImportTypeOfOperation) && (!IsOneSiteMode)) {
                SiteURL = CurrentInfo.SecondSiteUrl;
                CurrentSiteHasGenericType = IsSecondSiteHasGenericType;
                CurrentUserCredentials = CurrentSecondUserCredentials;
            } else {
                SiteURL = CurrentInfo.FirstSiteUrl;
                CurrentSiteHasGenericType = IsFirstSiteHasGenericType;
                CurrentUserCredentials = CurrentFirstUserCredentials;
            }

            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tStarting to getting data from Sharepoint Site'" + SiteURL + "' using Client Object");
            LastActionTime = DateTime.Now;
            // Creating a list of data, which will be read
            List<ListItemData> resultList = new List<ListItemData>();
            Permissions = new List<List<Permission>>();
            using (ClientContext ClientObject = new ClientContext(SiteURL)) {
                // Both branches run a round trip before anything is loaded, so a bad URL or failed
                // authentication throws here, before the list is requested.
                if (CurrentSiteHasGenericType) {
                    ClientObject.Credentials = CurrentUserCredentials;
                    ClientObject.ExecuteQuery();
                } else {
                    var claimsHelper = new JaldaFen.ProceedureDialog.MsOnlineClaims.MsOnlineClaimsHelper(SiteURL, CurrentUserCredentials.UserName, CurrentUserCredentials.Password);
                    // Every request the context sends passes through the helper's handler, which
                    // is given the site URL, user name and password.
                    ClientObject.ExecutingWebRequest += new EventHandler<WebRequestEventArgs>(claimsHelper.clientContext_ExecutingWebRequest);
                    ClientObject.Credentials = CurrentUserCredentials;
                    ClientObject.ExecuteQuery();
                }
                var CurrentSPList = ClientObject.Web.Lists.GetByTitle(CurrentInfo.SourceListName);
                ClientObject.Load(CurrentSPList);
                ClientObject.Load(CurrentSPList.Fields);
                // Fields must be loaded by this round trip before the template at 64 and the
                // one-site column scan below read them.
                ClientObject.ExecuteQuery();

                LCT = new ListCustomTemplate(ClientObject, CurrentSPList, CurrentInfo.IsPreservePermissions);
                bool IsDiscussionBoard = (LCT.ListType == (int)SPListTemplateType.DiscussionBoard);
                // Fix, in case when We will Work with Host List, internal name should be read for source list.
                List<string> TargetColumns;
                List<string> Columns;
                List<Microsoft.SharePoint.SPFieldType> FieldTypes;
                List<string> TargetListText;
                List<bool> column_required_option = new List<bool>();
                // In two-site mode TargetListText is the same list object as TargetColumns, and no
                // column is marked required: one false entry per target column.
                if (!IsOneSiteMode) {
                    TargetColumns = CurrentInfo.TargetColumns;
                    Columns = CurrentInfo.SourceColumns;
                    FieldTypes = CurrentInfo.FieldTypes;
                    TargetListText = TargetColumns;


                    for (int i = 0; i < TargetColumns.Count; i++) {
                        column_required_option.Add(false);
                    }
                } else {
                    TargetColumns = new List<string>();
                    TargetListText = new List<string>();
                    Columns = new List<string>();
                    FieldTypes = new List<Microsoft.SharePoint.SPFieldType>();
                    column_required_option = new List<bool>();
                    for (int i = 0; i < CurrentSPList.Fields.Count; i++) {
                        // Because && binds tighter than ||, attachment fields pass this test even
                        // when hidden or read-only. All other fields must be visible and writable,
                        // and must be neither lookups nor ContentType.
                        if ((!CurrentSPList.Fields[i].Hidden) && (!CurrentSPList.Fields[i].ReadOnlyField) &&
                            (CurrentSPList.Fields[i].FieldTypeKind != FieldType.Lookup) && (CurrentSPList.Fields[i].InternalName != "ContentType") || (((CurrentSPList.Fields[i].FieldTypeKind == FieldType.Attachments)))
                            ) {
                            // Attachment fields are kept only when attachments are to be exported;
                            // all other fields that passed are always kept.
                            if ((CurrentSPList.Fields[i].FieldTypeKind != FieldType.Attachments) || (CurrentInfo.IsAttchmentsSholdBeExported)) {
                                TargetColumns.Add(CurrentSPList.Fields[i].InternalName);
                                TargetListText.Add(CurrentSPList.Fields[i].Title);
                                Columns.Add(CurrentSPList.Fields[i].InternalName);
                                column_required_option.Add(CurrentSPList.Fields[i].Required);
                                // The client FieldType is mapped to the server SPFieldType by enum
                                // name, so Enum.Parse throws if no member has that name.
                                FieldTypes.Add((Microsoft.SharePoint.SPFieldType)Enum.Parse(typeof(Microsoft.SharePoint.SPFieldType), CurrentSPList.Fields[i].FieldTypeKind.ToString()));

                            }
                        }
                    }
                }
                // In two-site mode these are the target column names, and in one-site mode the
                // field display titles.
                SourceTitles = TargetListText;

                ClientObject.Load(CurrentSPList.RootFolder);
                ClientObject.Load(CurrentSPList.RootFolder.Folders);
                ClientObject.ExecuteQuery();
                // If no subfolder is named "Attachments", the index stays 0 and the first root
                // subfolder is loaded instead.
                int AttachmentsFolderID = 0;
                for (int i = 0; i < CurrentSPList.RootFolder.Folders.Count; i++) {
                    if (CurrentSPList.RootFolder.Folders[i].Name == "Attachments") {
                        AttachmentsFolderID = i;
                        break;
                    }
                }
                ClientObject.Load(CurrentSPList.RootFolder.Folders[AttachmentsFolderID]);
                ClientObject.Load(CurrentSPList.RootFolder.Folders[AttachmentsFolderID].Folders);
                ClientObject.ExecuteQuery();

                string DefaultFormURL = CurrentSPList.DefaultDisplayFormUrl;
                while (DefaultFormURL.IndexOf('/', DefaultFormURL.IndexOf('/') + 1) >= 0) {
                    DefaultFormURL = DefaultFormURL.Substring(DefaultFormURL.IndexOf('/') + 1);
                }
                DefaultFormURL = DefaultFormURL.Substring(0, DefaultFormURL.IndexOf('/'));
                CamlQuery ItemQuery = new CamlQuery();
                // RecursiveAll scope returns items inside subfolders as well as the folders
                // themselves, not just the top level.
                ItemQuery.ViewXml = "<View Scope='RecursiveAll'/>";
                var items = CurrentSPList.GetItems(ItemQuery);
                ClientObject.Load(items);
                ClientObject.ExecuteQuery();
                // The returned indexes are used below as positions in items, with entry i matching
                // resultList[i], so the folder URL of each result row can be found again.
                List<int> ItemsWhereNeedReread = CC_GetItemsData(ref resultList, items, CurrentSPList, ClientObject, DefaultFormURL, AttachmentsFolderID, CurrentInfo, ref Permissions, TargetListText, TargetColumns, Columns, FieldTypes, column_required_option, false, -1, IsDiscussionBoard);
                if (IsDiscussionBoard) {
                    for (int i = 0; i < resultList.Count; i++) {
                        // The first field value of each row is read as its content type id string.
                        var ContentTypeIdText = resultList[i].ItemFieldsData[0].Item.ToString();

                        // Content types derived from Discussion share its id as a prefix, so this
                        // matches discussion threads and their subtypes.
                        if (ContentTypeIdText.StartsWith(SPBuiltInContentTypeId.Discussion.ToString())) {


                            CamlQuery camlQuery = new CamlQuery();
                            camlQuery.ViewXml = "<View/>";
                            // The thread's FileRef serves as the folder URL, and a plain "<View/>"
                            // without RecursiveAll returns only the items directly in that folder.
                            camlQuery.FolderServerRelativeUrl = (items[ItemsWhereNeedReread[i]]["FileRef"]).ToString();
                            var DiscussionItems = CurrentSPList.GetItems(camlQuery);
                            ClientObject.Load(DiscussionItems);
                            ClientObject.ExecuteQuery();
                            // This is the same converter as the first pass, but called with true
                            // and the thread's index i instead of false and -1. resultList.Count
                            // is re-read on every loop pass.
                            CC_GetItemsData(ref resultList, DiscussionItems, CurrentSPList, ClientObject, DefaultFormURL, AttachmentsFolderID, CurrentInfo, ref Permissions, TargetListText, TargetColumns, Columns, FieldTypes, column_required_option, true, i, IsDiscussionBoard);
                        }

                    }
                }
            }
            // Elapsed time is measured from LastActionTime and printed with at most two decimals,
            // for example 3.5 seconds shows as "3.5".
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tData from Sharepoint Site '" + SiteURL + "' using Client Object was received successfully. For " + (DateTime.Now - LastActionTime).TotalSeconds.ToString("0.##") + " seconds");
            return (resultList);
        }
    }
}
