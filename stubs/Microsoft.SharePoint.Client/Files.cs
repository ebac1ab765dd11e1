// Stand-in for SharePoint's client object model (Microsoft.SharePoint.Client.dll): folders and files,
// written from this project's callers. Each Folder and File is a view over a server SPFolder / SPFile.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace Microsoft.SharePoint.Client
{
    #region Folders

    /// <summary>
    /// Like the other proxies here, Folder reads the server SPFolder directly, so Name or
    /// ServerRelativeUrl can be read without Load or ExecuteQuery, unlike the library, which throws
    /// PropertyOrFieldNotInitializedException for properties that were not loaded.
    /// </summary>
    public class Folder : ClientObject
    {
        private FileCollection files;
        private FolderCollection folders;
        private Folder parentFolder;

        /// <summary>
        /// The list the folder belongs to.
        /// </summary>
        internal List ParentList;

        internal SPFolder SPFolder
        {
            get { return (SPFolder)ServerObject; }
        }

        public string Name
        {
            get { return SPFolder.Name; }
        }

        public string ServerRelativeUrl
        {
            get { return SPFolder.ServerRelativeUrl; }
        }

        public FileCollection Files
        {
            get
            {
                if (files == null)
                {
                    files = Child<FileCollection>(() => SPFolder.Files);
                    files.Folder = this;
                }
                return files;
            }
        }

        public FolderCollection Folders
        {
            get
            {
                if (folders == null)
                {
                    folders = Child<FolderCollection>(() => SPFolder.SubFolders);
                    folders.Folder = this;
                }
                return folders;
            }
        }

        public Folder ParentFolder
        {
            get
            {
                if (parentFolder == null)
                {
                    parentFolder = Child<Folder>(() => SPFolder.ParentFolder);
                    parentFolder.ParentList = ParentList;
                }
                return parentFolder;
            }
        }

        public void Update()
        {
            Context.AddQuery(() => SPFolder.Update());
        }
    }

    public class FolderCollection : ClientObjectCollection<Folder>
    {
        /// <summary>
        /// The folder whose subfolders these are.
        /// </summary>
        internal Folder Folder;

        internal override IEnumerable<Folder> FetchItems()
        {
            return ((SPFolderCollection)ServerObject).Cast<SPFolder>().Select(f =>
            {
                Folder folder = Wrap<Folder>(f);
                folder.ParentList = Folder.ParentList;
                return folder;
            }).ToList();
        }
    }

    #endregion

    #region Files

    public class File : ClientObject
    {
        private ListItem listItemAllFields;

        /// <summary>
        /// The folder holding the file.
        /// </summary>
        internal Folder Folder;

        internal SPFile SPFile
        {
            get { return (SPFile)ServerObject; }
        }

        public string Name
        {
            get { return SPFile.Name; }
        }

        public string ServerRelativeUrl
        {
            get { return SPFile.ServerRelativeUrl; }
        }

        /// <summary>
        /// The list item that carries the file's fields.
        /// </summary>
        public ListItem ListItemAllFields
        {
            get { return listItemAllFields ?? (listItemAllFields = Folder.ParentList.NewItem(() => SPFile.Item)); }
        }

        /// <summary>
        /// Reads the file at this server-relative URL at once (it is not queued).
        /// </summary>
        public static FileInformation OpenBinaryDirect(ClientContext context, string serverRelativeUrl)
        {
            int slash = serverRelativeUrl.LastIndexOf('/');
            SPFolder folder = context.Web.SPWeb.FindFolder(serverRelativeUrl.Substring(0, Math.Max(slash, 0)));
            SPFile file = folder == null ? null : folder.Files.Find(serverRelativeUrl.Substring(slash + 1));
            if (file == null)
            {
                throw new WebException("The remote server returned an error: (404) Not Found.");
            }
            return new FileInformation(new MemoryStream(file.OpenBinary()));
        }
    }

    public class FileCollection : ClientObjectCollection<File>
    {
        /// <summary>
        /// The folder holding these files.
        /// </summary>
        internal Folder Folder;

        internal SPFileCollection SPFiles
        {
            get { return (SPFileCollection)ServerObject; }
        }

        internal override IEnumerable<File> FetchItems()
        {
            List<File> result = new List<File>();
            for (int i = 0; i < SPFiles.Count; i++)
            {
                File file = Wrap<File>(SPFiles[i]);
                file.Folder = Folder;
                result.Add(file);
            }
            return result;
        }

        /// <summary>
        /// Uploads the file when the query runs.
        /// </summary>
        public File Add(FileCreationInformation parameters)
        {
            File file = Child<File>(null);
            file.Folder = Folder;
            string url = parameters.Url;
            byte[] content = parameters.Content;
            bool overwrite = parameters.Overwrite;
            Context.AddQuery(() => file.Bind(SPFiles.Add(url, content, overwrite)));
            return file;
        }
    }

    /// <summary>
    /// The library's class also has a ContentStream property for uploading from a stream; this stub
    /// takes the content only as a byte array.
    /// </summary>
    public sealed class FileCreationInformation
    {
        public byte[] Content { get; set; }

        public bool Overwrite { get; set; }

        public string Url { get; set; }
    }

    /// <summary>
    /// This stub holds the whole file in a MemoryStream and offers no ETag, unlike the library's
    /// FileInformation, which also carries an ETag.
    /// </summary>
    public class FileInformation : IDisposable
    {
        internal FileInformation(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; private set; }

        public void Dispose()
        {
            Stream.Dispose();
        }
    }

    #endregion
}
