/*
 * Reads items of a SharePoint list through the client object model into ListItemData records that
 * pair target column titles with text taken from the source columns. CC_GetItemsData walks the
 * given item collection and converts each mapped column by its field type, resolving user names,
 * currency locale and attachment bytes. It then prepends the content type, folder path, file name
 * and, where present, thread index, and can also capture the item's unique permissions. Nearly
 * every step runs its own ExecuteQuery on the shared ClientContext, so one item costs many server
 * round trips. Results come back with folders ahead of plain items, each with its original
 * position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Client;
using System.Windows;
using System.IO;
using System.Windows.Controls;
using System.ServiceModel;
using System.Security.Cryptography;

using System.Security;

using System.Security.Principal;
using System.Xml.Serialization;

using System.Xml.Schema;

namespace JaldaFen.ProceedureDialog
{
    public partial class CommonExchangeMethods
    {
        /// <summary>
        /// Fills one ListItemData per kept item and appends it to list, with a matching permission
        /// set appended to Permissions. TargetTitles, TargetColumns, FieldTypes and
        /// isRecuiredColumns are read in parallel by position, and SourceColumns is read against
        /// those same positions, so it must not be longer than TargetColumns. The returned list
        /// holds, for each appended record, its index in listItems.
        /// </summary>
        private List<int> CC_GetItemsData(ref List<ListItemData> list, ListItemCollection listItems, List CurList, 
            ClientContext clientContext, string ListInternalName, int AttachmentsFolderIdx, InfoForShare CurrentInfo, 
            ref List<List<Permission>> Permissions, List<string> TargetTitles, 
            List<string> TargetColumns, List<string> SourceColumns, List<SPFieldType> FieldTypes, List<bool> isRecuiredColumns, 
            bool isReply, int ItemFieldsDataRelativeParentItemId, bool isDiscussionBoardTemplate)
        {
            // Folders and plain items are gathered separately so the final output can put all
            // folders first while keeping records, permissions and indexes in step.
            List<int> Indexes = new List<int>();
            List<int> folderIndexes = new List<int>();
            List<int> itemIndexes = new List<int>();

            List<ListItemData> folders = new List<ListItemData>();
            List<ListItemData> items = new List<ListItemData>();

            List<List<Permission>> folderPermissions = new List<List<Permission>>();
            List<List<Permission>> itemPermissions = new List<List<Permission>>();

            for (int li = 0; li < listItems.Count; li++)
            {
                ListItemData itemFieldsData = new ListItemData(new List<StringFieldItem>(), isReply);
                // When reading top-level discussion entries rather than replies, items whose
                // content type descends from Message are skipped entirely, so they get no record,
                // permissions or index.
                if (!isReply)
                {
                    if (isDiscussionBoardTemplate)
                    {
                        string cTypeId = listItems[li]["ContentTypeId"].ToString();
                        if (cTypeId.StartsWith(SPBuiltInContentTypeId.Message.ToString()))
                        {
                            continue;
                        }
                    }
                }

                // Every target column gets a slot whose value starts as null; a null left on a
                // mapped column is caught by the check after the fill loop.
                for (int i = 0; i < TargetColumns.Count; i++)
                {
                    itemFieldsData.ItemFieldsData.Add(new StringFieldItem(TargetTitles[i], TargetColumns[i], null,
                        FieldTypes[i], isRecuiredColumns[i]));
                }
                // Every record from this call gets the same parent item id.
                itemFieldsData.ItemFieldsDataRelativeParentItemId = ItemFieldsDataRelativeParentItemId;

                List<Permission> permissions = new List<Permission>();

                for (int i = 0; i < SourceColumns.Count; i++)
                {
                    // The "Empty" source name marks a target column with no source; its value
                    // becomes "".
                    if (SourceColumns[i] != "Empty")
                    {
                        if (SourceColumns[i] != "Attachments")
                        {
                            #region
                            // The field definition is loaded once per column per item. This load
                            // runs outside the try below, so a source column the list does not
                            // have makes the whole method throw.
                            Microsoft.SharePoint.Client.Field _curList =
                            CurList.Fields.GetByInternalNameOrTitle(SourceColumns[i]);
                            clientContext.Load(_curList);
                            clientContext.ExecuteQuery();
                            try
                            {
                                // A missing value becomes "" whatever the field type.
                                if (listItems[li].FieldValues[SourceColumns[i]] == null)
                                    {
                                        itemFieldsData.ItemFieldsData[i].FieldItem = "";
                                    }

                                else if(_curList.FieldTypeKind == FieldType.Number)
                                {
                                    itemFieldsData.ItemFieldsData[i].FieldItem = listItems[li][SourceColumns[i]].ToString();
                                }
                                else if(_curList.FieldTypeKind == FieldType.Currency)
                                {
                                    itemFieldsData.ItemFieldsData[i].FieldItem = listItems[li][SourceColumns[i]].ToString();
                                    // Currency keeps the raw number and also records the field's
                                    // CurrencyLocaleId, which needs a further round trip.
                                    var _fieldCurrency = clientContext.CastTo<FieldCurrency>(_curList);                                    
                                    clientContext.Load(_fieldCurrency, TF => TF.CurrencyLocaleId);
                                    clientContext.ExecuteQuery();
                                    itemFieldsData.ItemFieldsData[i].CurrencyLocaleId = _fieldCurrency.CurrencyLocaleId;
                                }
                                else if(_curList.FieldTypeKind == FieldType.User)
                                {
                                    object curObject = listItems[li][SourceColumns[i]];
                                    //Multi user
                                    if (curObject is FieldUserValue[])
                                    {
                                        itemFieldsData.ItemFieldsData[i].FieldItem = "";
                                        // Multi-user values are turned into display names joined
                                        // by ";#", one lookup and round trip per user; names D1
                                        // then D2 give "D1;#D2".
                                        foreach (FieldUserValue item in curObject as FieldUserValue[])
                                        {
                                            ListItem oUser = clientContext.Web.SiteUserInfoList.GetItemById(item.LookupId);
                                            clientContext.Load(oUser, UI => UI.DisplayName);
                                            clientContext.ExecuteQuery();
                                            if (itemFieldsData.ItemFieldsData[i].FieldItem != "")
                                            {
                                                itemFieldsData.ItemFieldsData[i].FieldItem += ";#";
                                            }
                                            itemFieldsData.ItemFieldsData[i].FieldItem += oUser.DisplayName;
                                        }
                                    }                                    
                                    //Single user
                                    else
                                    {
                                        // A single user value is looked up in the site's user info
                                        // list by its LookupId and replaced by its display name.
                                        ListItem oUser = clientContext.Web.SiteUserInfoList.GetItemById((curObject as FieldUserValue).LookupId);
                                        clientContext.Load(oUser, UI => UI.DisplayName);
                                        clientContext.ExecuteQuery();
                                        itemFieldsData.ItemFieldsData[i].FieldItem = oUser.DisplayName;
                                    }
                                }
                                else if (_curList.FieldTypeKind == FieldType.DateTime ||
                                    _curList.FieldTypeKind == FieldType.Boolean ||
                                    _curList.FieldTypeKind == FieldType.Note)
                                {
                                    // These types use the raw value's ToString, so a DateTime is
                                    // formatted with the current thread culture and a Boolean
                                    // gives "True" or "False".
                                    itemFieldsData.ItemFieldsData[i].FieldItem = listItems[li][SourceColumns[i]].ToString();
                                }
                                else
                                {
                                    // All other types take the server's text rendering;
                                    // FieldValuesAsText is reloaded for every such column.
                                    var sources = listItems[li].FieldValuesAsText;
                                    clientContext.Load(sources);
                                    clientContext.ExecuteQuery();
                                    itemFieldsData.ItemFieldsData[i].FieldItem = sources[SourceColumns[i]];
                                }
                            }
                            catch
                            {
                                // Any failure while converting or looking up a value leaves ""
                                // instead of stopping the read.
                                itemFieldsData.ItemFieldsData[i].FieldItem = "";
                            }
                            #endregion
                        }

                        else
                        {

                            // Attachment columns are filled only when the item's Attachments flag
                            // is true; otherwise Attachments stays unset.
                            if ((bool)listItems[li]["Attachments"])
                            {
                                itemFieldsData.ItemFieldsData[i].Attachments = new List<Attachment>();

                                FileCollection fileCR = null;
                                // An item's files sit in a subfolder named after its Id inside the
                                // folder at AttachmentsFolderIdx under the list root. These folder
                                // collections are enumerated without a Load here, so they must
                                // already be loaded on the context.
                                foreach (var folder in CurList.RootFolder.Folders[AttachmentsFolderIdx].Folders)
                                {
                                    if (folder.Name == listItems[li].Id.ToString())
                                    {
                                        fileCR = folder.Files;
                                        var fileSR = folder.ServerRelativeUrl;
                                        break;
                                    }
                                }
                                clientContext.Load(fileCR);
                                clientContext.ExecuteQuery();

                                foreach (var attach in fileCR)
                                {
                                    clientContext.Load(attach);
                                    clientContext.ExecuteQuery();

                                    var fileInformation = Microsoft.SharePoint.Client.File.OpenBinaryDirect(clientContext, attach.ServerRelativeUrl);

                                    List<byte> bytesFile = new List<byte>();
                                    int readedBytes;
                                    // The whole file is read one byte at a time into memory before
                                    // it becomes an Attachment.
                                    while ((readedBytes = fileInformation.Stream.ReadByte()) != -1)
                                    {
                                        bytesFile.Add((byte)readedBytes);
                                    }
                                    itemFieldsData.ItemFieldsData[i].Attachments.Add(new Attachment(bytesFile.ToArray(), attach.Name));
                                }
                            }
                        }

                    }
                    else
                    {
                        itemFieldsData.ItemFieldsData[i].FieldItem = "";
                    }
                }

                // A null value left on any mapped non-attachment column aborts the whole call with
                // an exception, so no partial result is appended.
                for (int i = 0; i < SourceColumns.Count; i++)
                {
                    if(SourceColumns[i] != "Empty")
                    {
                        if(itemFieldsData.ItemFieldsData[i].FieldItem == null && SourceColumns[i] != "Attachments")
                        {
                            throw new Exception("Error receiving data from server");
                        }
                    }
                }

                // These inserts shift every column slot right by three, or four with ThreadIndex,
                // so all position-based filling must happen above this point.
                itemFieldsData.ItemFieldsData.Insert(0,new StringFieldItem("ContentTypeId","ContentTypeId", null,
                        SPFieldType.ContentTypeId, true));
                try
                {
                    // Takes the item's own content type from the list's content types. A failure
                    // here leaves Item and FieldItem unset without stopping the copy.
                    itemFieldsData.ItemFieldsData[0].Item = CurList.ContentTypes.AsEnumerable().Where(ct => ct.Id.ToString() == listItems[li]["ContentTypeId"].ToString()).First().Id;
                    itemFieldsData.ItemFieldsData[0].FieldItem = CurList.ContentTypes.AsEnumerable().Where(
                        ct => ct.Id.ToString() == listItems[li]["ContentTypeId"].ToString()).Select(ct => ct.Name).First();
                }
                catch { }
                string DirPath = listItems[li].FieldValues["FileDirRef"].ToString().Trim('/');
                // Keeps only the part of FileDirRef below the list's root folder. For example,
                // "/sites/a/Docs/Sub/X" with root folder "/sites/a/Docs" gives "Sub/X". A path
                // that ends at the root folder gives "".
                string RootFolderUrl = CurList.RootFolder.ServerRelativeUrl.Trim('/');
                // Both paths were trimmed of slashes above, so the length comparison and the +1
                // that skips the separating slash line up.
                DirPath = DirPath.Length > RootFolderUrl.Length ? DirPath.Substring(RootFolderUrl.Length + 1) : "";

                itemFieldsData.ItemFieldsData.Insert(1, new StringFieldItem("FileDirRef", "FileDirRef", DirPath,
                    SPFieldType.Text, true));
                itemFieldsData.ItemFieldsData.Insert(2, new StringFieldItem("FileLeafRef", "FileLeafRef",
                    (listItems[li].FieldValues["FileLeafRef"] ?? "").ToString(), SPFieldType.Text, true));

                // ThreadIndex is added at position 3 only when the item's values carry that key at
                // all, with a null value if it is empty.
                if (listItems[li].FieldValues.ContainsKey("ThreadIndex"))
                {
                    if (listItems[li].FieldValues["ThreadIndex"] == null)
                    {
                        itemFieldsData.ItemFieldsData.Insert(3, new StringFieldItem("ThreadIndex", "ThreadIndex", null,
                            SPFieldType.Text, true));
                    }
                    else
                    {
                        itemFieldsData.ItemFieldsData.Insert(3, new StringFieldItem("ThreadIndex", "ThreadIndex", listItems[li].FieldValues["ThreadIndex"].ToString(),
                        SPFieldType.Text, true));
                    }
                }

                // Получим разрешения, если нужны
                clientContext.Load(listItems[li], LI => LI.HasUniqueRoleAssignments, LI => LI.RoleAssignments);
                // Unique-permission state and role assignments are fetched for every item, even
                // when permissions are not being preserved.
                clientContext.ExecuteQuery();
                if (listItems[li].HasUniqueRoleAssignments && CurrentInfo.IsPreservePermissions)
                {
                    for (int i = 0; i < listItems[li].RoleAssignments.Count; i++)
                    {
                        // Members and bindings for all assignments are batched into one query, and
                        // binding names into a second, instead of a round trip per assignment.
                        clientContext.Load(listItems[li].RoleAssignments[i], RA => RA.Member, RA => RA.Member.LoginName,
                            RA => RA.RoleDefinitionBindings);
                    }
                    clientContext.ExecuteQuery();
                    for (int i = 0; i < listItems[li].RoleAssignments.Count; i++)
                    {
                        for (int j = 0; j < listItems[li].RoleAssignments[i].RoleDefinitionBindings.Count; j++)
                        {
                            clientContext.Load(listItems[li].RoleAssignments[i].RoleDefinitionBindings[j], RDB => RDB.Name);
                        }
                    }
                    clientContext.ExecuteQuery();

                    for (int i = 0; i < listItems[li].RoleAssignments.Count; i++)
                    {
                        // Проверка, что разрешения не только гостевые (ограниченный доступ)
                        if (listItems[li].RoleAssignments[i].RoleDefinitionBindings.Count > 0)
                        {
                            // Assignments with no bindings, or with only the Guest (limited
                            // access) binding, are dropped. A binding set of Guest plus Contribute
                            // is kept, with only Contribute recorded.
                            if (listItems[li].RoleAssignments[i].RoleDefinitionBindings.Count != 1 ||
                                listItems[li].RoleAssignments[i].RoleDefinitionBindings[0].RoleTypeKind != RoleType.Guest)
                            {
                                Permission permission = new Permission();
                                permissions.Add(permission);
                                // The member is stored by Title even though LoginName is loaded as
                                // well.
                                permission.MemberName = listItems[li].RoleAssignments[i].Member.Title;
                                permission.RoleDefinitionBindingsTypes = new List<SPRoleType>();
                                for (int j = 0; j < listItems[li].RoleAssignments[i].RoleDefinitionBindings.Count; j++)
                                {
                                    if (listItems[li].RoleAssignments[i].RoleDefinitionBindings[j].RoleTypeKind != RoleType.Guest)
                                    {
                                        // The client RoleType is mapped to SPRoleType by enum
                                        // name, so Enum.Parse throws for a name SPRoleType lacks.
                                        permission.RoleDefinitionBindingsTypes.Add(
                                            (SPRoleType)Enum.Parse(typeof(SPRoleType), listItems[li].RoleAssignments[i].RoleDefinitionBindings[j].RoleTypeKind.ToString()));
                                    }
                                }
                            }
                        }
                    }
                }

                // Folders are items whose content type descends from Folder, but discussion
                // threads, whose content type also descends from Folder, count as plain items.
                if (listItems[li]["ContentTypeId"].ToString().StartsWith(SPBuiltInContentTypeId.Folder.ToString()) &&
                    !listItems[li]["ContentTypeId"].ToString().StartsWith(SPBuiltInContentTypeId.Discussion.ToString()))
                {
                    folders.Add(itemFieldsData);
                    folderPermissions.Add(permissions);
                    folderIndexes.Add(li);
                }
                else
                {
                    items.Add(itemFieldsData);
                    itemPermissions.Add(permissions);
                    itemIndexes.Add(li);
                }
            }

            // list, Permissions and the returned indexes stay aligned position by position. For
            // source items [file, folder, file] the appended order is folder, file, file and the
            // return is [1, 0, 2]. list and Permissions are appended to, not cleared, so the
            // returned indexes match only the newly appended tail.
            list.AddRange(folders);
            list.AddRange(items);
            Permissions.AddRange(folderPermissions);
            Permissions.AddRange(itemPermissions);

            Indexes.AddRange(folderIndexes);
            Indexes.AddRange(itemIndexes);

            return Indexes;
        }
    }
}
