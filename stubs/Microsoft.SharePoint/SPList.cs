// Stand-in for SharePoint's server object model (Microsoft.SharePoint.dll), written from this
// project's callers: lists, document libraries, list items, queries and attachments, held in
// memory. A list exists only once the program creates it; a new list has what its template
// gives (built-in fields, content types, the "All Items" view, its root folder).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    #region Lists

    /// <summary>
    /// A list of an in-memory web. It keeps every item (folders included) in ID order.
    /// </summary>
    [Serializable]
    public class SPList : SPSecurableObject
    {
        #region Fields

        private readonly SPWeb parentWeb;
        private readonly SPListTemplateType baseTemplate;
        private readonly SPFieldCollection fields;
        private readonly SPViewCollection views = new SPViewCollection();
        private readonly SPContentTypeCollection contentTypes;
        private readonly SPWorkflowAssociationCollection workflowAssociations = new SPWorkflowAssociationCollection();
        private readonly SPFolder rootFolder;
        internal readonly List<SPListItem> items = new List<SPListItem>();
        private int nextItemId = 1;

        #endregion

        #region Constructors

        /// <summary>
        /// A new list made from a template.
        /// </summary>
        internal SPList(SPWeb web, string title, string description, SPListTemplateType templateType)
        {
            parentWeb = web;
            baseTemplate = templateType;
            ID = Guid.NewGuid();
            Title = title;
            Description = description;
            fields = new SPFieldCollection(this);
            contentTypes = new SPContentTypeCollection(this);
            bool library = BaseType == SPBaseType.DocumentLibrary;
            bool discussion = templateType == SPListTemplateType.DiscussionBoard;
            List<string> fieldNames = new List<string> { "ID", "ContentTypeId", "ContentType", "Title", "Modified", "Created", "Author", "Editor" };
            if (!library)
            {
                fieldNames.Add("Attachments");
            }
            fieldNames.AddRange(new string[] { "FileLeafRef", "FileDirRef", "FileRef", "FSObjType" });
            fieldNames.AddRange(library ? new string[] { "LinkFilename", "DocIcon" } : new string[] { "LinkTitle" });
            if (discussion)
            {
                fieldNames.AddRange(new string[] { "Body", "ThreadIndex" });
            }
            foreach (string name in fieldNames)
            {
                fields.Add(SPField.BuiltIn(name));
            }
            if (library)
            {
                // In a library the title is optional and the file name is the required column.
                fields.Find("Title").Required = false;
                fields.Find("FileLeafRef").Hidden = false;
                fields.Find("FileLeafRef").Required = true;
            }
            string[] typeNames = library ? new string[] { "Document", "Folder" } : discussion ? new string[] { "Discussion", "Message" } : new string[] { "Item", "Folder" };
            foreach (string typeName in typeNames)
            {
                contentTypes.Add(web.AvailableContentTypes.FindByName(typeName));
            }
            StringCollection viewFields = new StringCollection();
            viewFields.AddRange(library ? new string[] { "DocIcon", "LinkFilename", "Modified", "Editor" } : new string[] { "Attachments", "LinkTitle" });
            views.Add("All Items", viewFields, library ? "<OrderBy><FieldRef Name=\"FileLeafRef\" /></OrderBy>" : "<OrderBy><FieldRef Name=\"ID\" /></OrderBy>", null, null, 30, true, true, SPViewCollection.SPViewType.Html, false);
            EnableAttachments = !library;
            EnableFolderCreation = library;
            DraftVersionVisibility = DraftVisibilityType.Reader;
            Direction = "none";
            // A library's folder sits in the web's root folder, a list's under "Lists"; the URL
            // name is the title without the characters a URL cannot hold.
            SPFolder parentFolder = library ? web.rootFolder : web.rootFolder.SubFolders.AddFolder("Lists", true);
            string urlName = title;
            foreach (char c in "~\"#%&*:<>?/\\{|}")
            {
                urlName = urlName.Replace(c.ToString(), "");
            }
            rootFolder = parentFolder.SubFolders.AddFolder(urlName, true, this);
            rootFolder.holdsItems = true;
            rootFolder.SubFolders.AddFolder(library ? "Forms" : "Attachments", true);
        }

        /// <summary>
        /// Whether a template makes a document library.
        /// </summary>
        internal static bool IsLibraryTemplate(SPListTemplateType templateType)
        {
            switch (templateType)
            {
                case SPListTemplateType.DocumentLibrary:
                case SPListTemplateType.PictureLibrary:
                case SPListTemplateType.WebPartCatalog:
                case SPListTemplateType.ListTemplateCatalog:
                case SPListTemplateType.XMLForm:
                case SPListTemplateType.MasterPageCatalog:
                case SPListTemplateType.WebPageLibrary:
                case SPListTemplateType.SolutionCatalog:
                case SPListTemplateType.ThemeCatalog:
                case SPListTemplateType.DesignCatalog:
                case SPListTemplateType.DataConnectionLibrary:
                case SPListTemplateType.HelpLibrary:
                case SPListTemplateType.HomePageLibrary:
                case SPListTemplateType.MySiteDocumentLibrary:
                    return true;
                default:
                    return false;
            }
        }

        #endregion

        #region Properties

        public Guid ID { get; private set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public SPListTemplateType BaseTemplate
        {
            get { return baseTemplate; }
        }

        /// <summary>
        /// Base type that goes with the template.
        /// </summary>
        public SPBaseType BaseType
        {
            get
            {
                if (IsLibraryTemplate(baseTemplate))
                {
                    return SPBaseType.DocumentLibrary;
                }
                if (baseTemplate == SPListTemplateType.Survey)
                {
                    return SPBaseType.Survey;
                }
                if (baseTemplate == SPListTemplateType.IssueTracking)
                {
                    return SPBaseType.Issue;
                }
                return SPBaseType.GenericList;
            }
        }

        public SPWeb ParentWeb
        {
            get { return parentWeb; }
        }

        public SPFieldCollection Fields
        {
            get { return fields; }
        }

        public SPViewCollection Views
        {
            get { return views; }
        }

        public SPContentTypeCollection ContentTypes
        {
            get { return contentTypes; }
        }

        public SPFolder RootFolder
        {
            get { return rootFolder; }
        }

        public SPWorkflowAssociationCollection WorkflowAssociations
        {
            get { return workflowAssociations; }
        }

        /// <summary>
        /// Items of every folder, folders left out.
        /// </summary>
        public SPListItemCollection Items
        {
            get { return GetItems("Recursive"); }
        }

        /// <summary>
        /// Folders of every level.
        /// </summary>
        public SPListItemCollection Folders
        {
            get
            {
                lock (items)
                {
                    return new SPListItemCollection(items.FindAll(i => i.folder != null));
                }
            }
        }

        public DraftVisibilityType DraftVersionVisibility { get; set; }

        public bool ContentTypesEnabled { get; set; }

        public bool EnableAttachments { get; set; }

        public bool EnableFolderCreation { get; set; }

        public bool EnableMinorVersions { get; set; }

        public bool EnableModeration { get; set; }

        public bool EnableVersioning { get; set; }

        public bool Hidden { get; private set; }

        public bool IsApplicationList { get; private set; }

        public bool MultipleDataList { get; set; }

        public bool NoCrawl { get; set; }

        public bool OnQuickLaunch { get; set; }

        public string Direction { get; set; }

        public string ValidationFormula { get; set; }

        public string ValidationMessage { get; set; }

        internal override SPSecurableObject ParentSecurable
        {
            get { return parentWeb; }
        }

        internal override IEnumerable<SPSecurableObject> ChildSecurables
        {
            get
            {
                lock (items)
                {
                    return new List<SPSecurableObject>(items.ToArray());
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The items the query's scope selects, in ID order: "RecursiveAll" every item and
        /// folder, "Recursive" every item without the folders, "FilesOnly" the items of the root
        /// folder, and by default the items and folders of the root folder.
        /// </summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            string scope = "";
            string attributes = query.ViewAttributes ?? "";
            int start = attributes.IndexOf("Scope=", StringComparison.OrdinalIgnoreCase);
            if (start >= 0)
            {
                scope = attributes.Substring(start + 6).Trim('\'', '"', ' ');
                int end = scope.IndexOfAny(new char[] { '\'', '"', ' ' });
                scope = end < 0 ? scope : scope.Substring(0, end);
            }
            return GetItems(scope);
        }

        private SPListItemCollection GetItems(string scope)
        {
            lock (items)
            {
                switch (scope)
                {
                    case "RecursiveAll":
                        return new SPListItemCollection(new List<SPListItem>(items));
                    case "Recursive":
                        return new SPListItemCollection(items.FindAll(i => i.folder == null));
                    case "FilesOnly":
                        return new SPListItemCollection(items.FindAll(i => i.folder == null && i.parentFolder == rootFolder));
                    default:
                        return new SPListItemCollection(items.FindAll(i => i.parentFolder == rootFolder));
                }
            }
        }

        /// <summary>
        /// The in-memory list holds its settings directly, so nothing is left to save.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>
        /// A new item in a folder: a plain item, a folder's item or a file's item. It takes the
        /// next ID and the list's first content type of its kind.
        /// </summary>
        internal SPListItem CreateItem(SPFolder parentFolder, SPFolder folder, SPFile file)
        {
            lock (items)
            {
                SPListItem item = new SPListItem(this, nextItemId++, parentFolder, folder, file);
                string folderId = SPBuiltInContentTypeId.Folder.ToString();
                SPContentTypeId contentType = folder != null ? SPBuiltInContentTypeId.Folder : SPBuiltInContentTypeId.Item;
                for (int i = contentTypes.Count - 1; i >= 0; i--)
                {
                    if (contentTypes[i].Id.ToString().StartsWith(folderId, StringComparison.OrdinalIgnoreCase) == (folder != null))
                    {
                        contentType = contentTypes[i].Id;
                    }
                }
                item.values["ContentTypeId"] = contentType;
                item.values["Created"] = DateTime.Now;
                item.values["Modified"] = DateTime.Now;
                if (folder != null)
                {
                    item.values["Title"] = folder.Name;
                }
                items.Add(item);
                return item;
            }
        }

        /// <summary>
        /// Removes an item; a folder goes with everything in it, a file with its content.
        /// </summary>
        internal void DeleteItem(SPListItem item)
        {
            if (item.folder != null)
            {
                foreach (SPListItem child in items.FindAll(i => i.parentFolder == item.folder))
                {
                    DeleteItem(child);
                }
                item.parentFolder.SubFolders.Remove(item.folder);
            }
            if (item.file != null)
            {
                item.parentFolder.Files.Remove(item.file);
            }
            lock (items)
            {
                items.Remove(item);
            }
        }

        /// <summary>
        /// The item with that ID, or null.
        /// </summary>
        internal SPListItem FindItem(int id)
        {
            lock (items)
            {
                return items.Find(i => i.ID == id);
            }
        }

        #endregion
    }

    /// <summary>
    /// A list that holds files.
    /// </summary>
    [Serializable]
    public class SPDocumentLibrary : SPList
    {
        internal SPDocumentLibrary(SPWeb web, string title, string description, SPListTemplateType templateType)
            : base(web, title, description, templateType)
        {
        }
    }

    #endregion

    #region Items

    /// <summary>
    /// An item of an in-memory list. Values set through the indexer are pending until Update.
    /// ID, FileLeafRef, FileDirRef, FileRef, FSObjType, ContentType and Attachments come from
    /// where the item is.
    /// </summary>
    [Serializable]
    public class SPListItem : SPSecurableObject
    {
        private readonly SPList list;
        internal readonly SPFolder parentFolder;
        internal readonly SPFolder folder;
        internal readonly SPFile file;
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly Dictionary<string, object> pending = new Dictionary<string, object>();

        internal SPListItem(SPList list, int id, SPFolder parentFolder, SPFolder folder, SPFile file)
        {
            this.list = list;
            this.parentFolder = parentFolder;
            this.folder = folder;
            this.file = file;
            ID = id;
        }

        public int ID { get; private set; }

        /// <summary>
        /// The value of a field, named by internal or display name.
        /// </summary>
        public object this[string fieldName]
        {
            get
            {
                string name = FieldOf(fieldName).InternalName;
                object value;
                lock (values)
                {
                    if (pending.TryGetValue(name, out value))
                    {
                        return value;
                    }
                }
                switch (name)
                {
                    case "ID":
                        return ID;
                    case "FileLeafRef":
                        return LeafName;
                    case "FileDirRef":
                        return parentFolder.ServerRelativeUrl;
                    case "FileRef":
                        return ServerRelativeUrl;
                    case "FSObjType":
                        return folder != null ? 1 : 0;
                    case "ContentType":
                        SPContentType contentType = list.ContentTypes.Find(Convert.ToString(this["ContentTypeId"]));
                        return contentType == null ? null : contentType.Name;
                    case "Attachments":
                        return Attachments.Count > 0;
                }
                lock (values)
                {
                    values.TryGetValue(name, out value);
                }
                return value;
            }
            set
            {
                SPField field = FieldOf(fieldName);
                object converted = field.ConvertValue(value);
                lock (values)
                {
                    pending[field.InternalName] = converted;
                }
            }
        }

        /// <summary>
        /// The name the item is shown by: a file's name without extension, a folder's name, or
        /// the title.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (file != null)
                {
                    return Path.GetFileNameWithoutExtension(file.Name);
                }
                if (folder != null)
                {
                    return folder.Name;
                }
                object title;
                lock (values)
                {
                    values.TryGetValue("Title", out title);
                }
                return title == null ? "" : title.ToString();
            }
        }

        /// <summary>
        /// URL of the item relative to its web.
        /// </summary>
        public string Url
        {
            get { return SPFolder.WebRelative(list.ParentWeb, ServerRelativeUrl); }
        }

        /// <summary>
        /// The files attached to the item.
        /// </summary>
        public SPAttachmentCollection Attachments
        {
            get { return new SPAttachmentCollection(this); }
        }

        internal SPList ParentList
        {
            get { return list; }
        }

        internal string LeafName
        {
            get { return folder != null ? folder.Name : file != null ? file.Name : ID + "_.000"; }
        }

        internal string ServerRelativeUrl
        {
            get { return parentFolder.ServerRelativeUrl.TrimEnd('/') + "/" + LeafName; }
        }

        internal override SPSecurableObject ParentSecurable
        {
            get { return parentFolder.item != null ? (SPSecurableObject)parentFolder.item : list; }
        }

        /// <summary>
        /// The items in the item's folder (none for an item that is no folder).
        /// </summary>
        internal override IEnumerable<SPSecurableObject> ChildSecurables
        {
            get
            {
                lock (list.items)
                {
                    return list.items.FindAll(i => folder != null && i.parentFolder == folder).ToArray();
                }
            }
        }

        /// <summary>
        /// Saves the pending values; a new FileLeafRef renames the folder or file. The item's
        /// Modified time is set.
        /// </summary>
        public void Update()
        {
            lock (values)
            {
                foreach (KeyValuePair<string, object> change in pending)
                {
                    if (change.Key == "FileLeafRef" && change.Value != null)
                    {
                        if (folder != null)
                        {
                            folder.name = change.Value.ToString();
                        }
                        else if (file != null)
                        {
                            file.name = change.Value.ToString();
                        }
                    }
                    else
                    {
                        values[change.Key] = change.Value;
                    }
                }
                pending.Clear();
                values["Modified"] = DateTime.Now;
            }
        }

        private SPField FieldOf(string fieldName)
        {
            SPField field = list.Fields.Find(fieldName) ?? list.Fields.FindByName(fieldName);
            if (field == null)
            {
                throw new ArgumentException("Value does not fall within the expected range.");
            }
            return field;
        }
    }

    /// <summary>
    /// Items a list returned, as they were when it returned them.
    /// </summary>
    public class SPListItemCollection : IEnumerable
    {
        private readonly List<SPListItem> items;

        internal SPListItemCollection(List<SPListItem> items)
        {
            this.items = items;
        }

        public SPListItem this[int index]
        {
            get { return items[index]; }
        }

        public int Count
        {
            get { return items.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    /// <summary>
    /// A query for list items.
    /// </summary>
    public sealed class SPQuery
    {
        public SPQuery()
        {
        }

        /// <summary>
        /// Attributes of the query's View element, such as Scope='RecursiveAll'.
        /// </summary>
        public string ViewAttributes { get; set; }
    }

    /// <summary>
    /// The files attached to a list item, kept in the list's Attachments/&lt;item ID&gt; folder.
    /// </summary>
    public class SPAttachmentCollection
    {
        private readonly SPListItem item;

        internal SPAttachmentCollection(SPListItem item)
        {
            this.item = item;
        }

        public int Count
        {
            get
            {
                SPFolder folder = ItemFolder(false);
                return folder == null ? 0 : folder.Files.Count;
            }
        }

        /// <summary>
        /// File name of the attachment at that position.
        /// </summary>
        public string this[int index]
        {
            get { return ItemFolder(false).Files[index].Name; }
        }

        /// <summary>
        /// Attaches a file at once.
        /// </summary>
        public SPFile AddNow(string leafFileName, byte[] data)
        {
            return ItemFolder(true).Files.Add(leafFileName, data, false);
        }

        /// <summary>
        /// Removes an attachment at once.
        /// </summary>
        public void DeleteNow(string leafFileName)
        {
            ItemFolder(false).Files.Delete(leafFileName);
        }

        private SPFolder ItemFolder(bool create)
        {
            SPFolder attachments = item.ParentList.RootFolder.SubFolders.Find("Attachments");
            if (attachments == null)
            {
                if (create)
                {
                    throw new SPException("This list does not support attachments.");
                }
                return null;
            }
            SPFolder folder = attachments.SubFolders.Find(item.ID.ToString());
            if (folder == null && create)
            {
                folder = attachments.SubFolders.AddFolder(item.ID.ToString(), true);
            }
            return folder;
        }
    }

    #endregion
}
