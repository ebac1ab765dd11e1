// Stand-in for SharePoint's server object model (Microsoft.SharePoint.dll), written from this
// project's callers: SPWeb.ProcessBatchData, which runs the Save and Delete methods of a CAML
// batch on the in-memory lists and answers with one Result element per method.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public partial class SPWeb
    {
        /// <summary>
        /// Prefix of the SetVar names that carry field values.
        /// </summary>
        private const string FieldVariablePrefix = "urn:schemas-microsoft-com:office:office#";

        /// <summary>
        /// Runs the batch's methods in order and returns
        /// <c>&lt;Results&gt;&lt;Result ID="method ID" Code="0"&gt;...&lt;/Result&gt;...&lt;/Results&gt;</c>:
        /// an empty result for a successful update or delete, <c>&lt;ID&gt;new item ID&lt;/ID&gt;</c>
        /// for a successful New, and <c>&lt;ErrorText&gt;</c> with a non-zero Code for a failed
        /// method. With OnError="Continue" a failure does not stop the batch; otherwise it does.
        /// The list of each method is found by its SetList ID among this web's lists.
        /// </summary>
        public string ProcessBatchData(string strBatchData)
        {
            XmlDocument batch = new XmlDocument();
            using (XmlTextReader reader = new XmlTextReader(new StringReader(strBatchData)))
            {
                // The batch root is written with a "ows:" prefix that is never declared.
                reader.Namespaces = false;
                batch.Load(reader);
            }
            bool continueOnError = batch.DocumentElement.GetAttribute("OnError") == "Continue";
            XElement results = new XElement("Results");
            foreach (XmlElement method in batch.DocumentElement.GetElementsByTagName("Method"))
            {
                XElement result = new XElement("Result", new XAttribute("ID", method.GetAttribute("ID")));
                results.Add(result);
                try
                {
                    string newId = RunBatchMethod(method);
                    result.Add(new XAttribute("Code", "0"));
                    if (newId != null)
                    {
                        result.Add(new XElement("ID", newId));
                    }
                }
                catch (Exception ex)
                {
                    result.Add(new XAttribute("Code", ex.HResult.ToString()), new XElement("ErrorText", ex.Message));
                    if (!continueOnError)
                    {
                        break;
                    }
                }
            }
            return results.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Runs one method; returns the new item's ID for a New, otherwise null.
        /// </summary>
        private string RunBatchMethod(XmlElement method)
        {
            Dictionary<string, string> variables = new Dictionary<string, string>();
            foreach (XmlElement setVar in method.GetElementsByTagName("SetVar"))
            {
                string name = setVar.GetAttribute("Name");
                variables[name.StartsWith(FieldVariablePrefix, StringComparison.Ordinal) ? name.Substring(FieldVariablePrefix.Length) : name] = setVar.InnerText;
            }
            SPList list = FindWebList(new Guid(method["SetList"].InnerText.Trim()));
            string command;
            string itemId;
            string value;
            variables.TryGetValue("Cmd", out command);
            variables.TryGetValue("ID", out itemId);
            if (command == "Delete")
            {
                list.DeleteItem(ExistingItem(list, itemId));
                return null;
            }
            if (command != "Save")
            {
                throw new SPException("Invalid command: '" + command + "'.");
            }
            // Values are converted before anything is written, so a bad value leaves the list
            // as it was.
            List<KeyValuePair<SPField, object>> changes = new List<KeyValuePair<SPField, object>>();
            foreach (KeyValuePair<string, string> variable in variables)
            {
                SPField field = list.Fields.Find(variable.Key);
                if (field != null && variable.Key != "ID" && variable.Key != "FSObjType")
                {
                    changes.Add(new KeyValuePair<SPField, object>(field, field.ConvertValue(variable.Value)));
                }
            }
            SPListItem item;
            string newId = null;
            if (itemId == "New")
            {
                variables.TryGetValue("FSObjType", out value);
                if (value == "1")
                {
                    // A folder is created by its full server-relative URL.
                    string folderUrl = variables["owsfileref"].TrimEnd('/');
                    SPFolder parent = ListFolder(list, folderUrl.Substring(0, folderUrl.LastIndexOf('/')));
                    string leaf = folderUrl.Substring(folderUrl.LastIndexOf('/') + 1);
                    if (parent.SubFolders.Find(leaf) != null)
                    {
                        throw new SPException("A file or folder with the name " + folderUrl + " already exists.");
                    }
                    item = parent.SubFolders.Add(leaf).item;
                }
                else
                {
                    item = list.CreateItem(variables.TryGetValue("RootFolder", out value) ? ListFolder(list, value) : list.RootFolder, null, null);
                }
                newId = item.ID.ToString();
            }
            else
            {
                item = ExistingItem(list, itemId);
                if (variables.TryGetValue("owsnewfileref", out value) && value != "")
                {
                    item["FileLeafRef"] = value;
                }
            }
            foreach (KeyValuePair<SPField, object> change in changes)
            {
                item[change.Key.InternalName] = change.Value;
            }
            item.Update();
            return newId;
        }

        /// <summary>
        /// The list with that ID in this web.
        /// </summary>
        private SPList FindWebList(Guid id)
        {
            SPList list = Lists.Find(id);
            if (list != null)
            {
                return list;
            }
            throw new SPException("List does not exist.\n\nThe page you selected contains a list that does not exist.  It may have been deleted by another user.");
        }

        private static SPListItem ExistingItem(SPList list, string itemId)
        {
            int id;
            SPListItem item = int.TryParse(itemId, out id) ? list.FindItem(id) : null;
            if (item == null)
            {
                throw new SPException("Item does not exist. It may have been deleted by another user.");
            }
            return item;
        }

        /// <summary>
        /// A folder of the list that holds items, by server-relative URL.
        /// </summary>
        private static SPFolder ListFolder(SPList list, string serverRelativeUrl)
        {
            SPFolder folder = list.ParentWeb.FindFolder(serverRelativeUrl);
            if (folder == null || folder.list != list || !folder.holdsItems)
            {
                throw new SPException("File Not Found.");
            }
            return folder;
        }
    }
}
