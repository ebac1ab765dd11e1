// Stand-in for SharePoint's client object model (Microsoft.SharePoint.Client.dll), written from this
// project's callers: the server end of a site's Lists web service (<site>/_vti_bin/lists.asmx) for the
// attachment calls the project's SOAP proxy makes. ClientContext registers each site it opens with
// WebRequest.RegisterPrefix, so the proxy's requests are answered in the process from the in-memory
// farm, without the network.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Makes the requests to one site's lists.asmx.
    /// </summary>
    internal sealed class ListsWebService : IWebRequestCreate
    {
        private const string ServicePath = "/_vti_bin/lists.asmx";
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Service = "http://schemas.microsoft.com/sharepoint/soap/";

        private readonly string siteUrl;

        private ListsWebService(string siteUrl)
        {
            this.siteUrl = siteUrl;
        }

        /// <summary>
        /// From now on requests to the site's lists.asmx are answered here.
        /// </summary>
        internal static void Register(string siteUrl)
        {
            WebRequest.RegisterPrefix(new Uri(siteUrl.TrimEnd('/') + ServicePath).AbsoluteUri, new ListsWebService(siteUrl));
        }

        public WebRequest Create(Uri uri)
        {
            return new Request(this, uri);
        }

        /// <summary>
        /// Runs one call (GetAttachmentCollection, AddAttachment or DeleteAttachment) on the item
        /// of the site's list and returns its response element, or a SOAP fault with the farm's
        /// error message. Attachments are named by their absolute URLs.
        /// </summary>
        private XElement Answer(XElement call)
        {
            string method = call.Name.LocalName;
            try
            {
                SPList list = SPSite.OpenFromClient(siteUrl).OpenWeb().Lists[(string)call.Element(Service + "listName")];
                SPListItem item = list.FindItem(int.Parse((string)call.Element(Service + "listItemID")));
                if (item == null)
                {
                    throw new SPException("Item does not exist. It may have been deleted by another user.");
                }
                string folderUrl = new Uri(siteUrl).GetLeftPart(UriPartial.Authority) + list.RootFolder.ServerRelativeUrl + "/Attachments/" + item.ID + "/";
                XElement result = new XElement(Service + (method + "Result"));
                switch (method)
                {
                    case "GetAttachmentCollection":
                        XElement attachments = new XElement(Service + "Attachments");
                        for (int i = 0; i < item.Attachments.Count; i++)
                        {
                            attachments.Add(new XElement(Service + "Attachment", folderUrl + item.Attachments[i]));
                        }
                        result.Add(attachments);
                        break;
                    case "AddAttachment":
                        string fileName = (string)call.Element(Service + "fileName");
                        item.Attachments.AddNow(fileName, Convert.FromBase64String((string)call.Element(Service + "attachment")));
                        result.Add(folderUrl + fileName);
                        break;
                    case "DeleteAttachment":
                        item.Attachments.DeleteNow((string)call.Element(Service + "url"));
                        result = null;
                        break;
                }
                return new XElement(Service + (method + "Response"), result);
            }
            catch (Exception ex)
            {
                return new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", ex.Message), new XElement("detail", new XElement(Service + "errorstring", ex.Message)));
            }
        }

        /// <summary>
        /// A request to the service: it keeps the SOAP call the proxy writes and answers it when
        /// the proxy asks for the response.
        /// </summary>
        private sealed class Request : WebRequest
        {
            private readonly ListsWebService service;
            private readonly Uri uri;
            private readonly WebHeaderCollection headers = new WebHeaderCollection();
            private readonly MemoryStream body = new MemoryStream();

            internal Request(ListsWebService service, Uri uri)
            {
                this.service = service;
                this.uri = uri;
            }

            public override Uri RequestUri
            {
                get { return uri; }
            }

            public override WebHeaderCollection Headers
            {
                get { return headers; }
            }

            public override string Method { get; set; }

            public override string ContentType { get; set; }

            public override ICredentials Credentials { get; set; }

            public override bool PreAuthenticate { get; set; }

            public override int Timeout { get; set; }

            public override string ConnectionGroupName { get; set; }

            public override Stream GetRequestStream()
            {
                return body;
            }

            public override WebResponse GetResponse()
            {
                XElement call = XDocument.Load(new MemoryStream(body.ToArray())).Root.Element(Soap + "Body").Elements().First();
                XElement envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", service.Answer(call)));
                return new Response(Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting)));
            }
        }

        /// <summary>
        /// The service's SOAP answer.
        /// </summary>
        private sealed class Response : WebResponse
        {
            private readonly byte[] content;

            internal Response(byte[] content)
            {
                this.content = content;
            }

            public override string ContentType
            {
                get { return "text/xml; charset=utf-8"; }
            }

            public override long ContentLength
            {
                get { return content.Length; }
            }

            public override WebHeaderCollection Headers
            {
                get { return new WebHeaderCollection(); }
            }

            public override Stream GetResponseStream()
            {
                return new MemoryStream(content);
            }

            public override void Close()
            {
            }
        }
    }
}
