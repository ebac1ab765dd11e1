// Stand-in for SharePoint's server object model (Microsoft.SharePoint.dll), written from this
// project's callers: folders and files of in-memory webs and lists. Folders and files of a list
// (outside its Forms and Attachments folders) are list items too.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    #region Folders

    /// <summary>
    /// A folder of a web or list.
    /// </summary>
    [Serializable]
    public class SPFolder
    {
        private readonly SPWeb web;
        internal readonly SPList list;
        private readonly SPFolder parentFolder;
        internal string name;
        internal SPListItem item;
        internal bool holdsItems;
        internal bool exists = true;
        private readonly SPFolderCollection subFolders;
        private readonly SPFileCollection files;

        /// <summary>
        /// A folder named <paramref name="name"/> in <paramref name="parentFolder"/> (null for a
        /// web's root folder); <paramref name="list"/> is the list it belongs to, if any.
        /// </summary>
        internal SPFolder(SPWeb web, SPList list, SPFolder parentFolder, string name, bool holdsItems)
        {
            this.web = web;
            this.list = list;
            this.parentFolder = parentFolder;
            this.name = name;
            this.holdsItems = holdsItems;
            subFolders = new SPFolderCollection(this);
            files = new SPFileCollection(this);
        }

        public string Name
        {
            get { return name; }
        }

        public string ServerRelativeUrl
        {
            get { return parentFolder == null ? web.serverRelativeUrl : parentFolder.ServerRelativeUrl.TrimEnd('/') + "/" + name; }
        }

        public SPFolder ParentFolder
        {
            get { return parentFolder; }
        }

        public SPWeb ParentWeb
        {
            get { return web; }
        }

        /// <summary>
        /// The library the folder belongs to, or null.
        /// </summary>
        public SPDocumentLibrary DocumentLibrary
        {
            get { return list as SPDocumentLibrary; }
        }

        public SPFolderCollection SubFolders
        {
            get { return subFolders; }
        }

        public SPFileCollection Files
        {
            get { return files; }
        }

        /// <summary>
        /// The list item of the folder; a folder that is no list item throws.
        /// </summary>
        public SPListItem Item
        {
            get
            {
                if (item == null)
                {
                    throw new SPException("The object specified does not belong to a list.");
                }
                return item;
            }
        }

        /// <summary>
        /// False once the folder has been deleted.
        /// </summary>
        public bool Exists
        {
            get { return exists; }
        }

        /// <summary>
        /// The in-memory folder holds its state directly, so nothing is left to save.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>
        /// A server-relative URL made relative to the web.
        /// </summary>
        internal static string WebRelative(SPWeb web, string serverRelativeUrl)
        {
            return serverRelativeUrl.Substring(web.serverRelativeUrl.TrimEnd('/').Length).TrimStart('/');
        }
    }

    /// <summary>
    /// The subfolders of a folder.
    /// </summary>
    [Serializable]
    public class SPFolderCollection : IEnumerable
    {
        private readonly SPFolder owner;
        private readonly List<SPFolder> folders = new List<SPFolder>();

        internal SPFolderCollection(SPFolder owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// The subfolder with that name.
        /// </summary>
        public SPFolder this[string urlOfFolder]
        {
            get
            {
                SPFolder folder = Find(urlOfFolder);
                if (folder == null)
                {
                    throw new ArgumentException("Value does not fall within the expected range.");
                }
                return folder;
            }
        }

        /// <summary>
        /// Creates a subfolder (a folder item when the folder is in a list), or returns the one
        /// of that name.
        /// </summary>
        public SPFolder Add(string strUrl)
        {
            return AddFolder(strUrl, false);
        }

        internal SPFolder AddFolder(string name, bool system)
        {
            return AddFolder(name, system, owner.list);
        }

        /// <summary>
        /// Gets or creates a subfolder; a system folder (Lists, Forms, Attachments and what
        /// lies below them) is no list item.
        /// </summary>
        internal SPFolder AddFolder(string name, bool system, SPList list)
        {
            lock (folders)
            {
                SPFolder folder = Find(name);
                if (folder != null)
                {
                    return folder;
                }
                bool isItem = !system && list != null && owner.holdsItems;
                folder = new SPFolder(owner.ParentWeb, list, owner, name, isItem);
                folders.Add(folder);
                if (isItem)
                {
                    folder.item = list.CreateItem(owner, folder, null);
                }
                return folder;
            }
        }

        /// <summary>
        /// The subfolder with that name, or null.
        /// </summary>
        internal SPFolder Find(string name)
        {
            lock (folders)
            {
                return folders.Find(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            }
        }

        internal void Remove(SPFolder folder)
        {
            lock (folders)
            {
                folders.Remove(folder);
            }
            folder.exists = false;
        }

        public IEnumerator GetEnumerator()
        {
            lock (folders)
            {
                return new List<SPFolder>(folders).GetEnumerator();
            }
        }
    }

    #endregion

    #region Files

    /// <summary>
    /// A file in a folder; in a library it is also a list item.
    /// </summary>
    [Serializable]
    public class SPFile
    {
        private readonly SPFolder folder;
        internal string name;
        internal byte[] content;
        internal SPListItem item;

        internal SPFile(SPFolder folder, string name, byte[] content)
        {
            this.folder = folder;
            this.name = name;
            this.content = content;
        }

        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// URL of the file relative to its web.
        /// </summary>
        public string Url
        {
            get { return SPFolder.WebRelative(folder.ParentWeb, ServerRelativeUrl); }
        }

        /// <summary>
        /// The file's list item (null for a file outside a library's items).
        /// </summary>
        public SPListItem Item
        {
            get { return item; }
        }

        /// <summary>
        /// A copy of the file's content.
        /// </summary>
        public byte[] OpenBinary()
        {
            return (byte[])content.Clone();
        }

        internal string ServerRelativeUrl
        {
            get { return folder.ServerRelativeUrl.TrimEnd('/') + "/" + name; }
        }
    }

    /// <summary>
    /// The files of a folder.
    /// </summary>
    [Serializable]
    public class SPFileCollection
    {
        /// <summary>
        /// Largest file the server takes (250 MB).
        /// </summary>
        private const long MaxFileSize = 250L * 1024 * 1024;

        private readonly SPFolder owner;
        private readonly List<SPFile> files = new List<SPFile>();

        internal SPFileCollection(SPFolder owner)
        {
            this.owner = owner;
        }

        public SPFile this[int index]
        {
            get
            {
                lock (files)
                {
                    return files[index];
                }
            }
        }

        /// <summary>
        /// The file with that name.
        /// </summary>
        public SPFile this[string urlOfFile]
        {
            get
            {
                SPFile file = Find(urlOfFile);
                if (file == null)
                {
                    throw new ArgumentException("Value does not fall within the expected range.");
                }
                return file;
            }
        }

        public int Count
        {
            get
            {
                lock (files)
                {
                    return files.Count;
                }
            }
        }

        /// <summary>
        /// Stores a file under that name; an existing file is replaced only with overwrite, and
        /// keeps its list item. A new file in a library gets a list item.
        /// </summary>
        public SPFile Add(string urlOfFile, byte[] file, bool overwrite)
        {
            if (file.LongLength > MaxFileSize)
            {
                throw new SPException("The specified file is larger than the maximum supported file size.");
            }
            lock (files)
            {
                SPFile existing = Find(urlOfFile);
                if (existing != null)
                {
                    if (!overwrite)
                    {
                        throw new SPException("A file with the name " + existing.ServerRelativeUrl + " already exists.");
                    }
                    existing.content = (byte[])file.Clone();
                    if (existing.item != null)
                    {
                        existing.item.Update();
                    }
                    return existing;
                }
                SPFile added = new SPFile(owner, urlOfFile, (byte[])file.Clone());
                files.Add(added);
                if (owner.holdsItems && owner.list is SPDocumentLibrary)
                {
                    added.item = owner.list.CreateItem(owner, null, added);
                }
                return added;
            }
        }

        /// <summary>
        /// Deletes the file that the name or URL (relative, server-relative or absolute) ends
        /// with, and its list item.
        /// </summary>
        public void Delete(string urlOfFile)
        {
            SPFile file = this[urlOfFile.Substring(urlOfFile.LastIndexOf('/') + 1)];
            if (file.item != null)
            {
                owner.list.DeleteItem(file.item);
            }
            else
            {
                Remove(file);
            }
        }

        /// <summary>
        /// The file with that name, or null.
        /// </summary>
        internal SPFile Find(string name)
        {
            lock (files)
            {
                return files.Find(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            }
        }

        internal void Remove(SPFile file)
        {
            lock (files)
            {
                files.Remove(file);
            }
        }
    }

    #endregion
}
