using System;
using System.Configuration;
using System.IO;
using System.IdentityModel.Protocols.WSTrust;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.Text;
using System.Xml;
using Microsoft.SharePoint.Client;

namespace JaldaFen.ProceedureDialog.MsOnlineClaims
{
    /// <summary>
    /// Claims sign-in for sites that refuse plain credentials with a 403. The user's login and
    /// password are sent in a WS-Trust (February 2005) Issue request to the sign-in service whose
    /// address is the "MsOnlineStsUrl" setting of the program's App.config. The issued token is
    /// posted to the site's sign-in page, and the authentication cookies it answers with are
    /// added to every request of the client context (and given to the Lists web service).
    /// The sign-in runs on first use, not in the constructor.
    /// </summary>
    public class MsOnlineClaimsHelper
    {
        #region Constants

        private const string StsUrlSettingName = "MsOnlineStsUrl";
        private const string IssueAction = "http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue";
        private const string TrustNamespace = "http://schemas.xmlsoap.org/ws/2005/02/trust";
        private const string SignInPage = "/_forms/default.aspx?wa=wsignin1.0";

        #endregion

        #region Fields

        private string siteUrl;
        private string userName;
        private string password;
        private CookieContainer cookieContainer;

        #endregion

        #region Constructor

        /// <summary>
        /// Keeps the site URL and the credentials only; nothing is sent until the cookies are first
        /// needed, so a wrong login shows up at the caller's ExecuteQuery.
        /// </summary>
        public MsOnlineClaimsHelper(string url, string userName, string password)
        {
            this.siteUrl = url;
            this.userName = userName;
            this.password = password;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The site's authentication cookies. The first read signs in. When the sign-in service
        /// refuses the login, a NullReferenceException is thrown: the callers turn its text into
        /// "The remote server returned an error: (401) Unauthorized.". Other failures (service or
        /// site not reachable, sign-in page refusing the token) reach the callers unchanged.
        /// </summary>
        public CookieContainer CookieContainer
        {
            get
            {
                if (cookieContainer == null)
                {
                    string token = IssueToken();
                    if (token == null)
                    {
                        throw new NullReferenceException();
                    }
                    cookieContainer = GetAuthenticationCookies(token);
                }
                return cookieContainer;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handler for ClientContext.ExecutingWebRequest: every request of the context carries the
        /// authentication cookies.
        /// </summary>
        public void clientContext_ExecutingWebRequest(object sender, WebRequestEventArgs e)
        {
            e.WebRequestExecutor.WebRequest.CookieContainer = CookieContainer;
        }

        #endregion

        #region Sign-in

        /// <summary>
        /// Sends the Issue request for the site's realm to the sign-in service and returns the
        /// issued token's text, or null when the service answers with a fault (wrong login or
        /// password).
        /// </summary>
        private string IssueToken()
        {
            Uri siteUri = new Uri(siteUrl);

            WSHttpBinding binding = new WSHttpBinding(SecurityMode.TransportWithMessageCredential);
            binding.Security.Message.ClientCredentialType = MessageCredentialType.UserName;
            binding.Security.Message.EstablishSecurityContext = false;

            RequestSecurityToken rst = new RequestSecurityToken(RequestTypes.Issue);
            rst.AppliesTo = new EndpointReference(siteUri.GetLeftPart(UriPartial.Authority) + "/");
            rst.KeyType = KeyTypes.Bearer;

            WSTrustFeb2005ContractClient client = new WSTrustFeb2005ContractClient(binding,
                new EndpointAddress(ConfigurationManager.AppSettings[StsUrlSettingName]));
            client.ClientCredentials.UserName.UserName = userName;
            client.ClientCredentials.UserName.Password = password;

            XmlDocument replyBody = new XmlDocument();
            try
            {
                Message request = Message.CreateMessage(binding.MessageVersion, IssueAction,
                    new RequestBodyWriter(new WSTrustFeb2005RequestSerializer(), rst));
                Message reply = client.EndIssue(client.BeginIssue(request, null, null));
                replyBody.Load(reply.GetReaderAtBodyContents());
                client.Close();
            }
            catch (FaultException)
            {
                // The service refused the sign-in.
                return null;
            }
            catch (MessageSecurityException ex)
            {
                // The service refused the sign-in with an unsecured fault; any other security
                // failure goes on to the caller.
                if (ex.InnerException is FaultException)
                {
                    return null;
                }
                throw;
            }

            XmlNamespaceManager namespaces = new XmlNamespaceManager(replyBody.NameTable);
            namespaces.AddNamespace("wst", TrustNamespace);
            XmlNode tokenNode = replyBody.SelectSingleNode("//wst:RequestedSecurityToken", namespaces);
            return tokenNode == null ? null : tokenNode.InnerText;
        }

        /// <summary>
        /// Posts the token to the site's sign-in page and returns the cookies it sets.
        /// </summary>
        private CookieContainer GetAuthenticationCookies(string token)
        {
            CookieContainer cookies = new CookieContainer();
            byte[] data = Encoding.UTF8.GetBytes(token);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(siteUrl), SignInPage));
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.CookieContainer = cookies;
            request.AllowAutoRedirect = false;
            request.ContentLength = data.Length;
            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(data, 0, data.Length);
            }
            request.GetResponse().Close();
            return cookies;
        }

        #endregion
    }
}
