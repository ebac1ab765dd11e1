/*
 * Calls the list web service to read, delete and add attachments on one list item. Each method
 * packs its arguments in order into an object array and passes them to the inherited Invoke.
 * Invoke sends them as a wrapped, literal SOAP request under the action named in the method's
 * attribute. The reply's return value, if any, comes back as the first element of the result
 * array.
 */
namespace JaldaFen.ProceedureDialog.Web_Service
{
    /// <summary>
    /// Client proxy of the SharePoint Lists web service (&lt;site&gt;/_vti_bin/lists.asmx), with
    /// the attachment calls the import uses. The caller sets Url, Credentials and, for claims
    /// sites, CookieContainer.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ListsSoap", Namespace="http://schemas.microsoft.com/sharepoint/soap/")]
    public partial class Lists : System.Web.Services.Protocols.SoapHttpClientProtocol
    {

        /// <remarks/>
        public Lists()
        {
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.microsoft.com/sharepoint/soap/GetAttachmentCollection", RequestNamespace="http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace="http://schemas.microsoft.com/sharepoint/soap/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlNode GetAttachmentCollection(string listName, string listItemID)
        {
            // Invoke maps the arguments by position, so this order must match the operation's
            // parameters: listName, then listItemID.
            object[] results = this.Invoke("GetAttachmentCollection", new object[] {
                        listName,
                        listItemID});
            // The wrapped response element is handed back as an XmlNode, which the caller must
            // read for the attachment URLs.
            return ((System.Xml.XmlNode)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.microsoft.com/sharepoint/soap/DeleteAttachment", RequestNamespace="http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace="http://schemas.microsoft.com/sharepoint/soap/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void DeleteAttachment(string listName, string listItemID, string url)
        {
            // No return value is expected, so the result array is dropped; a fault from the
            // service is thrown by Invoke instead.
            this.Invoke("DeleteAttachment", new object[] {
                        listName,
                        listItemID,
                        url});
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.microsoft.com/sharepoint/soap/AddAttachment", RequestNamespace="http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace="http://schemas.microsoft.com/sharepoint/soap/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string AddAttachment(string listName, string listItemID, string fileName, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] attachment)
        {
            // The XmlElement DataType on the parameter makes the bytes travel base64-encoded;
            // fileName names the new attachment on the item.
            object[] results = this.Invoke("AddAttachment", new object[] {
                        listName,
                        listItemID,
                        fileName,
                        attachment});
            // The first result element is the service's string reply, cast as is.
            return ((string)(results[0]));
        }
    }
}
