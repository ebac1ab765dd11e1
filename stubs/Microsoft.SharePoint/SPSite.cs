// Stand-in for SharePoint's server object model (Microsoft.SharePoint.dll), written from this
// project's callers: the in-memory farm's site collections (SPSite), user tokens, SPException and
// the Administration classes. Nothing here touches the network: a site collection lives in this
// process and is created the first time its URL is opened. The farm is kept between runs in one
// file under the user's local application data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// A site collection of the in-memory farm. Every <c>new SPSite(url)</c> is a separate
    /// object that shares the stored site collection's webs, users and groups; only the user it
    /// runs as and the web the URL points at are its own.
    /// </summary>
    [Serializable]
    public class SPSite : IDisposable
    {
        #region Farm state

        /// <summary>
        /// The stored site collections of the farm, keyed by host, port and site path.
        /// </summary>
        private static readonly Dictionary<string, SPSite> FarmSites = new Dictionary<string, SPSite>();

        /// <summary>
        /// The file the farm's site collections are kept in between runs, by both programs and
        /// both object models.
        /// </summary>
        private static readonly string FarmFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SharePointFarm.bin");

        private static bool farmLoaded;

        /// <summary>
        /// ID the server gives its system account.
        /// </summary>
        internal const int SystemAccountId = 1073741823;

        #endregion

        #region Fields

        private string url;
        private string serverRelativeUrl;
        private string requestWebPath;
        internal SPUser currentUser;
        internal Dictionary<string, SPWeb> webs;
        internal SPUserCollection siteUsers;
        internal SPGroupCollection siteGroups;
        internal SPRoleDefinitionCollection roleDefinitions;
        internal SPContentTypeCollection availableContentTypes;
        internal SPWorkflowManager workflowManager;
        internal SPUser systemAccount;
        private SPWeb rootWeb;

        #endregion

        #region Constructors

        /// <summary>
        /// Opens the site collection that holds the URL, as the account running the process.
        /// </summary>
        public SPSite(string requestUrl)
            : this(requestUrl, null)
        {
        }

        /// <summary>
        /// Opens the site collection that holds the URL, as the token's user. Only URLs of this
        /// machine belong to the farm; any other URL throws.
        /// </summary>
        public SPSite(string requestUrl, SPUserToken userToken)
        {
            Uri uri = new Uri(requestUrl);
            if (!IsThisMachine(uri.Host))
            {
                throw new SPException("The Web application at " + requestUrl + " could not be found.");
            }
            Open(requestUrl, userToken);
        }

        private SPSite()
        {
        }

        /// <summary>
        /// Opens (and creates on first use) the site collection of any URL, for the client object
        /// model, which reaches every host.
        /// </summary>
        internal static SPSite OpenFromClient(string url)
        {
            SPSite site = new SPSite();
            site.Open(url, null);
            return site;
        }

        #endregion

        #region Opening

        private static bool IsThisMachine(string host)
        {
            return string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)
                || host == "127.0.0.1"
                || string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Splits the URL into the site collection (the host root, or /sites/name and /teams/name
        /// as managed paths) and the web path below it, gets or creates the stored site
        /// collection and takes over its shared state.
        /// </summary>
        private void Open(string requestUrl, SPUserToken userToken)
        {
            Uri uri = new Uri(requestUrl);
            int authorityLength = requestUrl.IndexOf("//", StringComparison.Ordinal) + 2;
            int pathStart = requestUrl.IndexOf('/', authorityLength);
            string authority = pathStart < 0 ? requestUrl : requestUrl.Substring(0, pathStart);
            string path = pathStart < 0 ? "" : requestUrl.Substring(pathStart);
            int query = path.IndexOfAny(new char[] { '?', '#' });
            if (query >= 0)
            {
                path = path.Substring(0, query);
            }
            List<string> segments = new List<string>(path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
            // A page at the end of the URL names no web.
            if (segments.Count > 0 && segments[segments.Count - 1].EndsWith(".aspx", StringComparison.OrdinalIgnoreCase))
            {
                segments.RemoveAt(segments.Count - 1);
            }
            string sitePath = "";
            if (segments.Count >= 2 && (string.Equals(segments[0], "sites", StringComparison.OrdinalIgnoreCase) || string.Equals(segments[0], "teams", StringComparison.OrdinalIgnoreCase)))
            {
                sitePath = "/" + segments[0] + "/" + segments[1];
                segments.RemoveRange(0, 2);
            }
            string key = (IsThisMachine(uri.Host) ? "localhost" : uri.Host.ToLowerInvariant()) + ":" + uri.Port + sitePath.ToLowerInvariant();
            SPSite stored;
            lock (FarmSites)
            {
                LoadFarm();
                if (!FarmSites.TryGetValue(key, out stored))
                {
                    stored = CreateSiteCollection(authority + sitePath, sitePath == "" ? "/" : sitePath);
                    FarmSites.Add(key, stored);
                }
            }
            url = authority + sitePath;
            serverRelativeUrl = stored.serverRelativeUrl;
            webs = stored.webs;
            siteUsers = stored.siteUsers;
            siteGroups = stored.siteGroups;
            roleDefinitions = stored.roleDefinitions;
            availableContentTypes = stored.availableContentTypes;
            workflowManager = stored.workflowManager;
            systemAccount = stored.systemAccount;
            requestWebPath = string.Join("/", segments.ToArray());
            currentUser = userToken == null ? EnsureSiteUser(Environment.UserDomainName + "\\" + Environment.UserName) : EnsureSiteUser(userToken.LoginName);
        }

        /// <summary>
        /// Reads the stored site collections the first time the farm is used, and has them written
        /// back when the process exits.
        /// </summary>
        private static void LoadFarm()
        {
            if (farmLoaded)
            {
                return;
            }
            farmLoaded = true;
            if (File.Exists(FarmFile))
            {
                using (FileStream stream = File.OpenRead(FarmFile))
                {
                    foreach (KeyValuePair<string, SPSite> stored in (Dictionary<string, SPSite>)new BinaryFormatter().Deserialize(stream))
                    {
                        FarmSites.Add(stored.Key, stored.Value);
                    }
                }
            }
            AppDomain.CurrentDomain.ProcessExit += delegate
            {
                lock (FarmSites)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FarmFile));
                    using (FileStream stream = File.Create(FarmFile))
                    {
                        new BinaryFormatter().Serialize(stream, FarmSites);
                    }
                }
            };
        }

        /// <summary>
        /// A new site collection: the system account and the creating user as its users, the
        /// built-in role definitions and content types, and a root web where the creator has
        /// full control.
        /// </summary>
        private static SPSite CreateSiteCollection(string url, string serverRelativeUrl)
        {
            SPSite site = new SPSite();
            site.url = url;
            site.serverRelativeUrl = serverRelativeUrl;
            site.webs = new Dictionary<string, SPWeb>();
            site.siteUsers = new SPUserCollection();
            site.siteGroups = new SPGroupCollection();
            site.roleDefinitions = new SPRoleDefinitionCollection();
            site.roleDefinitions.AddBuiltIn();
            site.availableContentTypes = SPContentTypeCollection.CreateBuiltIn();
            site.workflowManager = new SPWorkflowManager();
            site.systemAccount = new SPUser(SystemAccountId, "SHAREPOINT\\system", "System Account");
            site.siteUsers.Add(site.systemAccount);
            site.currentUser = site.EnsureSiteUser(Environment.UserDomainName + "\\" + Environment.UserName);
            SPWeb root = site.GetOrCreateWeb("");
            SPRoleAssignment owner = new SPRoleAssignment(site.currentUser);
            owner.RoleDefinitionBindings.Add(site.roleDefinitions.GetByType(SPRoleType.Administrator));
            root.RoleAssignments.Add(owner);
            return site;
        }

        /// <summary>
        /// The site user with that login name, added when it is not there yet.
        /// </summary>
        internal SPUser EnsureSiteUser(string loginName)
        {
            SPUser user = siteUsers.Find(loginName);
            if (user == null)
            {
                user = new SPUser(siteUsers.NextId(siteGroups), loginName, loginName);
                siteUsers.Add(user);
            }
            return user;
        }

        /// <summary>
        /// The stored web at a path relative to the site collection ("" for the root web),
        /// created together with any missing parent webs the first time it is asked for.
        /// </summary>
        internal SPWeb GetOrCreateWeb(string relativePath)
        {
            relativePath = relativePath.Trim('/');
            lock (webs)
            {
                SPWeb web;
                if (!webs.TryGetValue(relativePath.ToLowerInvariant(), out web))
                {
                    SPWeb parent = null;
                    if (relativePath != "")
                    {
                        int slash = relativePath.LastIndexOf('/');
                        parent = GetOrCreateWeb(slash < 0 ? "" : relativePath.Substring(0, slash));
                    }
                    string webUrl = (serverRelativeUrl == "/" ? "" : serverRelativeUrl) + (relativePath == "" ? "" : "/" + relativePath);
                    web = new SPWeb(this, parent, webUrl == "" ? "/" : webUrl);
                    webs.Add(relativePath.ToLowerInvariant(), web);
                }
                return web;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Absolute URL of the site collection, as the request spelled its host.
        /// </summary>
        public string Url
        {
            get { return url; }
        }

        /// <summary>
        /// The account the server runs as.
        /// </summary>
        public SPUser SystemAccount
        {
            get { return systemAccount; }
        }

        /// <summary>
        /// The top-level web, opened as this site's user.
        /// </summary>
        public SPWeb RootWeb
        {
            get
            {
                if (rootWeb == null)
                {
                    rootWeb = GetOrCreateWeb("").OpenedBy(this);
                }
                return rootWeb;
            }
        }

        /// <summary>
        /// The web application of this machine.
        /// </summary>
        public SPWebApplication WebApplication
        {
            get { return SPWebApplication.Local; }
        }

        /// <summary>
        /// Starts workflows on this site collection's items.
        /// </summary>
        public SPWorkflowManager WorkflowManager
        {
            get { return workflowManager; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The web the URL of this site pointed at.
        /// </summary>
        public SPWeb OpenWeb()
        {
            return GetOrCreateWeb(requestWebPath).OpenedBy(this);
        }

        /// <summary>
        /// The web at a URL relative to the site collection; a URL starting with "/" is
        /// server-relative.
        /// </summary>
        public SPWeb OpenWeb(string strUrl)
        {
            string path = strUrl ?? "";
            if (path.StartsWith("/", StringComparison.Ordinal) && serverRelativeUrl != "/")
            {
                if (string.Equals(path, serverRelativeUrl, StringComparison.OrdinalIgnoreCase))
                {
                    path = "";
                }
                else if (path.StartsWith(serverRelativeUrl + "/", StringComparison.OrdinalIgnoreCase))
                {
                    path = path.Substring(serverRelativeUrl.Length);
                }
            }
            return GetOrCreateWeb(path).OpenedBy(this);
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
    /// Identifies the user a site collection is opened as.
    /// </summary>
    public sealed class SPUserToken
    {
        internal SPUserToken(string loginName)
        {
            LoginName = loginName;
        }

        /// <summary>
        /// Login name of the user the token stands for.
        /// </summary>
        internal string LoginName { get; private set; }
    }

    /// <summary>
    /// Errors the server object model reports.
    /// </summary>
    public class SPException : Exception
    {
        public SPException(string message)
            : base(message)
        {
        }
    }
}

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// The farm, that is this process.
    /// </summary>
    public sealed class SPFarm
    {
        internal static readonly SPFarm Local = new SPFarm();

        private SPFarm()
        {
        }

        /// <summary>
        /// Build version of the farm: the version of this server object model.
        /// </summary>
        public Version BuildVersion
        {
            get { return typeof(SPFarm).Assembly.GetName().Version; }
        }
    }

    /// <summary>
    /// The one web application of the in-memory farm, serving this machine's URLs.
    /// </summary>
    public class SPWebApplication
    {
        internal static readonly SPWebApplication Local = new SPWebApplication();

        private SPWebApplication()
        {
        }

        /// <summary>
        /// The farm the web application belongs to.
        /// </summary>
        public SPFarm Farm
        {
            get { return SPFarm.Local; }
        }
    }
}
