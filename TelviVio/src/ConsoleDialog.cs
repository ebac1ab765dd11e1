/*
 * Loads a saved transfer job from an XML settings file, overlays the logins, passwords and flags
 * given on the console, validates the settings, and then runs the job against one or two
 * SharePoint sites. ParseInput deserializes into CurrentInfo and calls FullInputCheck, which calls
 * CheckAccessToServer for the first site and, for list-to-list jobs, the second.
 * CheckAccessToServer reaches each site either through the server object model (SPCheckAccess) or
 * through the client object model (ClientContextCheckAccess). Those methods leave user tokens,
 * credentials, connection types and the generic-type flags in the locked properties. StartProcess
 * reads that state, so it must only run after ParseInput has returned true.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client;

namespace TelviVio
{
    using System.DirectoryServices.AccountManagement;
    using System.IO;
    using System.Xml.Linq;

    using JaldaFen.ProceedureDialog;
    using JaldaFen.ProceedureDialog.MsOnlineClaims;

    /// <summary>
    /// Holds the job state shared between the checking and processing steps. Each property has its
    /// own lock object. The lock covers only the read or write of the reference, not the contents
    /// of the object it points to, so members of CurrentInfo and items of the list properties are
    /// read and changed without any lock.
    /// </summary>
    internal class ConsoleDialog
    {
        /// <summary>
        /// Guards only the CurrentInfo reference; ParseInput assigns it once and then sets many of
        /// its members directly through the getter.
        /// </summary>
        private object CurrentInfo_locker = new object();
        private InfoForShare сurrentInfo;
        /// <summary>
        /// Null until ParseInput has deserialized the settings file, so every other method here,
        /// which dereferences it without a null check, throws NullReferenceException if called
        /// first.
        /// </summary>
        public InfoForShare CurrentInfo
        {
            get
            {
                InfoForShare result;
                lock (CurrentInfo_locker)
                {
                    result = сurrentInfo;
                }
                return result;
            }
            set
            {
                lock (CurrentInfo_locker)
                {
                    сurrentInfo = value;
                }
            }
        }

        /// <summary>
        /// Lock for the first site's SharePoint user token.
        /// </summary>
        private object CurrentFirstUserToken_locker = new object();
        private SPUserToken _CurrentFirstUserToken;
        /// <summary>
        /// Set only by SPCheckAccess, so it stays null when the first site is reached only through
        /// ClientContext; StartProcess passes it to the processing objects either way.
        /// </summary>
        public SPUserToken CurrentFirstUserToken
        {
            get
            {
                SPUserToken result;
                lock (CurrentFirstUserToken_locker)
                {
                    result = _CurrentFirstUserToken;
                }
                return result;
            }
            set
            {
                lock (CurrentFirstUserToken_locker)
                {
                    _CurrentFirstUserToken = value;
                }
            }
        }

        /// <summary>
        /// Lock for the first site's network credentials.
        /// </summary>
        private object CurrentFirstUserCredentials_locker = new object();
        private NetworkCredential _CurrentFirstUserCredentials;
        /// <summary>
        /// Set by ClientContextCheckAccess only after a query with these credentials has succeeded,
        /// either plainly or through the claims helper.
        /// </summary>
        public NetworkCredential CurrentFirstUserCredentials
        {
            get
            {
                NetworkCredential result;
                lock (CurrentFirstUserCredentials_locker)
                {
                    result = _CurrentFirstUserCredentials;
                }
                return result;
            }
            set
            {
                lock (CurrentFirstUserCredentials_locker)
                {
                    _CurrentFirstUserCredentials = value;
                }
            }
        }

        /// <summary>
        /// Lock for the first site's connection-style flag.
        /// </summary>
        private object IsFirstSiteHasGenericType_locker = new object();
        private bool _IsFirstSiteHasGenericType = true;
        /// <summary>
        /// Starts true; ClientContextCheckAccess sets it true when plain credentials work and false
        /// when the 403 retry through MsOnlineClaimsHelper was needed. StartProcess reads it to
        /// rebuild the same kind of connection.
        /// </summary>
        public bool IsFirstSiteHasGenericType
        {
            get
            {
                bool result;
                lock (IsFirstSiteHasGenericType_locker)
                {
                    result = _IsFirstSiteHasGenericType;
                }
                return result;
            }
            set
            {
                lock (IsFirstSiteHasGenericType_locker)
                {
                    _IsFirstSiteHasGenericType = value;
                }
            }
        }


        /// <summary>
        /// Lock for the second site's user token; the second-site members mirror the first-site
        /// ones.
        /// </summary>
        private object CurrentSecondUserToken_locker = new object();
        private SPUserToken _CurrentSecondUserToken;
        /// <summary>
        /// Filled only when the second site is checked, which FullInputCheck does only for
        /// DataTypes.List jobs.
        /// </summary>
        public SPUserToken CurrentSecondUserToken
        {
            get
            {
                SPUserToken result;
                lock (CurrentSecondUserToken_locker)
                {
                    result = _CurrentSecondUserToken;
                }
                return result;
            }
            set
            {
                lock (CurrentSecondUserToken_locker)
                {
                    _CurrentSecondUserToken = value;
                }
            }
        }

        /// <summary>
        /// Lock for the second site's network credentials.
        /// </summary>
        private object CurrentSecondUserCredentials_locker = new object();
        private NetworkCredential _CurrentSecondUserCredentials;
        /// <summary>
        /// Stays null for file jobs, because the second site is never checked for them.
        /// </summary>
        public NetworkCredential CurrentSecondUserCredentials
        {
            get
            {
                NetworkCredential result;
                lock (CurrentSecondUserCredentials_locker)
                {
                    result = _CurrentSecondUserCredentials;
                }
                return result;
            }
            set
            {
                lock (CurrentSecondUserCredentials_locker)
                {
                    _CurrentSecondUserCredentials = value;
                }
            }
        }

        /// <summary>
        /// Lock for the second site's connection-style flag.
        /// </summary>
        private object IsSecondSiteHasGenericType_locker = new object();
        private bool _IsSecondSiteHasGenericType = true;
        /// <summary>
        /// Starts true and keeps that value for file jobs; for list-to-list jobs
        /// ClientContextCheckAccess sets it the same way as the first-site flag.
        /// </summary>
        public bool IsSecondSiteHasGenericType
        {
            get
            {
                bool result;
                lock (IsSecondSiteHasGenericType_locker)
                {
                    result = _IsSecondSiteHasGenericType;
                }
                return result;
            }
            set
            {
                lock (IsSecondSiteHasGenericType_locker)
                {
                    _IsSecondSiteHasGenericType = value;
                }
            }
        }


        /// <summary>
        /// Lock for the list collection reference.
        /// </summary>
        private object CurrentSPListCollection_locker = new object();
        private SPListCollection _CurrentSPListCollection;
        /// <summary>
        /// Guarded like the other properties; only the reference swap is atomic, not enumeration of
        /// the collection.
        /// </summary>
        public SPListCollection CurrentSPListCollection
        {
            get
            {
                SPListCollection result;
                lock (CurrentSPListCollection_locker)
                {
                    result = _CurrentSPListCollection;
                }
                return result;
            }
            set
            {
                lock (CurrentSPListCollection_locker)
                {
                    _CurrentSPListCollection = value;
                }
            }
        }

        /// <summary>
        /// Lock for the list of list names.
        /// </summary>
        private object CurrentListsNamesList_locker = new object();
        private List<string> _CurrentListsNamesList;
        /// <summary>
        /// The getter hands out the same List instance it holds, so a caller that adds or removes
        /// names changes the shared list outside the lock.
        /// </summary>
        public List<string> CurrentListsNamesList
        {
            get
            {
                List<string> result;
                lock (CurrentListsNamesList_locker)
                {
                    result = _CurrentListsNamesList;
                }
                return result;
            }
            set
            {
                lock (CurrentListsNamesList_locker)
                {
                    _CurrentListsNamesList = value;
                }
            }
        }


        /// <summary>
        /// Set by CheckAccessToServer. It is SPSiteConnection when the URL opens through the server object
        /// model on this machine, and ClientContext when that fails with "could not be found".
        /// </summary>
        private object FirstSiteConnectionType_locker = new object();
        /// <summary>
        /// Backing field; until CheckAccessToServer assigns it, it holds the enum's default value.
        /// </summary>
        private ConnectionTypes _FirstSiteConnectionType;
        public ConnectionTypes FirstSiteConnectionType
        {
            get
            {
                ConnectionTypes result;
                lock (FirstSiteConnectionType_locker)
                {
                    result = _FirstSiteConnectionType;
                }
                return result;
            }
            set
            {
                lock (FirstSiteConnectionType_locker)
                {
                    _FirstSiteConnectionType = value;
                }
            }
        }

        /// <summary>
        /// Lock for the second site's connection type.
        /// </summary>
        private object SecondSiteConnectionType_locker = new object();
        private ConnectionTypes _SecondSiteConnectionType;
        /// <summary>
        /// Assigned only when CheckAccessToServer(false, ...) runs; StartProcess still compares it
        /// in the list-to-list discussion-board case, after FullInputCheck has set it.
        /// </summary>
        public ConnectionTypes SecondSiteConnectionType
        {
            get
            {
                ConnectionTypes result;
                lock (SecondSiteConnectionType_locker)
                {
                    result = _SecondSiteConnectionType;
                }
                return result;
            }
            set
            {
                lock (SecondSiteConnectionType_locker)
                {
                    _SecondSiteConnectionType = value;
                }
            }
        }

        /// <summary>
        /// Proves access through the server object model, so it only works where SPSite can open
        /// the URL. For an explicit login it looks the user up as the system account, validates the
        /// password against the domain, then opens the web with that user's token; for the current
        /// user it takes the web's CurrentUser token. It always returns an empty string; failures
        /// arrive as exceptions for CheckAccessToServer to log and return.
        /// </summary>
        private string SPCheckAccess(bool IsFirstSiteShouldBeChecked)
        {
            string SiteCollectionUrl = IsFirstSiteShouldBeChecked ? CurrentInfo.FirstSiteUrl : CurrentInfo.SecondSiteUrl;
            // && binds tighter than ||, so this reads (first site and first current user) or
            // (second site and second current user).
            bool IsCurrentUserSelected = IsFirstSiteShouldBeChecked && CurrentInfo.IsFirstCurrentUserSelected || !IsFirstSiteShouldBeChecked && CurrentInfo.IsSecondCurrentUserSelected;
            if (!IsCurrentUserSelected)
            {
                string login = IsFirstSiteShouldBeChecked ? CurrentInfo.FirstUserLogin : CurrentInfo.SecondUserLogin;
                string pass = IsFirstSiteShouldBeChecked ? CurrentInfo.FirstUserPass : CurrentInfo.SecondUserPass;
                string userDomain = "";
                //if you have domain name, like Domain\login than you will have Domain and would not have to get Domain from SPSite
                if (login.IndexOf('\\') >= 0)
                {
                    userDomain = login.Substring(0, login.IndexOf('\\'));
                    // Continuing the example, the length is 11, so Substring(7, 11 - 6 - 1) =
                    // "user"; for "A\B\C" the login keeps "B\C".
                    login = login.Substring(login.IndexOf('\\') + 1, login.Length - login.IndexOf('\\') - 1);
                }
                else
                {
                    // With no domain in the login, the domain is that of the account running the
                    // process.
                    userDomain = Environment.UserDomainName;
                }
                // Assigned inside the system-account block; if the lookup throws, control leaves
                // the method and no token property is changed.
                SPUserToken UserToken = null;
                using (SPSite site = new SPSite(SiteCollectionUrl))
                {
                    // The system account token lets AllUsers be read even if the process account
                    // itself may not list users.
                    SPUserToken systemToken = site.SystemAccount.UserToken;
                    // Reopens the same URL as the system account, so systemSite.Url is the site
                    // collection's URL used to cut the web path below.
                    using (SPSite systemSite = new SPSite(SiteCollectionUrl, systemToken))
                    {
                        using (SPWeb systemWeb = systemSite.OpenWeb(SiteCollectionUrl.Remove(0, systemSite.Url.Length)))
                        {
                            // The key is always built as domain + "\" + login. A missing user
                            // surfaces as an exception, and FullInputCheck reports the message
                            // "User cannot be found." as an invalid username.
                            UserToken = systemWeb.AllUsers[userDomain + "\\" + login].UserToken;

                            // The token lookup runs before the password check, so an unknown user
                            // is reported before a wrong password.
                            PrincipalContext principalContext = new PrincipalContext(ContextType.Domain, userDomain);
                            if (!principalContext.ValidateCredentials(login, pass))
                            {
                                // FullInputCheck matches this exact text to report an invalid
                                // password instead of throwing.
                                throw new Exception("Invalid Password");
                            }
                        }
                    }
                }

                // Opening the site and web with the user's own token is the actual access test;
                // the token is stored only after OpenWeb succeeds.
                using (SPSite userSite = new SPSite(SiteCollectionUrl, UserToken))
                {
                    using (userSite.OpenWeb(SiteCollectionUrl.Remove(0, userSite.Url.Length)))
                    {
                        // Which property gets the token depends only on the site flag.
                        if (IsFirstSiteShouldBeChecked)
                        {
                            CurrentFirstUserToken = UserToken;
                        }
                        else
                        {
                            CurrentSecondUserToken = UserToken;
                        }
                    }
                }
            }
            else
            {
                // The current-user path opens the site under the identity running the process.
                using (SPSite UserSite = new SPSite(SiteCollectionUrl))
                {
                    using (SPWeb UserWeb = UserSite.OpenWeb(SiteCollectionUrl.Remove(0, UserSite.Url.Length)))
                    {
                        if (IsFirstSiteShouldBeChecked)
                        {
                            // CurrentUser here is the account the process runs under, as
                            // SharePoint resolves it.
                            CurrentFirstUserToken = UserWeb.CurrentUser.UserToken;
                        }
                        else
                        {
                            CurrentSecondUserToken = UserWeb.CurrentUser.UserToken;
                        }
                    }
                }
            }
            // Reached only when no exception was thrown.
            return "";
        }

        /// <summary>
        /// Proves access through the client object model. It first queries the site with a plain
        /// NetworkCredential; if that fails with the exact 403 message it retries with
        /// MsOnlineClaimsHelper attached to each request and records that through the generic-type
        /// flag. On success it stores the credentials for StartProcess. It then logs the server
        /// version and returns an empty string, or the message of a version failure. Any other
        /// exception propagates to the caller.
        /// </summary>
        public string ClientContextCheckAccess(bool IsFirstSiteShouldBeChecked)
        {
            string SiteCollectionUrl = IsFirstSiteShouldBeChecked ? CurrentInfo.FirstSiteUrl : CurrentInfo.SecondSiteUrl;            
            string login = "";
            string pass = "";
            // Same selection as in SPCheckAccess, written with the conditional operator.
            bool IsCurrentUserSelected = IsFirstSiteShouldBeChecked ? CurrentInfo.IsFirstCurrentUserSelected : CurrentInfo.IsSecondCurrentUserSelected;
            if (IsFirstSiteShouldBeChecked)
            {
                login = CurrentInfo.FirstUserLogin;
                pass = CurrentInfo.FirstUserPass;
            }
            else
            {
                login = CurrentInfo.SecondUserLogin;
                pass = CurrentInfo.SecondUserPass;
            }
            // The context is disposed at the end of this method; only the credentials and the flag
            // outlive it.
            using (ClientContext clientContext = new ClientContext(SiteCollectionUrl))
            {
                NetworkCredential currentUserCredentials;
                // For the current user the process's default credentials are used as they are.
                if (IsCurrentUserSelected)
                {
                    currentUserCredentials = CredentialCache.DefaultCredentials.GetCredential(new Uri(SiteCollectionUrl), "Basic");
                }
                else
                {
                    string currentDomain = "";
                    //if you have domain name, like Domain\login than you will have Domain and would not have to get Domain from SPSite
                    string userLogin = login;
                    if (userLogin.IndexOf('\\') >= 0)
                    {
                        currentDomain = userLogin.Substring(0, userLogin.IndexOf('\\'));
                        userLogin = userLogin.Substring(userLogin.IndexOf('\\') + 1, userLogin.Length - userLogin.IndexOf('\\') - 1);
                    }
                    else
                    {
                        // Without a domain in the login, the domain comes from the default
                        // credentials' Domain property, whereas SPCheckAccess uses
                        // Environment.UserDomainName.
                        currentDomain = CredentialCache.DefaultCredentials.GetCredential(new Uri(SiteCollectionUrl), "Basic").Domain;
                    }
                    currentUserCredentials = new NetworkCredential(userLogin, pass, currentDomain);
                }
                try
                {
                    // Loading Site and executing forces one round trip, so success means the
                    // server accepted these credentials.
                    clientContext.Credentials = currentUserCredentials;
                    Site clientContextSite = clientContext.Site;                    
                    clientContext.Load(clientContextSite);
                    clientContext.ExecuteQuery();

                    if (IsFirstSiteShouldBeChecked)
                    {
                        // True marks the plain-credential path, which StartProcess repeats without
                        // the claims helper.
                        IsFirstSiteHasGenericType = true;
                        CurrentFirstUserCredentials = currentUserCredentials;
                    }
                    else
                    {
                        IsSecondSiteHasGenericType = true;
                        CurrentSecondUserCredentials = currentUserCredentials;
                    }                    
                }
                catch (Exception ex)
                {
                    // Compared as the exact full text, so a 403 worded any other way, or any other
                    // error, is rethrown.
                    if (ex.Message == "The remote server returned an error: (403) Forbidden.")
                    {
                        if (IsCurrentUserSelected)
                        {
                            currentUserCredentials = CredentialCache.DefaultCredentials.GetCredential(new Uri(SiteCollectionUrl), "Basic");
                        }
                        else
                        {
                            // Unlike the first attempt, the retry passes the login unsplit, domain
                            // prefix included, and sets no domain.
                            currentUserCredentials = new NetworkCredential(login, pass);
                        }
                        // The helper receives the URL, user name and password, and its handler is
                        // subscribed to ExecutingWebRequest so it runs for each request this
                        // context sends.
                        MsOnlineClaimsHelper claimsHelper = new MsOnlineClaimsHelper(SiteCollectionUrl, currentUserCredentials.UserName, currentUserCredentials.Password);
                        clientContext.ExecutingWebRequest += new EventHandler<WebRequestEventArgs>(claimsHelper.clientContext_ExecutingWebRequest);
                        clientContext.Credentials = currentUserCredentials;
                        Site clientContextSite = clientContext.Site;
                        clientContext.Load(clientContextSite);
                        try
                        {
                            // The retry has its own try so its failure can be translated before
                            // leaving the method.
                            clientContext.ExecuteQuery();
                        }
                        catch (Exception ex1)
                        {
                            // A null-reference message from the retry is reported to callers as an
                            // unauthorized error instead.
                            if (ex1.Message == "Object reference not set to an instance of an object.")
                            {
                                throw new Exception("The remote server returned an error: (401) Unauthorized.");
                            }
                            throw ex1;
                        }
                        if (IsFirstSiteShouldBeChecked)
                        {
                            // False marks the claims path; StartProcess builds its contexts with
                            // the helper when it sees this.
                            IsFirstSiteHasGenericType = false;
                            CurrentFirstUserCredentials = currentUserCredentials;
                        }
                        else
                        {
                            IsSecondSiteHasGenericType = false;
                            CurrentSecondUserCredentials = currentUserCredentials;
                        }                                                
                    }
                    else
                    {
                        throw ex;
                    }
                }
                // ServerVersion is read in its own try, so a failure here leaves the stored
                // credentials in place and is returned as a message instead of thrown.
                try
                {
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tSharePoint version - " + clientContext.ServerVersion.Major.ToString());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error retrieving SharePoint version. See log file for details.");
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tCan't get a version of the SP server : '" + ex.Message + "'");
                    // CheckAccessToServer ignores this return on its SPSite path but returns it on
                    // its ClientContext path, where FullInputCheck treats any unknown non-empty
                    // message as fatal.
                    return ex.Message;                                                            
                }
                return "";
            }
        }

        /// <summary>
        /// Chooses how a site is reached and runs the matching access checks. If SPSite can open
        /// the URL, the site is marked SPSiteConnection and both SPCheckAccess and
        /// ClientContextCheckAccess run, so both a token and credentials are stored. If SPSite
        /// reports that the web application could not be found, the site is marked ClientContext
        /// and only the client check runs. An empty string means success; any exception is logged
        /// and returned as its message.
        /// </summary>
        public string CheckAccessToServer(bool IsFirstSiteShouldBeChecked, bool isDiscussionMode = false)
        {
            string SiteCollectionUrl = IsFirstSiteShouldBeChecked ? CurrentInfo.FirstSiteUrl : CurrentInfo.SecondSiteUrl;
            try
            {
                try
                {
                    if (isDiscussionMode)
                    {
                        // Discussion mode throws the same text the not-found test below looks for,
                        // so control goes straight to the ClientContext branch even on a machine
                        // where SPSite would work.
                        throw new Exception("The Web application at " + SiteCollectionUrl + " could not be found");
                    }
                    // The SPSite is opened and disposed only as a probe; its constructor throws
                    // for a URL this farm does not serve.
                    using (SPSite site = new SPSite(SiteCollectionUrl))
                    {
                        ;
                    }
                    if (IsFirstSiteShouldBeChecked)
                    {
                        FirstSiteConnectionType = ConnectionTypes.SPSiteConnection;
                    }
                    else
                    {
                        SecondSiteConnectionType = ConnectionTypes.SPSiteConnection;
                    }
                    // SPCheckAccess runs first, so a bad username or password is reported from it
                    // before the client check runs.
                    string result = SPCheckAccess(IsFirstSiteShouldBeChecked);
                    // Its return value is dropped here, but its exceptions still reach the outer
                    // catch.
                    ClientContextCheckAccess(IsFirstSiteShouldBeChecked);
                    return result;
                }
                catch (Exception ex)
                {
                    // The test includes the URL exactly as configured, so the text must name the
                    // same URL string.
                    if (ex.Message.Contains("The Web application at " + SiteCollectionUrl + " could not be found"))
                    {
                        if (IsFirstSiteShouldBeChecked)
                        {
                            FirstSiteConnectionType = ConnectionTypes.ClientContext;
                        }
                        else
                        {
                            SecondSiteConnectionType = ConnectionTypes.ClientContext;
                        }
                        // Only the client path runs here, so the token property for this site is
                        // not set.
                        return ClientContextCheckAccess(IsFirstSiteShouldBeChecked);
                    }
                    // Any other failure is passed to the outer catch, which logs it and returns
                    // its message.
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tConnection to server failed with exception: '" + ex.Message + "'");
                // Callers compare this message against known texts to choose between a retry
                // prompt and a fatal error.
                return ex.Message;
            }
        }

        /// <summary>
        /// Validates the loaded settings in a fixed order: URLs and logins, site access (which also
        /// fills the tokens, credentials and connection types), list names, file and container
        /// combinations, IfExistsAction, then the column mapping. It returns false only for a bad
        /// username or password; every other problem throws, and ParseInput catches it. Because
        /// access is checked early, a missing list name is reported only after the sites have been
        /// contacted.
        /// </summary>
        private bool FullInputCheck()
        {
            if (string.IsNullOrEmpty(CurrentInfo.FirstSiteUrl))
            {
                throw new Exception("FirstSiteUrl is null or empty");
            }
            // ParseInput sets the selection flag from login == null, so an empty-string login
            // counts as an explicit login and fails this check.
            if (!CurrentInfo.IsFirstCurrentUserSelected)
            {
                if (string.IsNullOrEmpty(CurrentInfo.FirstUserLogin) || string.IsNullOrEmpty(CurrentInfo.FirstUserPass))
                {
                    throw new Exception(@"IsFirstCurrentUserSelected is false, but FirstUserLogin or FirstUserPass are 
                                      null or empty");
                }
            }
            // The second site's URL and login are required only for list-to-list jobs.
            if (CurrentInfo.DataContainerType == DataTypes.List)
            {
                if (string.IsNullOrEmpty(CurrentInfo.SecondSiteUrl) || !CurrentInfo.IsSecondCurrentUserSelected && 
                    (string.IsNullOrEmpty(CurrentInfo.SecondUserLogin) || string.IsNullOrEmpty(CurrentInfo.SecondUserPass)))
                {
                    throw new Exception(@"SecondSiteUrl is null or empty or IsSecondCurrentUserSelected is false, but SecondUserLogin or
                                          SecondUserPass are null or empty");
                }
            }
            // Checks the first site; this also stores its token, credentials and connection type
            // for StartProcess.
            string serverAccessException = CheckAccessToServer(true);
            string serverStr;
            // On import the first site is the target and on export the source, matching how
            // ParseInput assigns the logins.
            if (CurrentInfo.IsImportTypeOfOperation)
            {
                serverStr = "target";
            }
            else
            {
                serverStr = "source";
            }
            // An empty result continues, the two known login messages give a console message and
            // false, and any other message is rethrown as an exception.
            switch (serverAccessException)
            {
                case "":
                    break;
                // This text is the message the AllUsers lookup in SPCheckAccess fails with.
                case "User cannot be found.":
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tInvalid username for " + serverStr + " server. Please try again.");
                    Console.WriteLine("Invalid username for " + serverStr + " server. Please try again.");
                    return false;
                // This text is thrown by SPCheckAccess when domain validation fails.
                case "Invalid Password":
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tIvalid password for " + serverStr + " server. Please try again.");
                    Console.WriteLine("Ivalid password for " + serverStr + " server. Please try again.");
                    return false;
                default:
                    throw new Exception(serverAccessException);
            }
            // The second site is checked only for list-to-list jobs, and its role label is the
            // reverse of the first site's.
            if (CurrentInfo.DataContainerType == DataTypes.List)
            {                
                serverAccessException = CheckAccessToServer(false);
                if (CurrentInfo.IsImportTypeOfOperation)
                {
                    serverStr = "source";
                }
                else
                {
                    serverStr = "target";
                }
                // Same handling as for the first site.
                switch (serverAccessException)
                {
                    case "":
                        break;
                    case "User cannot be found.":
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tInvalid username for " + serverStr + " server. Please try again.");
                        Console.WriteLine("Invalid username for " + serverStr + " server. Please try again.");
                        return false;
                    case "Invalid Password":
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tIvalid password for " + serverStr + " server. Please try again.");
                        Console.WriteLine("Ivalid password for " + serverStr + " server. Please try again.");
                        return false;
                    default:
                        throw new Exception(serverAccessException);
                }

            }
            // Import needs a target list name and export a source list name.
            if (CurrentInfo.IsImportTypeOfOperation)
            {
                if (string.IsNullOrEmpty(CurrentInfo.TargetListName))
                {
                    throw new Exception(@"TargetListName is null or empty while IsImportTypeOfOperation is true");
                }
            }
            else
            {
                if (string.IsNullOrEmpty(CurrentInfo.SourceListName))
                {
                    throw new Exception(@"SourceListName is null or empty while IsImportTypeOfOperation is false");
                }
            }
            // List-to-list jobs need both names.
            if (CurrentInfo.DataContainerType == DataTypes.List)
            {
                if (string.IsNullOrEmpty(CurrentInfo.TargetListName) || string.IsNullOrEmpty(CurrentInfo.SourceListName))
                {
                    throw new Exception(@"TargetListName or SourceListName are null or empty while DataContainerType == DataTypes.List");
                }
            }
            switch (CurrentInfo.DataContainerType)
            {
                case DataTypes.File:
                    // A new destination list can only be created from an XML file.
                    if (CurrentInfo.IsNewDestinationListShouldBeCreated && CurrentInfo.FileDataContainerType != FileDataContainerTypes.XML)
                    {
                        throw new Exception(@"CurrentInfo.FileDataContainerType != FileDataContainerTypes.XML while 
                                              CurrentInfo.DataContainerType == DataTypes.File and 
                                              CurrentInfo.IsNewDestinationListShouldBeCreated is true");
                    }
                    // For list data kept in a file: Folder is not allowed, FilePath is required,
                    // CSV also needs a separator and a quote, and on import the file must already
                    // exist.
                    if (CurrentInfo.SourceOperationType == OperationTypes.List)
                    {
                        if (CurrentInfo.FileDataContainerType == FileDataContainerTypes.Folder)
                        {
                            throw new Exception(@"CurrentInfo.FileDataContainerType == FileDataContainerTypes.Folder while 
                                                  CurrentInfo.DataContainerType == DataTypes.File and 
                                                  CurrentInfo.SourceOperationType == OperationTypes.List");
                        }
                        if (string.IsNullOrEmpty(CurrentInfo.FilePath))
                        {
                            throw new Exception(@"FilePath is null or empty while CurrentInfo.DataContainerType == DataTypes.File and
                                                  CurrentInfo.SourceOperationType == OperationTypes.List");
                        }
                        // Only the CSV format is checked for a separator and a quote.
                        if (CurrentInfo.FileDataContainerType == FileDataContainerTypes.CSV)
                        {
                            if (string.IsNullOrEmpty(CurrentInfo.FieldSeparator) || string.IsNullOrEmpty(CurrentInfo.Quote))
                            {
                                throw new Exception(@"FieldSeparator or Quote are null or empty while CurrentInfo.DataContainerType == 
                                                  DataTypes.File and CurrentInfo.SourceOperationType == OperationTypes.List and 
                                                  CurrentInfo.FileDataContainerType == FileDataContainerTypes.CSV");
                            }
                        }
                        // On export the file need not exist, since the export writes it.
                        if (CurrentInfo.IsImportTypeOfOperation && !File.Exists(CurrentInfo.FilePath))
                        {
                            throw new Exception(@"file isn't exists while CurrentInfo.DataContainerType == DataTypes.File and
                                                      CurrentInfo.SourceOperationType == OperationTypes.List and 
                                                      CurrentInfo.IsImportTypeOfOperation is true");
                        }
                    }
                    else if (CurrentInfo.SourceOperationType == OperationTypes.DocumentLibrary)
                    {
                        // For a document library kept in files: CSV is not allowed, Folder needs
                        // DirectoryForShare, XML needs FilePath, and an XML import needs an
                        // existing file.
                        if (CurrentInfo.FileDataContainerType == FileDataContainerTypes.CSV)
                        {
                            throw new Exception(@"CurrentInfo.FileDataContainerType == FileDataContainerTypes.CSV while 
                                                  CurrentInfo.DataContainerType == DataTypes.File and 
                                                  CurrentInfo.SourceOperationType == OperationTypes.DocumentLibrary");
                        }
                        if ((CurrentInfo.FileDataContainerType == FileDataContainerTypes.Folder && string.IsNullOrEmpty(CurrentInfo.DirectoryForShare))
                            || (CurrentInfo.FileDataContainerType == FileDataContainerTypes.XML && string.IsNullOrEmpty(CurrentInfo.FilePath)))
                        {
                            throw new Exception(@"FilePath\DirectoryForShare is null or empty while CurrentInfo.DataContainerType == 
                                                  DataTypes.File and CurrentInfo.SourceOperationType == OperationTypes.DocumentLibrary");
                        }
                        if (CurrentInfo.FileDataContainerType == FileDataContainerTypes.XML && CurrentInfo.IsImportTypeOfOperation && !File.Exists(CurrentInfo.FilePath))
                        {
                            throw new Exception(@"file isn't exists while CurrentInfo.DataContainerType == DataTypes.File and 
                                                  CurrentInfo.SourceOperationType == OperationTypes.DocumentLibrary and 
                                                  CurrentInfo.FileDataContainerType == FileDataContainerTypes.XML and 
                                                  CurrentInfo.IsImportTypeOfOperation is true");
                        }
                    }
                    break;
                case DataTypes.List:
                    // When the destination list is created, the target type is copied from the
                    // source, so the IfExistsAction check below uses the source type; otherwise
                    // both types must already match.
                    if (CurrentInfo.IsNewDestinationListShouldBeCreated)
                    {
                        CurrentInfo.TargetOperationType = CurrentInfo.SourceOperationType;
                    }
                    else if (CurrentInfo.SourceOperationType != CurrentInfo.TargetOperationType)
                    {
                        throw new Exception(@"CurrentInfo.SourceOperationType != CurrentInfo.TargetOperationType while 
                                              CurrentInfo.DataContainerType == DataTypes.List");
                    }
                    break;
            }
            // For file jobs TargetOperationType is not assigned here, so its value comes from the
            // settings file. Accepted values are case-sensitive exact strings: "Overwrite" and
            // "Skip" for both types, plus "Append unique id" for libraries or "Try Add" for lists.
            // Any other target type fails.
            if (CurrentInfo.TargetOperationType == OperationTypes.DocumentLibrary)
            {
                List<string> AvaibleIfExistialsActions = new List<string>();
                AvaibleIfExistialsActions.Add("Overwrite");
                AvaibleIfExistialsActions.Add("Skip");
                AvaibleIfExistialsActions.Add("Append unique id");
                if (AvaibleIfExistialsActions.IndexOf(CurrentInfo.IfExistsAction) < 0)
                {
                    throw new Exception("IfExistsAction isn't correct");
                }
            }
            else if (CurrentInfo.TargetOperationType == OperationTypes.List)
            {
                List<string> AvaibleIfExistialsActions = new List<string>();
                AvaibleIfExistialsActions.Add("Overwrite");
                AvaibleIfExistialsActions.Add("Skip");
                AvaibleIfExistialsActions.Add("Try Add");
                if (AvaibleIfExistialsActions.IndexOf(CurrentInfo.IfExistsAction) < 0)
                {
                    throw new Exception("IfExistsAction isn't correct");
                }
            }
            else
            {
                throw new Exception("IfExistsAction isn't correct");
            }
            // A mapping is needed whenever data is written to a site, except for a folder upload,
            // for which the wizard has no mapping page and saves none. The three collections must
            // be non-empty and equal in length, since they are read in parallel by index.
            if ((CurrentInfo.IsImportTypeOfOperation && CurrentInfo.FileDataContainerType != FileDataContainerTypes.Folder) || CurrentInfo.DataContainerType == DataTypes.List)
            {
                // For example, 3 target columns, 3 source columns and 2 field types fail here even
                // though none of them is empty.
                if (CurrentInfo.TargetColumns == null || CurrentInfo.TargetColumns.Count == 0
                    || CurrentInfo.SourceColumns == null || CurrentInfo.SourceColumns.Count == 0
                    || CurrentInfo.FieldTypes == null || CurrentInfo.FieldTypes.Count == 0
                    || CurrentInfo.FieldTypes.Count != CurrentInfo.TargetColumns.Count || CurrentInfo.TargetColumns.Count != CurrentInfo.SourceColumns.Count)
                {
                    throw new Exception("Lists associations information isn't correct or is empty");
                }
            }
            // Reached only after every check passed, including site access.
            return true;
        }

        /// <summary>
        /// Runs the console job setup: it deserializes the settings, overlays the console values
        /// from ConsoleInputData, and runs FullInputCheck. Every failure is logged, printed with
        /// the log file path and returned as false. True means CurrentInfo and the site tokens,
        /// credentials and connection types are ready for StartProcess.
        /// </summary>
        public bool ParseInput(string XMLPath)
        {
            try
            {
                Console.WriteLine("Starting to load settings from File");
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tStarting to load settings from File");                         
                // Replaces CurrentInfo entirely; values from any earlier call are lost.
                CurrentInfo = InfoForShareSerializator.DeSerializeObject(XMLPath);                    
            }
            catch (Exception ex)
            {
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tThere is an error occured while loading File '" + ex.Message + "'");
                // An exact type comparison, so only FileNotFoundException itself gets the
                // not-found message; a missing directory gets the general one.
                if (ex.GetType() == typeof(FileNotFoundException))
                {
                    Console.WriteLine("The file not found.");
                }
                else
                {
                    Console.WriteLine("There is some error occured while loading File. Please contact system administrator for more information");
                }
                // The log path is built as ApplicationData\<ProgrammName>\<ProgrammName>.log.
                Console.WriteLine(@"View log File at: " + Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\" + ProgrammInfo.ProgrammName + @"\" + ProgrammInfo.ProgrammName + @".log");
                return false;
            }
            // These console values always override whatever the settings file held for them.
            CurrentInfo.IsWorkflowsShouldBeSkipped = ConsoleInputData.IsWorkflowsShouldBeSkipped;
            CurrentInfo.IsPreservePermissions= ConsoleInputData.isPermissionsEnabled;
            // On import the first site is the target and the second the source; on export it is
            // the reverse, so the console's target login goes to the first site only on import.
            if (CurrentInfo.IsImportTypeOfOperation)
            {                                
                CurrentInfo.FirstUserLogin = ConsoleInputData.TargetLogin;
                CurrentInfo.FirstUserPass = ConsoleInputData.TargetPass;
                // A null login means the current user; this must be set before FullInputCheck,
                // which reads the flag.
                CurrentInfo.IsFirstCurrentUserSelected = CurrentInfo.FirstUserLogin == null;
                CurrentInfo.SecondUserLogin = ConsoleInputData.SourceLogin;
                CurrentInfo.SecondUserPass = ConsoleInputData.SourcePass;
                CurrentInfo.IsSecondCurrentUserSelected = CurrentInfo.SecondUserLogin == null;
            }
            else
            {                
                CurrentInfo.FirstUserLogin = ConsoleInputData.SourceLogin;
                CurrentInfo.FirstUserPass = ConsoleInputData.SourcePass;
                CurrentInfo.IsFirstCurrentUserSelected = CurrentInfo.FirstUserLogin == null;
                CurrentInfo.SecondUserLogin = ConsoleInputData.TargetLogin;
                CurrentInfo.SecondUserPass = ConsoleInputData.TargetPass;
                CurrentInfo.IsSecondCurrentUserSelected = CurrentInfo.SecondUserLogin == null;
            }
            // FullInputCheck throws for most invalid settings, so both its false result and its
            // exceptions end here as false.
            try
            {
                if (!FullInputCheck())
                {
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tInput File is invalid. Full Input Check returned false value.");
                    Console.WriteLine("Input File is invalid. Please contact system administrator for more information");
                    Console.WriteLine(@"View log File at: " + Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\" + ProgrammInfo.ProgrammName + @"\" + ProgrammInfo.ProgrammName + @".log");
                    return false;
                }                
            }
            catch (Exception ex)
            {
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tThere is an error occured while checking input information '" + ex.Message + "'");
                Console.WriteLine("There is some error occured while checking input information. Please contact system administrator for more information");
                Console.WriteLine(@"View log File at: " + Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\" + ProgrammInfo.ProgrammName + @"\" + ProgrammInfo.ProgrammName + @".log");
                return false;
            }                        
            Console.WriteLine("All data loaded correctly");
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tAll data loaded correctly");
            return true;
        }

        /// <summary>
        /// Runs the loaded job in two passes. The first pass reads the type of the source list and,
        /// for a discussion board, calls CheckAccessToServer in discussion mode so that the site is
        /// switched to ClientContext and its credentials are stored again. The second pass
        /// initializes the matching processing object with the stored state and starts it. Every
        /// exception is caught and printed, and nothing is returned, so a caller cannot tell
        /// success from failure.
        /// </summary>
        public void StartProcess()
        {
            try
            {
                Console.WriteLine("Starting process");
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tStarting process");
                switch (CurrentInfo.DataContainerType)
                {
                    case DataTypes.File:
                        if (CurrentInfo.IsImportTypeOfOperation)
                        {
                            switch (CurrentInfo.SourceOperationType)
                            {
                                case OperationTypes.List:
                                    if (CurrentInfo.FileDataContainerType == FileDataContainerTypes.XML)
                                    {
                                        // An XML import reads the root element's TypeOfOperation
                                        // attribute; if the attribute is missing, the
                                        // NullReferenceException goes to the catch below.
                                        XElement tempElement = XElement.Parse(File.ReadAllText(CurrentInfo.FilePath));
                                        if (tempElement.Attribute(XName.Get("TypeOfOperation", "")).Value == "DiscussionBoard" && FirstSiteConnectionType != ConnectionTypes.ClientContext)
                                        {
                                            // The returned message is ignored, so a failed recheck
                                            // is only logged and the job goes on with the
                                            // previously stored state.
                                            CheckAccessToServer(true, true);
                                        }
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            switch (CurrentInfo.SourceOperationType)
                            {
                                case OperationTypes.List:
                                    // For an export, the source is the first site, reached again
                                    // with the stored credentials and flag.
                                    string SiteCollectionUrlOne = CurrentInfo.FirstSiteUrl;
                                    bool IsFirstSiteHasGenericTypeOne = IsFirstSiteHasGenericType;
                                    NetworkCredential CurrentFirstUserCredentialsOne = CurrentFirstUserCredentials;
                                    using (ClientContext clientContextOne = new ClientContext(SiteCollectionUrlOne))
                                    {                                        
                                        // The same two connection styles that
                                        // ClientContextCheckAccess settled on: plain credentials,
                                        // or the claims helper attached to each request.
                                        if (IsFirstSiteHasGenericTypeOne)
                                        {
                                            clientContextOne.Credentials = CurrentFirstUserCredentialsOne;
                                            clientContextOne.ExecuteQuery();
                                        }
                                        else
                                        {
                                            MsOnlineClaimsHelper claimsHelper = new MsOnlineClaimsHelper(SiteCollectionUrlOne, CurrentFirstUserCredentialsOne.UserName, 
                                                CurrentFirstUserCredentialsOne.Password);
                                            clientContextOne.ExecutingWebRequest += new EventHandler<WebRequestEventArgs>(claimsHelper.clientContext_ExecutingWebRequest);
                                            clientContextOne.Credentials = CurrentFirstUserCredentialsOne;
                                            clientContextOne.ExecuteQuery();
                                        }
                                        // Only BaseTemplate is loaded, just enough to compare it
                                        // with the discussion-board template id.
                                        List currentList = clientContextOne.Web.Lists.GetByTitle(CurrentInfo.SourceListName);
                                        clientContextOne.Load(currentList, L => L.BaseTemplate);
                                        clientContextOne.ExecuteQuery();
                                        // A recheck is skipped when the site is already on
                                        // ClientContext, since discussion mode would pick the same
                                        // path.
                                        if (currentList.BaseTemplate == (int)SPListTemplateType.DiscussionBoard && FirstSiteConnectionType != ConnectionTypes.ClientContext)
                                        {
                                            CheckAccessToServer(true, true);
                                        }
                                    }
                                    break;
                            }
                        }
                        break;
                    case DataTypes.List:
                        switch (CurrentInfo.SourceOperationType)
                        {
                            case OperationTypes.List:
                                // For list-to-list jobs the source is the second site on import
                                // and the first on export, so its URL, flag and credentials are
                                // taken from the matching properties.
                                string SiteCollectionUrlTwo;
                                bool IsSiteHasGenericTypeTwo;
                                NetworkCredential CurrentUserCredentialsTwo;
                                if (CurrentInfo.IsImportTypeOfOperation)
                                {
                                    SiteCollectionUrlTwo = CurrentInfo.SecondSiteUrl;
                                    IsSiteHasGenericTypeTwo = IsSecondSiteHasGenericType;
                                    CurrentUserCredentialsTwo = CurrentSecondUserCredentials;
                                }
                                else
                                {
                                    SiteCollectionUrlTwo = CurrentInfo.FirstSiteUrl;
                                    IsSiteHasGenericTypeTwo = IsFirstSiteHasGenericType;
                                    CurrentUserCredentialsTwo = CurrentFirstUserCredentials;
                                }
                                using (ClientContext clientContextTwo = new ClientContext(SiteCollectionUrlTwo))
                                {
                                    if (IsSiteHasGenericTypeTwo)
                                    {
                                        clientContextTwo.Credentials = CurrentUserCredentialsTwo;
                                        clientContextTwo.ExecuteQuery();
                                    }
                                    else
                                    {
                                        MsOnlineClaimsHelper claimsHelper = new MsOnlineClaimsHelper(SiteCollectionUrlTwo, CurrentUserCredentialsTwo.UserName,
                                            CurrentUserCredentialsTwo.Password);
                                        clientContextTwo.ExecutingWebRequest += new EventHandler<WebRequestEventArgs>(claimsHelper.clientContext_ExecutingWebRequest);
                                        clientContextTwo.Credentials = CurrentUserCredentialsTwo;
                                        clientContextTwo.ExecuteQuery();
                                    }
                                    // The source list name is looked up on the source site chosen
                                    // above.
                                    List currentList = clientContextTwo.Web.Lists.GetByTitle(CurrentInfo.SourceListName);
                                    clientContextTwo.Load(currentList, L => L.BaseTemplate);
                                    clientContextTwo.ExecuteQuery();
                                    // For a discussion board both sites are switched to
                                    // ClientContext, each only if it is not already on it.
                                    if (currentList.BaseTemplate == (int)SPListTemplateType.DiscussionBoard)
                                    {
                                        if (FirstSiteConnectionType != ConnectionTypes.ClientContext)
                                        {
                                            CheckAccessToServer(true, true);
                                        }
                                        if (SecondSiteConnectionType != ConnectionTypes.ClientContext)
                                        {
                                            CheckAccessToServer(false, true);
                                        }
                                    }
                                }
                                break;
                        }
                        break;
                }
                // Second pass: run the job with the state gathered during checking and the first
                // pass.
                switch (CurrentInfo.DataContainerType)
                {
                    case DataTypes.File:
                        if (CurrentInfo.IsImportTypeOfOperation)
                        {
                            // On import the first site is the target, so its token, credentials,
                            // flag and connection type go to the import processor.
                            FileImportProcessing.FileImportProcessingObject.InitializeConsoleMode(CurrentFirstUserToken, CurrentFirstUserCredentials, 
                                IsFirstSiteHasGenericType, FirstSiteConnectionType, CurrentInfo, ConsoleInputData.isErrorsSkipMode);
                            switch (CurrentInfo.SourceOperationType)
                            {
                                case OperationTypes.DocumentLibrary:
                                    // Inside the import branch this test is always true, so only
                                    // ShareFilesInLib or ShareFilesInList can run here.
                                    if (CurrentInfo.IsImportTypeOfOperation)
                                    {
                                        FileImportProcessing.FileImportProcessingObject.ShareFilesInLib();
                                    }
                                    else
                                    {
                                        FileExportProcessing.FileExportProcessingObject.DownloadFilesFromLib();
                                    }
                                    break;
                                case OperationTypes.List:
                                    if (CurrentInfo.IsImportTypeOfOperation)
                                    {
                                        FileImportProcessing.FileImportProcessingObject.ShareFilesInList();
                                    }
                                    else
                                    {
                                        FileExportProcessing.FileExportProcessingObject.ExportList();
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            // On export the first site is the source, and the export processor
                            // gets its state.
                            FileExportProcessing.FileExportProcessingObject.InitializeConsoleMode(CurrentFirstUserToken, CurrentFirstUserCredentials, 
                                IsFirstSiteHasGenericType, FirstSiteConnectionType, CurrentInfo, ConsoleInputData.isErrorsSkipMode);
                            switch (CurrentInfo.SourceOperationType)
                            {
                                case OperationTypes.DocumentLibrary:
                                    // Inside the export branch this test is always false, so only
                                    // DownloadFilesFromLib or ExportList can run here.
                                    if (CurrentInfo.IsImportTypeOfOperation)
                                    {
                                        FileImportProcessing.FileImportProcessingObject.ShareFilesInLib();
                                    }
                                    else
                                    {
                                        FileExportProcessing.FileExportProcessingObject.DownloadFilesFromLib();
                                    }
                                    break;
                                case OperationTypes.List:
                                    if (CurrentInfo.IsImportTypeOfOperation)
                                    {
                                        FileImportProcessing.FileImportProcessingObject.ShareFilesInList();
                                    }
                                    else
                                    {
                                        FileExportProcessing.FileExportProcessingObject.ExportList();
                                    }
                                    break;
                            }
                        }
                        break;
                    case DataTypes.List:
                        // Both branches take SourceOperationType; FullInputCheck has ensured the
                        // target type equals it, or copied it when a new list is created.
                        OperationTypes COperation;
                        if (CurrentInfo.IsImportTypeOfOperation)
                        {
                            COperation = CurrentInfo.SourceOperationType;
                        }
                        else
                        {
                            COperation = CurrentInfo.SourceOperationType;
                        }
                        // The list-to-list processor gets both sites' state, in first and second
                        // order, plus the job settings.
                        ListToListProcessing.ListToListProcessingObject.InitializeConsoleMode(CurrentFirstUserToken, CurrentFirstUserCredentials, 
                            IsFirstSiteHasGenericType, CurrentSecondUserToken, CurrentSecondUserCredentials, IsSecondSiteHasGenericType,
                            FirstSiteConnectionType, SecondSiteConnectionType, CurrentInfo, ConsoleInputData.isErrorsSkipMode);
                        // Any other operation type matches no case, so nothing runs.
                        switch (COperation)
                        {
                            case OperationTypes.DocumentLibrary:
                                ListToListProcessing.ListToListProcessingObject.LibToLibProcess();
                                break;
                            case OperationTypes.List:
                                ListToListProcessing.ListToListProcessingObject.ListToListProcess();
                                break;
                        }                        
                        break;
                }
            }
            catch (Exception ex)
            {
                // This exact message is printed as a cancellation without writing to the log here.
                if (ex.Message == "Processed error")
                {
                    Console.WriteLine("The process had been canceled.");
                }
                else if (ex.Message.Contains("Thread was being aborted"))
                {
                    Console.WriteLine("The process had been canceled.");
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tThe process had been canceled.");
                }
                else if (ex is SPException && ex.Message.Contains("The specified file is larger than the maximum supported file size"))
                {
                    Console.WriteLine(@"The specified File\files is larger than the maximum supported File size. Please contact system administrator for more information.");
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + @"	The specified File\files is larger than the maximum supported File size. Please contact system administrator for more information.");
                }
                else
                {
                    Console.WriteLine("There is an error occured during the process '" + ex.Message + "'. Please contact system administrator for more information.");
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tThere is an error occured during the process '" + ex.Message + "'.");
                }
                // Printed after every caught exception, including cancellations.
                Console.WriteLine(@"View log File at: " + Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\" + ProgrammInfo.ProgrammName + @"\" + ProgrammInfo.ProgrammName + @".log");
            }
        }

    }
}
