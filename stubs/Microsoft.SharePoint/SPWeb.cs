// Stand-in for SharePoint's server object model (Microsoft.SharePoint.dll), written from this
// project's callers: webs (SPWeb) and their list collections, held in memory.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// A web of an in-memory site collection. The site collection stores one SPWeb per web;
    /// opening it gives a copy that shares the stored web's lists, folders and permissions and
    /// carries the opener's user.
    /// </summary>
    [Serializable]
    public partial class SPWeb : SPSecurableObject, IDisposable
    {
        #region Fields

        private SPSite site;
        internal SPWeb parentWeb;
        internal string serverRelativeUrl;
        private SPListCollection lists;
        internal SPFolder rootFolder;
        private SPUser currentUser;

        #endregion

        #region Constructors

        /// <summary>
        /// A new, empty web: a root folder and no lists. The root web holds its own permissions;
        /// a subweb inherits its parent's.
        /// </summary>
        internal SPWeb(SPSite site, SPWeb parentWeb, string serverRelativeUrl)
        {
            this.site = site;
            this.parentWeb = parentWeb;
            this.serverRelativeUrl = serverRelativeUrl;
            lists = new SPListCollection(this);
            rootFolder = new SPFolder(this, null, null, "", false);
            currentUser = site.currentUser;
            if (parentWeb == null)
            {
                MakeUnique();
            }
        }

        /// <summary>
        /// This web as opened by a site object: same contents, that site's user.
        /// </summary>
        internal SPWeb OpenedBy(SPSite openingSite)
        {
            SPWeb opened = (SPWeb)MemberwiseClone();
            opened.site = openingSite;
            opened.currentUser = openingSite.currentUser;
            return opened;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The site collection this web was opened through.
        /// </summary>
        public SPSite Site
        {
            get { return site; }
        }

        /// <summary>
        /// The lists and libraries of this web.
        /// </summary>
        public SPListCollection Lists
        {
            get { return lists; }
        }

        /// <summary>
        /// The folders directly under the web's root folder (library folders, "Lists").
        /// </summary>
        public SPFolderCollection Folders
        {
            get { return rootFolder.SubFolders; }
        }

        /// <summary>
        /// The user the web was opened as.
        /// </summary>
        public SPUser CurrentUser
        {
            get { return currentUser; }
        }

        /// <summary>
        /// Users of the site collection.
        /// </summary>
        public SPUserCollection Users
        {
            get { return site.siteUsers; }
        }

        /// <summary>
        /// Every user known to the site collection.
        /// </summary>
        public SPUserCollection AllUsers
        {
            get { return site.siteUsers; }
        }

        /// <summary>
        /// Groups of the site collection.
        /// </summary>
        public SPGroupCollection Groups
        {
            get { return site.siteGroups; }
        }

        /// <summary>
        /// The role definitions permissions are given with.
        /// </summary>
        public SPRoleDefinitionCollection RoleDefinitions
        {
            get { return site.roleDefinitions; }
        }

        /// <summary>
        /// The content types lists of this web can take.
        /// </summary>
        public SPContentTypeCollection AvailableContentTypes
        {
            get { return site.availableContentTypes; }
        }

        /// <summary>
        /// Whether updates are allowed from a request that is not a form post. No request
        /// reaches the in-memory farm, so there is nothing for it to allow.
        /// </summary>
        public bool AllowUnsafeUpdates
        {
            set { }
        }

        internal override SPSecurableObject ParentSecurable
        {
            get { return parentWeb; }
        }

        internal override IEnumerable<SPSecurableObject> ChildSecurables
        {
            get
            {
                foreach (SPList list in lists)
                {
                    yield return list;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The site user with that logon name; a name not known yet is added to the site
        /// collection's users, as the server adds a resolved account.
        /// </summary>
        public SPUser EnsureUser(string logonName)
        {
            return site.EnsureSiteUser(logonName);
        }

        /// <summary>
        /// The folder at a server-relative URL in this web, or null.
        /// </summary>
        internal SPFolder FindFolder(string folderServerRelativeUrl)
        {
            string path = folderServerRelativeUrl.TrimEnd('/');
            string webPath = serverRelativeUrl.TrimEnd('/');
            if (!string.Equals(path, webPath, StringComparison.OrdinalIgnoreCase) && !path.StartsWith(webPath + "/", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            SPFolder folder = rootFolder;
            foreach (string segment in path.Substring(webPath.Length).Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                folder = folder.SubFolders.Find(segment);
                if (folder == null)
                {
                    return null;
                }
            }
            return folder;
        }

        /// <summary>
        /// Nothing is held outside the process, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }

    /// <summary>
    /// The lists and libraries of a web.
    /// </summary>
    [Serializable]
    public class SPListCollection : IEnumerable
    {
        private readonly SPWeb web;
        private readonly List<SPList> lists = new List<SPList>();

        internal SPListCollection(SPWeb web)
        {
            this.web = web;
        }

        /// <summary>
        /// The list with that title.
        /// </summary>
        public SPList this[string strListName]
        {
            get
            {
                lock (lists)
                {
                    SPList list = lists.Find(l => string.Equals(l.Title, strListName, StringComparison.OrdinalIgnoreCase));
                    if (list == null)
                    {
                        throw new ArgumentException("List '" + strListName + "' does not exist at site with URL '" + web.serverRelativeUrl + "'.");
                    }
                    return list;
                }
            }
        }

        /// <summary>
        /// The list with that ID.
        /// </summary>
        public SPList this[Guid uniqueID]
        {
            get
            {
                SPList list = Find(uniqueID);
                if (list == null)
                {
                    throw new SPException("List does not exist.\n\nThe page you selected contains a list that does not exist.  It may have been deleted by another user.");
                }
                return list;
            }
        }

        /// <summary>
        /// Creates a list from a template, with the template's fields, content types and view,
        /// and returns its ID.
        /// </summary>
        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            lock (lists)
            {
                if (lists.Exists(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new SPException("A list, survey, discussion board, or document library with the specified title already exists in this Web site.  Please choose another title.");
                }
                SPList list = SPList.IsLibraryTemplate(templateType) ? new SPDocumentLibrary(web, title, description, templateType) : new SPList(web, title, description, templateType);
                lists.Add(list);
                return list.ID;
            }
        }

        /// <summary>
        /// The list with that ID, or null.
        /// </summary>
        internal SPList Find(Guid id)
        {
            lock (lists)
            {
                return lists.Find(l => l.ID == id);
            }
        }

        public IEnumerator GetEnumerator()
        {
            lock (lists)
            {
                return new List<SPList>(lists).GetEnumerator();
            }
        }
    }
}
