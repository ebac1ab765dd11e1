// Stand-in for SharePoint's client object model (Microsoft.SharePoint.Client.dll): site, web and lists,
// written from this project's callers. Each proxy reads and changes the in-process server stand-in.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Client
{
    #region Site and web

    /// <summary>
    /// Has no members in this stub, unlike SharePoint's Site, which exposes the site collection's
    /// URL, ID, root web and more.
    /// </summary>
    public class Site : ClientObject
    {
    }

    public class Web : SecurableObject
    {
        private ListCollection lists;
        private ContentTypeCollection availableContentTypes;
        private RoleDefinitionCollection roleDefinitions;
        private List siteUserInfoList;

        internal SPWeb SPWeb
        {
            get { return (SPWeb)ServerObject; }
        }

        public ListCollection Lists
        {
            get { return lists ?? (lists = Child<ListCollection>(() => SPWeb.Lists)); }
        }

        public ContentTypeCollection AvailableContentTypes
        {
            get { return availableContentTypes ?? (availableContentTypes = Child<ContentTypeCollection>(() => SPWeb.AvailableContentTypes)); }
        }

        public RoleDefinitionCollection RoleDefinitions
        {
            get { return roleDefinitions ?? (roleDefinitions = Child<RoleDefinitionCollection>(() => SPWeb.RoleDefinitions)); }
        }

        /// <summary>
        /// The site's users as a list: GetItemById gives the user with that ID.
        /// </summary>
        public List SiteUserInfoList
        {
            get
            {
                if (siteUserInfoList == null)
                {
                    siteUserInfoList = Child<List>(() => SPWeb);
                    siteUserInfoList.IsUserInfoList = true;
                }
                return siteUserInfoList;
            }
        }

        /// <summary>
        /// The user with this logon name, added to the site if needed when the query runs.
        /// </summary>
        public User EnsureUser(string logonName)
        {
            User user = Child<User>(null);
            Context.AddQuery(() => user.Bind(SPWeb.EnsureUser(logonName)));
            return user;
        }
    }

    #endregion

    #region Lists

    public class ListCollection : ClientObjectCollection<List>
    {
        internal SPListCollection SPLists
        {
            get { return (SPListCollection)ServerObject; }
        }

        internal override IEnumerable<List> FetchItems()
        {
            return SPLists.Cast<SPList>().Select(l => Wrap<List>(l)).ToList();
        }

        /// <summary>
        /// The list with this title; a missing list fails when the query runs.
        /// </summary>
        public List GetByTitle(string title)
        {
            return Child<List>(() =>
            {
                SPList list = SPLists.Cast<SPList>().FirstOrDefault(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase));
                if (list == null)
                {
                    throw new ServerException("List '" + title + "' does not exist at site with URL '" + Context.Url.TrimEnd('/') + "'.", new ArgumentException().HResult, null);
                }
                return list;
            });
        }

        /// <summary>
        /// Creates the list when the query runs.
        /// </summary>
        public List Add(ListCreationInformation parameters)
        {
            List list = Child<List>(null);
            Context.AddQuery(() =>
            {
                SPList created = SPLists[SPLists.Add(parameters.Title, parameters.Description, (SPListTemplateType)parameters.TemplateType)];
                created.OnQuickLaunch = parameters.QuickLaunchOption == QuickLaunchOptions.On;
                created.Update();
                list.Bind(created);
            });
            return list;
        }
    }

    /// <summary>
    /// Holds only Title, Description, TemplateType and QuickLaunchOption; SharePoint's class also
    /// takes a Url, a template feature ID and a custom schema, among others.
    /// </summary>
    public sealed class ListCreationInformation
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public int TemplateType { get; set; }

        public QuickLaunchOptions QuickLaunchOption { get; set; }
    }

    public class List : SecurableObject
    {
        private FieldCollection fields;
        private ViewCollection views;
        private ContentTypeCollection contentTypes;
        private Folder rootFolder;

        /// <summary>
        /// Set on Web.SiteUserInfoList, whose items are the site's users.
        /// </summary>
        internal bool IsUserInfoList;

        internal SPList SPList
        {
            get { return (SPList)ServerObject; }
        }

        private void Set(Action<SPList> change)
        {
            Context.AddQuery(() => change(SPList));
        }

        #region Properties

        public string Title
        {
            get { return SPList.Title; }
        }

        public string Description
        {
            get { return SPList.Description; }
        }

        public BaseType BaseType
        {
            get { return (BaseType)(int)SPList.BaseType; }
        }

        public int BaseTemplate
        {
            get { return (int)SPList.BaseTemplate; }
        }

        /// <summary>
        /// Server-relative URL of the display form: in the list's folder, under Forms for a library.
        /// </summary>
        public string DefaultDisplayFormUrl
        {
            get { return SPList.RootFolder.ServerRelativeUrl + (SPList.BaseType == SPBaseType.DocumentLibrary ? "/Forms" : "") + "/DispForm.aspx"; }
        }

        public bool OnQuickLaunch
        {
            get { return SPList.OnQuickLaunch; }
        }

        public bool EnableModeration
        {
            get { return SPList.EnableModeration; }
            set { Set(l => l.EnableModeration = value); }
        }

        public bool EnableVersioning
        {
            get { return SPList.EnableVersioning; }
            set { Set(l => l.EnableVersioning = value); }
        }

        public bool EnableMinorVersions
        {
            get { return SPList.EnableMinorVersions; }
            set { Set(l => l.EnableMinorVersions = value); }
        }

        public DraftVisibilityType DraftVersionVisibility
        {
            get { return ServerValues.ByName<DraftVisibilityType>(SPList.DraftVersionVisibility); }
            set { Set(l => l.DraftVersionVisibility = ServerValues.ByName<Microsoft.SharePoint.DraftVisibilityType>(value)); }
        }

        public bool ContentTypesEnabled
        {
            get { return SPList.ContentTypesEnabled; }
            set { Set(l => l.ContentTypesEnabled = value); }
        }

        public bool EnableAttachments
        {
            get { return SPList.EnableAttachments; }
            set { Set(l => l.EnableAttachments = value); }
        }

        public bool EnableFolderCreation
        {
            get { return SPList.EnableFolderCreation; }
            set { Set(l => l.EnableFolderCreation = value); }
        }

        public bool NoCrawl
        {
            get { return SPList.NoCrawl; }
            set { Set(l => l.NoCrawl = value); }
        }

        public string ValidationFormula
        {
            get { return SPList.ValidationFormula; }
            set { Set(l => l.ValidationFormula = value); }
        }

        public string ValidationMessage
        {
            get { return SPList.ValidationMessage; }
            set { Set(l => l.ValidationMessage = value); }
        }

        public bool Hidden
        {
            get { return SPList.Hidden; }
        }

        public bool IsApplicationList
        {
            get { return SPList.IsApplicationList; }
        }

        public string Direction
        {
            get { return SPList.Direction; }
            set { Set(l => l.Direction = value); }
        }

        public bool MultipleDataList
        {
            get { return SPList.MultipleDataList; }
            set { Set(l => l.MultipleDataList = value); }
        }

        #endregion

        #region Children

        public FieldCollection Fields
        {
            get { return fields ?? (fields = Child<FieldCollection>(() => SPList.Fields)); }
        }

        public ViewCollection Views
        {
            get { return views ?? (views = Child<ViewCollection>(() => SPList.Views)); }
        }

        public ContentTypeCollection ContentTypes
        {
            get { return contentTypes ?? (contentTypes = Child<ContentTypeCollection>(() => SPList.ContentTypes)); }
        }

        public Folder RootFolder
        {
            get
            {
                if (rootFolder == null)
                {
                    rootFolder = Child<Folder>(() => SPList.RootFolder);
                    rootFolder.ParentList = this;
                }
                return rootFolder;
            }
        }

        #endregion

        #region Items

        /// <summary>
        /// A proxy for an item of this list.
        /// </summary>
        internal ListItem NewItem(Func<object> resolve)
        {
            ListItem item = Child<ListItem>(resolve);
            item.ParentListObject = this;
            return item;
        }

        /// <summary>
        /// The list's items and folders at every level.
        /// </summary>
        internal IEnumerable<SPListItem> AllServerItems()
        {
            SPQuery query = new SPQuery();
            query.ViewAttributes = "Scope='RecursiveAll'";
            return SPList.GetItems(query).Cast<SPListItem>();
        }

        /// <summary>
        /// The items the query selects, read when the query runs. The view's Scope decides the level:
        /// none gives the items and folders directly in the folder (the list's root folder unless
        /// FolderServerRelativeUrl names one), Recursive all items below it, RecursiveAll all items
        /// and folders below it.
        /// </summary>
        public ListItemCollection GetItems(CamlQuery query)
        {
            // Only the query's scope and folder are used, so every item at that level comes back;
            // SharePoint also applies the Where, OrderBy and RowLimit of the query's view XML.
            ListItemCollection items = Child<ListItemCollection>(() => SPList);
            string scope = query.Scope;
            string folderUrl = (query.FolderServerRelativeUrl ?? "").TrimEnd('/');
            items.Fetch = () =>
            {
                string root = string.IsNullOrEmpty(folderUrl) ? SPList.RootFolder.ServerRelativeUrl.TrimEnd('/') : folderUrl;
                List<ListItem> result = new List<ListItem>();
                foreach (SPListItem serverItem in AllServerItems())
                {
                    string dir = (string)ServerValues.Read(serverItem, "FileDirRef");
                    bool isFolder = ServerValues.IsFolder(serverItem);
                    bool inFolder = string.Equals(dir, root, StringComparison.OrdinalIgnoreCase);
                    bool below = inFolder || dir.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase);
                    if (scope == "RecursiveAll" ? below : scope == "Recursive" ? below && !isFolder : inFolder)
                    {
                        ListItem item = NewItem(null);
                        item.Bind(serverItem);
                        item.Refresh();
                        result.Add(item);
                    }
                }
                return result;
            };
            return items;
        }

        /// <summary>
        /// The item with this ID (on the site user list, the user with this ID).
        /// </summary>
        public ListItem GetItemById(int id)
        {
            return NewItem(() =>
            {
                object found = IsUserInfoList
                    ? (object)((SPWeb)ServerObject).AllUsers.Cast<SPUser>().FirstOrDefault(u => u.ID == id)
                    : SPList.FindItem(id);
                if (found == null)
                {
                    throw new ServerException("Item does not exist. It may have been deleted by another user.", new ArgumentException().HResult, null);
                }
                return found;
            });
        }

        /// <summary>
        /// An item or, for UnderlyingObjectType Folder, a folder named LeafName, in FolderUrl
        /// (server-relative) or the root folder; it is created by its Update.
        /// </summary>
        public ListItem AddItem(ListItemCreationInformation parameters)
        {
            ListItem item = NewItem(null);
            string folderUrl = parameters.FolderUrl;
            string leafName = parameters.LeafName;
            FileSystemObjectType type = parameters.UnderlyingObjectType;
            item.Create = () =>
            {
                SPFolder folder = FindFolder(folderUrl);
                return type == FileSystemObjectType.Folder ? folder.SubFolders.Add(leafName).Item : SPList.CreateItem(folder, null, null);
            };
            return item;
        }

        /// <summary>
        /// The server folder at this server-relative URL (the root folder when empty).
        /// </summary>
        internal SPFolder FindFolder(string serverRelativeUrl)
        {
            if (string.IsNullOrEmpty(serverRelativeUrl))
            {
                return SPList.RootFolder;
            }
            SPFolder folder = SPList.ParentWeb.FindFolder(serverRelativeUrl);
            if (folder == null)
            {
                throw new ServerException("Value does not fall within the expected range.", new ArgumentException().HResult, null);
            }
            return folder;
        }

        #endregion

        public void Update()
        {
            Set(l => l.Update());
        }
    }

    #endregion

    #region Enums

    /// <summary>
    /// Names only two members; SharePoint's BaseType also has None (-1), DiscussionBoard (3),
    /// Survey (4) and Issue (5), among others, so here the BaseType property gives a Survey or
    /// Issue list's base type as an unnamed value.
    /// </summary>
    public enum BaseType
    {
        GenericList = 0,
        DocumentLibrary = 1
    }

    /// <summary>
    /// Lacks SharePoint's DefaultValue (2), which leaves quick launch to the list template; here
    /// ListCollection.Add puts a list on quick launch only for On.
    /// </summary>
    public enum QuickLaunchOptions
    {
        Off = 0,
        On = 1
    }

    public enum DraftVisibilityType
    {
        Reader = 0,
        Author = 1,
        Approver = 2
    }

    /// <summary>
    /// The callers only pass list template numbers through it, so it names no template.
    /// </summary>
    public enum ListTemplateType
    {
    }

    #endregion
}
