// Stand-in for SharePoint's client object model (Microsoft.SharePoint.Client.dll): list items, queries
// and field values, written from this project's callers. Each ListItem is a view over a server SPListItem.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    #region Items

    public class ListItem : SecurableObject
    {
        private readonly Dictionary<string, object> fieldValues = new Dictionary<string, object>();

        /// <summary>
        /// For an item made by AddItem (or a discussion helper): creates it on the server. The item
        /// is created by its first Update, with the values set before; if one of them fails, no item
        /// is left behind.
        /// </summary>
        internal Func<SPListItem> Create;

        /// <summary>
        /// Values set before the item was created.
        /// </summary>
        private readonly List<KeyValuePair<string, object>> staged = new List<KeyValuePair<string, object>>();

        /// <summary>
        /// The list the item was reached through.
        /// </summary>
        internal List ParentListObject;

        internal SPListItem SPListItem
        {
            get { return (SPListItem)ServerObject; }
        }

        public List ParentList
        {
            get { return ParentListObject; }
        }

        /// <summary>
        /// The values read by the last load, with the values set since.
        /// </summary>
        public Dictionary<string, object> FieldValues
        {
            get { return fieldValues; }
        }

        public object this[string fieldName]
        {
            get
            {
                object value;
                fieldValues.TryGetValue(fieldName, out value);
                return value;
            }
            set
            {
                fieldValues[fieldName] = value;
                object serverValue = ServerValues.ToServer(value);
                Context.AddQuery(() => SetServerValue(fieldName, serverValue));
            }
        }

        public int Id
        {
            get { return ServerObject is SPUser ? ((SPUser)ServerObject).ID : SPListItem.ID; }
        }

        public string DisplayName
        {
            get { return ServerObject is SPUser ? ((SPUser)ServerObject).Name : SPListItem.DisplayName; }
        }

        public FileSystemObjectType FileSystemObjectType
        {
            get { return ServerValues.IsFolder(SPListItem) ? FileSystemObjectType.Folder : FileSystemObjectType.File; }
        }

        public FieldStringValues FieldValuesAsText
        {
            get
            {
                FieldStringValues values = Child<FieldStringValues>(() => ServerObject);
                values.Owner = this;
                return values;
            }
        }

        /// <summary>
        /// Reads every field of the item's list, and the item's place in the list.
        /// </summary>
        internal override void Refresh()
        {
            SPListItem item = ServerObject as SPListItem;
            if (item == null)
            {
                return;
            }
            fieldValues.Clear();
            foreach (SPField field in ParentListObject.SPList.Fields)
            {
                fieldValues[field.InternalName] = ServerValues.FromServer(item[field.InternalName], field);
            }
            foreach (string name in new[] { "ID", "ContentTypeId", "FileRef", "FileDirRef", "FileLeafRef" })
            {
                if (!fieldValues.ContainsKey(name))
                {
                    fieldValues[name] = ServerValues.FromServer(ServerValues.Read(item, name), null);
                }
            }
        }

        /// <summary>
        /// Sets the field from its text; the server converts it to the field's type.
        /// </summary>
        public void ParseAndSetFieldValue(string fieldName, string value)
        {
            Context.AddQuery(() => SetServerValue(fieldName, value));
        }

        /// <summary>
        /// Sets the value on the server item, or keeps it for the item's creation.
        /// </summary>
        private void SetServerValue(string fieldName, object value)
        {
            if (Create != null)
            {
                staged.Add(new KeyValuePair<string, object>(fieldName, value));
            }
            else
            {
                SPListItem[fieldName] = value;
            }
        }

        public void Update()
        {
            Context.AddQuery(() =>
            {
                if (Create != null)
                {
                    SPListItem created = Create();
                    try
                    {
                        foreach (KeyValuePair<string, object> value in staged)
                        {
                            created[value.Key] = value.Value;
                        }
                    }
                    catch
                    {
                        ParentListObject.SPList.DeleteItem(created);
                        throw;
                    }
                    Create = null;
                    staged.Clear();
                    Bind(created);
                }
                SPListItem.Update();
            });
        }
    }

    public class ListItemCollection : ClientObjectCollection<ListItem>
    {
        /// <summary>
        /// Runs the query the collection was made from.
        /// </summary>
        internal Func<IEnumerable<ListItem>> Fetch;

        internal override IEnumerable<ListItem> FetchItems()
        {
            return Fetch();
        }
    }

    public sealed class ListItemCreationInformation
    {
        public string FolderUrl { get; set; }

        public string LeafName { get; set; }

        public FileSystemObjectType UnderlyingObjectType { get; set; }
    }

    public class CamlQuery
    {
        public string ViewXml { get; set; }

        public string FolderServerRelativeUrl { get; set; }

        /// <summary>
        /// The Scope attribute of the view (null when it has none).
        /// </summary>
        internal string Scope
        {
            get
            {
                XAttribute scope = XElement.Parse(string.IsNullOrEmpty(ViewXml) ? "<View/>" : ViewXml).Attribute("Scope");
                return scope == null ? null : scope.Value;
            }
        }

        /// <summary>
        /// All items and folders of the list, at every level.
        /// </summary>
        public static CamlQuery CreateAllItemsQuery()
        {
            CamlQuery query = new CamlQuery();
            query.ViewXml = "<View Scope=\"RecursiveAll\">\r\n    <Query>\r\n    </Query>\r\n</View>";
            return query;
        }
    }

    public enum FileSystemObjectType
    {
        File = 0,
        Folder = 1
    }

    #endregion

    #region Value conversions

    /// <summary>
    /// Conversions between server values and the values the client model hands out.
    /// </summary>
    internal static class ServerValues
    {
        /// <summary>
        /// The member of T with the same name as value.
        /// </summary>
        internal static T ByName<T>(object value)
        {
            return (T)Enum.Parse(typeof(T), value.ToString());
        }

        /// <summary>
        /// A value of the server item by field name.
        /// </summary>
        internal static object Read(SPListItem item, string name)
        {
            return item[name];
        }

        internal static bool IsFolder(SPListItem item)
        {
            return Equals(Read(item, "FSObjType"), 1);
        }

        /// <summary>
        /// The client form of a server value: content type ids as ContentTypeId, "id;#value" texts of
        /// lookup and user fields as FieldLookupValue / FieldUserValue (an array when the field allows
        /// several values).
        /// </summary>
        internal static object FromServer(object value, SPField field)
        {
            if (value == null)
            {
                return null;
            }
            if (value is SPContentTypeId || (field != null && field.Type == SPFieldType.ContentTypeId))
            {
                return new ContentTypeId(value.ToString());
            }
            string text = value as string;
            if (text != null && text.Contains(";#") && field != null && (field.Type == SPFieldType.User || field.Type == SPFieldType.Lookup))
            {
                string[] parts = text.Split(new[] { ";#" }, StringSplitOptions.None);
                List<FieldLookupValue> values = new List<FieldLookupValue>();
                for (int i = 0; i + 1 < parts.Length; i += 2)
                {
                    FieldLookupValue lookup = field.Type == SPFieldType.User ? new FieldUserValue() : new FieldLookupValue();
                    lookup.LookupId = int.Parse(parts[i]);
                    lookup.LookupValue = parts[i + 1];
                    values.Add(lookup);
                }
                bool multiple = string.Equals((string)XElement.Parse(field.SchemaXml).Attribute("Mult"), "TRUE", StringComparison.OrdinalIgnoreCase);
                if (field.Type == SPFieldType.User)
                {
                    return multiple ? (object)values.Cast<FieldUserValue>().ToArray() : values.FirstOrDefault();
                }
                return multiple ? (object)values.ToArray() : values.FirstOrDefault();
            }
            return value;
        }

        /// <summary>
        /// The server form of a client value: content type ids as SPContentTypeId, lookup values as
        /// "id;#value".
        /// </summary>
        internal static object ToServer(object value)
        {
            if (value is ContentTypeId)
            {
                return new SPContentTypeId(value.ToString());
            }
            if (value is FieldLookupValue)
            {
                return ((FieldLookupValue)value).LookupId + ";#" + ((FieldLookupValue)value).LookupValue;
            }
            if (value is FieldLookupValue[])
            {
                return string.Join(";#", ((FieldLookupValue[])value).Select(v => v.LookupId + ";#" + v.LookupValue));
            }
            return value;
        }

        /// <summary>
        /// A field value as text.
        /// </summary>
        internal static string AsText(object value)
        {
            if (value is FieldLookupValue)
            {
                return ((FieldLookupValue)value).LookupValue;
            }
            if (value is FieldLookupValue[])
            {
                return string.Join("; ", ((FieldLookupValue[])value).Select(v => v.LookupValue));
            }
            if (value is bool)
            {
                return (bool)value ? "Yes" : "No";
            }
            return value == null ? "" : value.ToString();
        }
    }

    #endregion
}
