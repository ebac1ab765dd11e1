using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;

namespace JaldaFen.ProceedureDialog
{
	public partial class CommonExchangeMethods
	{
		#region Singleton
		private static object CommonExchangeMethodsObject_Locker = new object();
		private static CommonExchangeMethods commonExchangeMethodsObject;
		#endregion

		#region Batch templates
		/// <summary>
		/// Templates for the server-model batch request (SP_ImportDataToTargetSite). {0} of the
		/// banner holds the Method elements. An update method takes the method ID, the list, the
		/// item ID, the FSObjType value (1 for a folder, 0 for an item), the location SetVars
		/// (RootFolder or owsfileref, with owsnewfileref) and the field SetVars; an add method
		/// takes the same without the item ID.
		/// </summary>
		static readonly string BatchXMLBanner = @"<?xml version=""1.0"" encoding=""UTF-8""?><ows:Batch OnError=""Continue"">{0}</ows:Batch>";
		static readonly string BatchXMLUpdateMethod = @"<Method ID=""{0}""><SetList Scope=""Request"">{1}</SetList><SetVar Name=""ID"">{2}</SetVar><SetVar Name=""Cmd"">Save</SetVar><SetVar Name=""FSObjType"">{3}</SetVar>{4}{5}</Method>";
		static readonly string BatchXMLAddMethod = @"<Method ID=""{0}""><SetList Scope=""Request"">{1}</SetList><SetVar Name=""ID"">New</SetVar><SetVar Name=""Cmd"">Save</SetVar><SetVar Name=""FSObjType"">{2}</SetVar>{3}{4}</Method>";
		static readonly string BatchXMLSetVar = @"<SetVar Name=""urn:schemas-microsoft-com:office:office#{0}"">{1}</SetVar>";
		#endregion

		#region Reading the source list through the server object model
		/// <summary>
		/// The titles the items of the last SP_/CC_GetDataFromSourceSite call carry, in order; the CSV
		/// export writes its heading row from them, so an empty list still gets one.
		/// </summary>
		public List<string> SourceTitles;
		/// <summary>
		/// Reads the chosen source list through the server object model and returns one entry per
		/// item, including folders and discussion replies, laid out as CC_GetDataFromSourceSite
		/// lays them out; item permissions are returned through Permissions and the list template
		/// through LCT. LastActionTime is reset here and used for the elapsed seconds in the final
		/// log line.
		/// </summary>
		public List<ListItemData> SP_GetDataFromSourceSite(bool IsOneSiteMode, InfoForShare CurrentInfo, SPUserToken CurrentFirstUserToken, SPUserToken CurrentSecondUserToken, ref DateTime LastActionTime, out List<List<Permission>> Permissions, out ListCustomTemplate LCT)
		{
			LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tSP_GetDataFromSourceSite started");
			string SiteURL;
			SPUserToken CurrentUserToken;
			// In import mode across two sites the source is the second site; in every other case,
			// including one-site mode, the first site is read.
			if ((CurrentInfo.IsImportTypeOfOperation) && (!IsOneSiteMode))
			{
				SiteURL = CurrentInfo.SecondSiteUrl;
				CurrentUserToken = CurrentSecondUserToken;
			}
			else
			{
				SiteURL = CurrentInfo.FirstSiteUrl;
				CurrentUserToken = CurrentFirstUserToken;
			}

			LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tStarting to getting data from Sharepoint Site'" + SiteURL + "' using SPSite Object");
			LastActionTime = DateTime.Now;
			// Creating a list of data, which will be read
			List<ListItemData> resultList = new List<ListItemData>();
			Permissions = new List<List<Permission>>();
			using (SPSite SSite = new SPSite(SiteURL, CurrentUserToken))
			{
				using (SPWeb SWeb = SSite.OpenWeb())
				{
					SPList CurrentSPList = SWeb.Lists[CurrentInfo.SourceListName];

					LCT = new ListCustomTemplate(CurrentSPList, CurrentInfo.IsPreservePermissions);
					// List template 108 is a discussion board; only then are replies read from
					// inside each discussion folder.
					bool IsDiscussionBoard = (LCT.ListType == (int)SPListTemplateType.DiscussionBoard);
					List<string> TargetColumns;
					List<string> Columns;
					List<SPFieldType> FieldTypes;
					List<string> TargetListText;
					List<bool> column_required_option = new List<bool>();
					if (!IsOneSiteMode)
					{
						TargetColumns = CurrentInfo.TargetColumns;
						Columns = CurrentInfo.SourceColumns;
						FieldTypes = CurrentInfo.FieldTypes;
						TargetListText = TargetColumns;

						// Mapped columns are all treated as not required; the real Required flag
						// is only read in one-site mode.
						for (int i = 0; i < TargetColumns.Count; i++)
						{
							column_required_option.Add(false);
						}
					}
					else
					{
						TargetColumns = new List<string>();
						TargetListText = new List<string>();
						Columns = new List<string>();
						FieldTypes = new List<SPFieldType>();
						for (int i = 0; i < CurrentSPList.Fields.Count; i++)
						{
							// Visible, writable, non-lookup fields other than ContentType are
							// read, and the attachments field whatever its flags.
							if ((!CurrentSPList.Fields[i].Hidden) && (!CurrentSPList.Fields[i].ReadOnlyField) &&
								(CurrentSPList.Fields[i].Type != SPFieldType.Lookup) && (CurrentSPList.Fields[i].InternalName != "ContentType") || (CurrentSPList.Fields[i].Type == SPFieldType.Attachments))
							{
								// The attachments column is kept only when attachments are to be
								// exported.
								if ((CurrentSPList.Fields[i].Type != SPFieldType.Attachments) || (CurrentInfo.IsAttchmentsSholdBeExported))
								{
									TargetColumns.Add(CurrentSPList.Fields[i].InternalName);
									TargetListText.Add(CurrentSPList.Fields[i].Title);
									Columns.Add(CurrentSPList.Fields[i].InternalName);
									column_required_option.Add(CurrentSPList.Fields[i].Required);
									FieldTypes.Add(CurrentSPList.Fields[i].Type);
								}
							}
						}
					}
					SourceTitles = TargetListText;

					SPQuery ItemQuery = new SPQuery();
					// RecursiveAll returns items from all subfolders as well as the folders
					// themselves.
					ItemQuery.ViewAttributes = "Scope='RecursiveAll'";
					List<SPListItem> items = CurrentSPList.GetItems(ItemQuery).Cast<SPListItem>().ToList();
					List<int> ItemsWhereNeedReread = SP_GetItemsData(ref resultList, items, CurrentSPList, CurrentInfo, ref Permissions, TargetListText, TargetColumns, Columns, FieldTypes, column_required_option, false, -1, IsDiscussionBoard);
					if (IsDiscussionBoard)
					{
						for (int i = 0; i < resultList.Count; i++)
						{
							var ContentTypeIdText = Convert.ToString(resultList[i].ItemFieldsData[0].Item);

							// Only discussion topics are folders holding replies; other entries
							// are skipped.
							if (ContentTypeIdText.StartsWith(SPBuiltInContentTypeId.Discussion.ToString()))
							{
								// The replies of a discussion are the items whose folder is the
								// discussion itself. Index i in resultList is mapped back to its
								// item through ItemsWhereNeedReread.
								string DiscussionUrl = items[ItemsWhereNeedReread[i]]["FileRef"].ToString().Trim('/');
								List<SPListItem> DiscussionItems = items.Where(LI => (LI["FileDirRef"] ?? "").ToString().Trim('/') == DiscussionUrl).ToList();
								// Replies are appended to resultList while the loop runs, so the
								// loop bound grows; the flag true and parent index i tie each
								// reply to its discussion.
								SP_GetItemsData(ref resultList, DiscussionItems, CurrentSPList, CurrentInfo, ref Permissions, TargetListText, TargetColumns, Columns, FieldTypes, column_required_option, true, i, IsDiscussionBoard);
							}
						}
					}
				}
			}
			LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tData from Sharepoint Site '" + SiteURL + "' using SPSite Object was received successfully. For " + (DateTime.Now - LastActionTime).TotalSeconds.ToString("0.##") + " seconds");
			return (resultList);
		}

		/// <summary>
		/// Server-model counterpart of CC_GetItemsData: reads each item in listItems into a
		/// ListItemData, appending to list and Permissions so that entry k of each describes the
		/// same item. Folders come first, then other items, and the returned list gives the
		/// listItems index behind each appended entry. TargetTitles, TargetColumns, FieldTypes and
		/// isRecuiredColumns are indexed in step with SourceColumns.
		/// </summary>
		private List<int> SP_GetItemsData(ref List<ListItemData> list, List<SPListItem> listItems, SPList CurList,
			InfoForShare CurrentInfo, ref List<List<Permission>> Permissions, List<string> TargetTitles,
			List<string> TargetColumns, List<string> SourceColumns, List<SPFieldType> FieldTypes, List<bool> isRecuiredColumns,
			bool isReply, int ItemFieldsDataRelativeParentItemId, bool isDiscussionBoardTemplate)
		{
			List<int> Indexes = new List<int>();
			List<int> temp = new List<int>();
			List<int> temp1 = new List<int>();

			List<ListItemData> folders = new List<ListItemData>();
			List<ListItemData> items = new List<ListItemData>();

			List<List<Permission>> folderPermissions = new List<List<Permission>>();
			List<List<Permission>> itemPermissions = new List<List<Permission>>();

			// FileDirRef values are cut down to the part below the list's root folder.
			string RootFolderUrl = CurList.RootFolder.ServerRelativeUrl.Trim('/');
			bool HasThreadIndex = false;
			for (int f = 0; f < CurList.Fields.Count; f++)
			{
				if (CurList.Fields[f].InternalName == "ThreadIndex")
				{
					HasThreadIndex = true;
				}
			}

			for (int li = 0; li < listItems.Count; li++)
			{
				ListItemData itemFieldsData = new ListItemData(new List<StringFieldItem>(), isReply);
				string ItemContentTypeId = listItems[li]["ContentTypeId"].ToString();
				// When the call is not for replies, message items in a discussion board are
				// skipped; they are read with their discussion.
				if (!isReply && isDiscussionBoardTemplate && ItemContentTypeId.StartsWith(SPBuiltInContentTypeId.Message.ToString()))
				{
					continue;
				}

				for (int i = 0; i < TargetColumns.Count; i++)
				{
					itemFieldsData.ItemFieldsData.Add(new StringFieldItem(TargetTitles[i], TargetColumns[i], null,
						FieldTypes[i], isRecuiredColumns[i]));
				}
				itemFieldsData.ItemFieldsDataRelativeParentItemId = ItemFieldsDataRelativeParentItemId;

				List<Permission> permissions = new List<Permission>();

				for (int i = 0; i < SourceColumns.Count; i++)
				{
					if (SourceColumns[i] != "Empty")
					{
						if (SourceColumns[i] != "Attachments")
						{
							SPField CurField = CurList.Fields.GetFieldByInternalName(SourceColumns[i]);
							try
							{
								// A missing value becomes "", never null; so does any failure
								// while reading the value.
								object Value = listItems[li][SourceColumns[i]];
								if (Value == null)
								{
									itemFieldsData.ItemFieldsData[i].FieldItem = "";
								}
								else if (CurField.Type == SPFieldType.User)
								{
									// The server keeps users as "ID;#Name" pairs ("7;#A;#9;#B" for
									// two users); the names are joined with ";#" ("A;#B"), as the
									// client reader gives them.
									string[] UserParts = Value.ToString().Split(new string[] { ";#" }, StringSplitOptions.None);
									itemFieldsData.ItemFieldsData[i].FieldItem = "";
									for (int u = 1; u < UserParts.Length; u += 2)
									{
										if (itemFieldsData.ItemFieldsData[i].FieldItem != "")
										{
											itemFieldsData.ItemFieldsData[i].FieldItem += ";#";
										}
										itemFieldsData.ItemFieldsData[i].FieldItem += UserParts[u];
									}
								}
								else
								{
									itemFieldsData.ItemFieldsData[i].FieldItem = Value.ToString();
								}
							}
							catch
							{
								itemFieldsData.ItemFieldsData[i].FieldItem = "";
							}
						}
						else
						{
							// Attachment files live in the list's Attachments folder, in a
							// subfolder named after the item id.
							if (listItems[li].Attachments.Count > 0)
							{
								itemFieldsData.ItemFieldsData[i].Attachments = new List<Attachment>();
								SPFolder ItemAttachmentsFolder = CurList.RootFolder.SubFolders["Attachments"].SubFolders[listItems[li].ID.ToString()];
								for (int a = 0; a < listItems[li].Attachments.Count; a++)
								{
									SPFile AttachmentFile = ItemAttachmentsFolder.Files[listItems[li].Attachments[a]];
									itemFieldsData.ItemFieldsData[i].Attachments.Add(new Attachment(AttachmentFile.OpenBinary(), AttachmentFile.Name));
								}
							}
						}
					}
					else
					{
						itemFieldsData.ItemFieldsData[i].FieldItem = "";
					}
				}

				// A non-"Empty", non-attachment column left null means no value was stored for it.
				// The whole read is aborted rather than copying an item with a gap.
				for (int i = 0; i < SourceColumns.Count; i++)
				{
					if (SourceColumns[i] != "Empty")
					{
						if (itemFieldsData.ItemFieldsData[i].FieldItem == null && SourceColumns[i] != "Attachments")
						{
							throw new Exception("Error receiving data from server");
						}
					}
				}

				// These fixed fields are inserted at the front after the per-column loops; with
				// ThreadIndex present, column i sits at i + 4.
				itemFieldsData.ItemFieldsData.Insert(0, new StringFieldItem("ContentTypeId", "ContentTypeId", null,
						SPFieldType.ContentTypeId, true));
				// The item's own content type: Item holds its id and FieldItem its name, by which
				// the importers find the target list's content type.
				foreach (SPContentType CurCT in CurList.ContentTypes)
				{
					if (CurCT.Id.ToString() == ItemContentTypeId)
					{
						itemFieldsData.ItemFieldsData[0].Item = CurCT.Id;
						itemFieldsData.ItemFieldsData[0].FieldItem = CurCT.Name;
						break;
					}
				}
				// Keeps only the part of FileDirRef below the list's root folder. For example,
				// "/sites/a/Lists/Docs/Sub/X" with root folder "/sites/a/Lists/Docs" gives "Sub/X",
				// and the root folder itself gives "".
				string DirPath = (listItems[li]["FileDirRef"] ?? "").ToString().Trim('/');
				DirPath = DirPath.Length > RootFolderUrl.Length ? DirPath.Substring(RootFolderUrl.Length + 1) : "";

				itemFieldsData.ItemFieldsData.Insert(1, new StringFieldItem("FileDirRef", "FileDirRef", DirPath,
					SPFieldType.Text, true));
				itemFieldsData.ItemFieldsData.Insert(2, new StringFieldItem("FileLeafRef", "FileLeafRef",
					(listItems[li]["FileLeafRef"] ?? "").ToString(), SPFieldType.Text, true));

				// ThreadIndex is added only when the list carries that field. A null value is kept
				// as null rather than "".
				if (HasThreadIndex)
				{
					object ThreadIndex = listItems[li]["ThreadIndex"];
					itemFieldsData.ItemFieldsData.Insert(3, new StringFieldItem("ThreadIndex", "ThreadIndex", ThreadIndex == null ? null : ThreadIndex.ToString(),
						SPFieldType.Text, true));
				}

				// Role assignments are only collected when the item breaks inheritance and the
				// copy is asked to preserve permissions. Otherwise the item gets an empty
				// permission list.
				if (listItems[li].HasUniqueRoleAssignments && CurrentInfo.IsPreservePermissions)
				{
					permissions = SP_GetItemPermissions(listItems[li]);
				}

				// Folder content types other than the discussion type are grouped as folders,
				// which are emitted ahead of plain items.
				if (ItemContentTypeId.StartsWith(SPBuiltInContentTypeId.Folder.ToString()) &&
					!ItemContentTypeId.StartsWith(SPBuiltInContentTypeId.Discussion.ToString()))
				{
					folders.Add(itemFieldsData);
					folderPermissions.Add(permissions);
					temp.Add(li);
				}
				else
				{
					items.Add(itemFieldsData);
					itemPermissions.Add(permissions);
					temp1.Add(li);
				}
			}

			// The folder block is appended before the item block in list, Permissions and Indexes
			// alike, so the three stay paired by position.
			list.AddRange(folders);
			list.AddRange(items);
			Permissions.AddRange(folderPermissions);
			Permissions.AddRange(itemPermissions);

			Indexes.AddRange(temp);
			Indexes.AddRange(temp1);

			return Indexes;
		}

		/// <summary>
		/// The item's unique permissions without limited access: an assignment whose only role is
		/// Guest is dropped, and Guest is left out of mixed roles. Used by the list reader above and
		/// by the library export.
		/// </summary>
		internal static List<Permission> SP_GetItemPermissions(SPListItem Item)
		{
			List<Permission> ItemPermissions = new List<Permission>();
			for (int i = 0; i < Item.RoleAssignments.Count; i++)
			{
				SPRoleAssignment CurAssignment = Item.RoleAssignments[i];
				if (CurAssignment.RoleDefinitionBindings.Count > 0 && (CurAssignment.RoleDefinitionBindings.Count != 1 || CurAssignment.RoleDefinitionBindings[0].Type != SPRoleType.Guest))
				{
					Permission CurPermission = new Permission();
					CurPermission.MemberName = CurAssignment.Member.Name;
					CurPermission.RoleDefinitionBindingsTypes = new List<SPRoleType>();
					for (int j = 0; j < CurAssignment.RoleDefinitionBindings.Count; j++)
					{
						if (CurAssignment.RoleDefinitionBindings[j].Type != SPRoleType.Guest)
						{
							CurPermission.RoleDefinitionBindingsTypes.Add(CurAssignment.RoleDefinitionBindings[j].Type);
						}
					}
					ItemPermissions.Add(CurPermission);
				}
			}
			return ItemPermissions;
		}
		#endregion
	}
}
