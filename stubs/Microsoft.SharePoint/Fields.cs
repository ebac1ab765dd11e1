// Stand-in for SharePoint's server object model (Microsoft.SharePoint.dll), written from this
// project's callers: fields, content types and views of in-memory lists. A field is its schema
// XML; its properties read and write the schema's attributes, so SchemaXml always matches them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    #region Fields

    /// <summary>
    /// A column of a list or content type, held as its schema XML.
    /// </summary>
    [Serializable]
    public class SPField
    {
        [NonSerialized]
        private XElement schema;

        /// <summary>
        /// The schema as text while the farm is stored (XElement cannot be serialized).
        /// </summary>
        private string storedSchema;

        internal SPField(XElement schema)
        {
            this.schema = schema;
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            storedSchema = SchemaXml;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            schema = XElement.Parse(storedSchema);
        }

        /// <summary>
        /// The name the field is stored under.
        /// </summary>
        public string InternalName
        {
            get { return (string)schema.Attribute("Name") ?? (string)schema.Attribute("StaticName"); }
        }

        /// <summary>
        /// Display name.
        /// </summary>
        public string Title
        {
            get { return (string)schema.Attribute("DisplayName") ?? InternalName; }
        }

        /// <summary>
        /// Kind of the field, from the schema's Type attribute (multi-value users and lookups are
        /// User and Lookup fields).
        /// </summary>
        public SPFieldType Type
        {
            get
            {
                string type = (string)schema.Attribute("Type") ?? "";
                SPFieldType result;
                if (type == "UserMulti")
                {
                    return SPFieldType.User;
                }
                if (type == "LookupMulti")
                {
                    return SPFieldType.Lookup;
                }
                return Enum.TryParse(type, true, out result) ? result : SPFieldType.Invalid;
            }
        }

        public bool Hidden
        {
            get { return GetFlag("Hidden"); }
            set { SetFlag("Hidden", value); }
        }

        public bool ReadOnlyField
        {
            get { return GetFlag("ReadOnly"); }
        }

        public bool Required
        {
            get { return GetFlag("Required"); }
            set { SetFlag("Required", value); }
        }

        public bool EnforceUniqueValues
        {
            get { return GetFlag("EnforceUniqueValues"); }
        }

        /// <summary>
        /// True when the schema says outright that the field is optional (Required="FALSE").
        /// </summary>
        internal bool StatedOptional
        {
            get { return string.Equals((string)schema.Attribute("Required"), "FALSE", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// The field's schema XML.
        /// </summary>
        public string SchemaXml
        {
            get { return schema.ToString(SaveOptions.DisableFormatting); }
        }

        private bool GetFlag(string name)
        {
            return string.Equals((string)schema.Attribute(name), "TRUE", StringComparison.OrdinalIgnoreCase);
        }

        private void SetFlag(string name, bool value)
        {
            schema.SetAttributeValue(name, value ? "TRUE" : "FALSE");
        }

        /// <summary>
        /// A new field with a copy of this field's schema.
        /// </summary>
        internal SPField Copy()
        {
            return new SPField(new XElement(schema));
        }

        /// <summary>
        /// The value as the field stores it: text given for a number, date or yes/no field is
        /// converted, empty text clears the value, other values are kept as they are.
        /// </summary>
        internal object ConvertValue(object value)
        {
            string text = value as string;
            if (text == null)
            {
                return value;
            }
            if (text == "")
            {
                return null;
            }
            try
            {
                switch (Type)
                {
                    case SPFieldType.Number:
                    case SPFieldType.Currency:
                        return double.Parse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
                    case SPFieldType.Integer:
                    case SPFieldType.Counter:
                        return int.Parse(text, CultureInfo.InvariantCulture);
                    case SPFieldType.DateTime:
                        DateTime date;
                        if (DateTime.TryParseExact(text, "yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                        {
                            return date;
                        }
                        return DateTime.Parse(text, CultureInfo.CurrentCulture);
                    case SPFieldType.Boolean:
                        return text == "1" || string.Equals(text, "TRUE", StringComparison.OrdinalIgnoreCase) || string.Equals(text, "Yes", StringComparison.OrdinalIgnoreCase);
                    case SPFieldType.ContentTypeId:
                        return new SPContentTypeId(text);
                    default:
                        return text;
                }
            }
            catch (FormatException)
            {
                if (Type == SPFieldType.DateTime)
                {
                    throw new SPException("Invalid date/time value. A date/time field contains invalid data. Please check the value and try again.");
                }
                throw new SPException("Invalid number value. A number field contains invalid data. Please check the value and try again.");
            }
        }

        #region Built-in fields

        /// <summary>
        /// Schemas of the fields the list templates and built-in content types use.
        /// </summary>
        private static readonly Dictionary<string, string> BuiltInSchemas = new Dictionary<string, string>
        {
            { "ID", "<Field Name=\"ID\" StaticName=\"ID\" DisplayName=\"ID\" Type=\"Counter\" ReadOnly=\"TRUE\" />" },
            { "ContentTypeId", "<Field Name=\"ContentTypeId\" StaticName=\"ContentTypeId\" DisplayName=\"Content Type ID\" Type=\"ContentTypeId\" Hidden=\"TRUE\" ReadOnly=\"TRUE\" />" },
            { "ContentType", "<Field Name=\"ContentType\" StaticName=\"ContentType\" DisplayName=\"Content Type\" Type=\"Computed\" />" },
            { "Title", "<Field Name=\"Title\" StaticName=\"Title\" DisplayName=\"Title\" Type=\"Text\" Required=\"TRUE\" />" },
            { "Modified", "<Field Name=\"Modified\" StaticName=\"Modified\" DisplayName=\"Modified\" Type=\"DateTime\" ReadOnly=\"TRUE\" />" },
            { "Created", "<Field Name=\"Created\" StaticName=\"Created\" DisplayName=\"Created\" Type=\"DateTime\" ReadOnly=\"TRUE\" />" },
            { "Author", "<Field Name=\"Author\" StaticName=\"Author\" DisplayName=\"Created By\" Type=\"User\" ReadOnly=\"TRUE\" />" },
            { "Editor", "<Field Name=\"Editor\" StaticName=\"Editor\" DisplayName=\"Modified By\" Type=\"User\" ReadOnly=\"TRUE\" />" },
            { "Attachments", "<Field Name=\"Attachments\" StaticName=\"Attachments\" DisplayName=\"Attachments\" Type=\"Attachments\" />" },
            { "FileLeafRef", "<Field Name=\"FileLeafRef\" StaticName=\"FileLeafRef\" DisplayName=\"Name\" Type=\"File\" Hidden=\"TRUE\" />" },
            { "FileDirRef", "<Field Name=\"FileDirRef\" StaticName=\"FileDirRef\" DisplayName=\"Path\" Type=\"Lookup\" Hidden=\"TRUE\" ReadOnly=\"TRUE\" />" },
            { "FileRef", "<Field Name=\"FileRef\" StaticName=\"FileRef\" DisplayName=\"URL Path\" Type=\"Lookup\" Hidden=\"TRUE\" ReadOnly=\"TRUE\" />" },
            { "FSObjType", "<Field Name=\"FSObjType\" StaticName=\"FSObjType\" DisplayName=\"Item Type\" Type=\"Lookup\" Hidden=\"TRUE\" ReadOnly=\"TRUE\" />" },
            { "LinkTitle", "<Field Name=\"LinkTitle\" StaticName=\"LinkTitle\" DisplayName=\"Title\" Type=\"Computed\" ReadOnly=\"TRUE\" />" },
            { "LinkFilename", "<Field Name=\"LinkFilename\" StaticName=\"LinkFilename\" DisplayName=\"Name\" Type=\"Computed\" ReadOnly=\"TRUE\" />" },
            { "DocIcon", "<Field Name=\"DocIcon\" StaticName=\"DocIcon\" DisplayName=\"Type\" Type=\"Computed\" ReadOnly=\"TRUE\" />" },
            { "Body", "<Field Name=\"Body\" StaticName=\"Body\" DisplayName=\"Body\" Type=\"Note\" />" },
            { "ThreadIndex", "<Field Name=\"ThreadIndex\" StaticName=\"ThreadIndex\" DisplayName=\"Thread Index\" Type=\"ThreadIndex\" Hidden=\"TRUE\" ReadOnly=\"TRUE\" />" }
        };

        /// <summary>
        /// A new instance of a built-in field.
        /// </summary>
        internal static SPField BuiltIn(string internalName)
        {
            return new SPField(XElement.Parse(BuiltInSchemas[internalName]));
        }

        #endregion
    }

    /// <summary>
    /// The fields of a list or of a content type.
    /// </summary>
    [Serializable]
    public class SPFieldCollection : IEnumerable
    {
        private readonly List<SPField> fields = new List<SPField>();
        private readonly SPList list;

        /// <summary>
        /// The fields of a list; null for the fields of a content type.
        /// </summary>
        internal SPFieldCollection(SPList list)
        {
            this.list = list;
        }

        public SPField this[int iIndex]
        {
            get { return fields[iIndex]; }
        }

        /// <summary>
        /// The field with that display name (or, failing that, internal name).
        /// </summary>
        public SPField this[string strDisplayName]
        {
            get
            {
                SPField field = FindByName(strDisplayName);
                if (field == null)
                {
                    throw new ArgumentException("Value does not fall within the expected range.");
                }
                return field;
            }
        }

        public int Count
        {
            get { return fields.Count; }
        }

        public SPField GetFieldByInternalName(string strName)
        {
            SPField field = Find(strName);
            if (field == null)
            {
                throw new ArgumentException("Value does not fall within the expected range.");
            }
            return field;
        }

        /// <summary>
        /// Adds a field from its schema XML and returns its internal name. With
        /// AddFieldInternalNameHint the schema's Name is kept (made unique with a number when
        /// taken); otherwise the name comes from the display name. The field joins the list's
        /// default content type, and the default view when asked.
        /// </summary>
        public string AddFieldAsXml(string schemaXml, bool addToDefaultView, SPAddFieldOptions op)
        {
            XElement schema = XElement.Parse(schemaXml);
            string name = (op & SPAddFieldOptions.AddFieldInternalNameHint) != 0 ? (string)schema.Attribute("Name") : null;
            if (string.IsNullOrEmpty(name))
            {
                name = XmlConvert.EncodeLocalName((string)schema.Attribute("DisplayName") ?? (string)schema.Attribute("Name"));
            }
            string unique = name;
            for (int n = 0; Find(unique) != null; n++)
            {
                unique = name + n;
            }
            schema.SetAttributeValue("Name", unique);
            if (schema.Attribute("StaticName") == null)
            {
                schema.SetAttributeValue("StaticName", unique);
            }
            if (schema.Attribute("DisplayName") == null)
            {
                schema.SetAttributeValue("DisplayName", name);
            }
            SPField field = new SPField(schema);
            Add(field);
            if (list != null)
            {
                if (addToDefaultView && list.Views.DefaultViewOrNull != null)
                {
                    list.Views.DefaultViewOrNull.ViewFields.Add(unique);
                }
                if (list.ContentTypes.Count > 0)
                {
                    list.ContentTypes[0].Fields.Add(field);
                }
            }
            return unique;
        }

        /// <summary>
        /// The field with that internal name, or null.
        /// </summary>
        internal SPField Find(string internalName)
        {
            return fields.Find(f => f.InternalName == internalName);
        }

        /// <summary>
        /// The field with that internal name or display name, or null.
        /// </summary>
        internal SPField FindByName(string name)
        {
            return fields.Find(f => f.Title == name) ?? Find(name);
        }

        internal void Add(SPField field)
        {
            fields.Add(field);
        }

        public IEnumerator GetEnumerator()
        {
            return new List<SPField>(fields).GetEnumerator();
        }
    }

    #endregion

    #region Content types

    /// <summary>
    /// Identifier of a content type: "0x" and hexadecimal digits; a child's ID starts with its
    /// parent's.
    /// </summary>
    [Serializable]
    public struct SPContentTypeId
    {
        private readonly string id;

        internal SPContentTypeId(string id)
        {
            this.id = id;
        }

        public static readonly SPContentTypeId Empty = new SPContentTypeId("0x");

        public override string ToString()
        {
            return id ?? "0x";
        }
    }

    /// <summary>
    /// IDs of the built-in content types.
    /// </summary>
    public static class SPBuiltInContentTypeId
    {
        internal static readonly SPContentTypeId Item = new SPContentTypeId("0x01");
        internal static readonly SPContentTypeId Document = new SPContentTypeId("0x0101");
        public static readonly SPContentTypeId Folder = new SPContentTypeId("0x0120");
        public static readonly SPContentTypeId Discussion = new SPContentTypeId("0x012002");
        public static readonly SPContentTypeId Message = new SPContentTypeId("0x0107");
    }

    /// <summary>
    /// A content type of a site collection or list.
    /// </summary>
    [Serializable]
    public class SPContentType
    {
        private readonly SPFieldCollection fields = new SPFieldCollection(null);

        internal SPContentType(SPContentTypeId id, string name)
        {
            Id = id;
            Name = name;
        }

        public SPContentTypeId Id { get; private set; }

        public string Name { get; set; }

        /// <summary>
        /// The fields items of this content type have.
        /// </summary>
        public SPFieldCollection Fields
        {
            get { return fields; }
        }
    }

    /// <summary>
    /// The content types of a site collection or list.
    /// </summary>
    [Serializable]
    public class SPContentTypeCollection : IEnumerable
    {
        private readonly List<SPContentType> contentTypes = new List<SPContentType>();
        private readonly SPList list;

        /// <summary>
        /// The content types of a list; null for those of a site collection.
        /// </summary>
        internal SPContentTypeCollection(SPList list)
        {
            this.list = list;
        }

        public SPContentType this[int index]
        {
            get { return contentTypes[index]; }
        }

        public int Count
        {
            get { return contentTypes.Count; }
        }

        /// <summary>
        /// Adds a site content type to the list: the list gets a child content type (the
        /// parent's ID, "00" and a new GUID) and any of its fields the list does not have yet.
        /// </summary>
        public SPContentType Add(SPContentType contentType)
        {
            if (list == null)
            {
                contentTypes.Add(contentType);
                return contentType;
            }
            SPContentType listType = new SPContentType(new SPContentTypeId(contentType.Id + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant()), contentType.Name);
            foreach (SPField field in contentType.Fields)
            {
                SPField listField = list.Fields.Find(field.InternalName);
                if (listField == null)
                {
                    listField = field.Copy();
                    list.Fields.Add(listField);
                }
                else if (listField.Required && field.StatedOptional)
                {
                    // The content type leaves a required list field optional (a reply's Title):
                    // the list's content type gets its own optional copy of the field.
                    listField = listField.Copy();
                    listField.Required = false;
                }
                listType.Fields.Add(listField);
            }
            contentTypes.Add(listType);
            return listType;
        }

        /// <summary>
        /// The content type with that ID, or null.
        /// </summary>
        internal SPContentType Find(string id)
        {
            return contentTypes.Find(c => string.Equals(c.Id.ToString(), id, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator GetEnumerator()
        {
            return new List<SPContentType>(contentTypes).GetEnumerator();
        }

        /// <summary>
        /// The built-in content types of a new site collection.
        /// </summary>
        internal static SPContentTypeCollection CreateBuiltIn()
        {
            SPContentTypeCollection types = new SPContentTypeCollection(null);
            types.AddBuiltIn(SPBuiltInContentTypeId.Item, "Item", "ContentType", "Title");
            types.AddBuiltIn(SPBuiltInContentTypeId.Document, "Document", "ContentType", "FileLeafRef", "Title");
            types.AddBuiltIn(SPBuiltInContentTypeId.Folder, "Folder", "ContentType", "FileLeafRef");
            types.AddBuiltIn(SPBuiltInContentTypeId.Discussion, "Discussion", "ContentType", "Title", "Body");
            types.AddBuiltIn(SPBuiltInContentTypeId.Message, "Message", "ContentType", "Title", "Body");
            // A reply needs no title.
            types.FindByName("Message").Fields.Find("Title").Required = false;
            return types;
        }

        private void AddBuiltIn(SPContentTypeId id, string name, params string[] fieldNames)
        {
            SPContentType contentType = new SPContentType(id, name);
            foreach (string fieldName in fieldNames)
            {
                contentType.Fields.Add(SPField.BuiltIn(fieldName));
            }
            contentTypes.Add(contentType);
        }

        /// <summary>
        /// The site content type with that name.
        /// </summary>
        internal SPContentType FindByName(string name)
        {
            return contentTypes.Find(c => c.Name == name);
        }
    }

    #endregion

    #region Views

    /// <summary>
    /// A view of a list.
    /// </summary>
    [Serializable]
    public class SPView
    {
        private readonly SPViewCollection owner;
        private readonly SPViewFieldCollection viewFields = new SPViewFieldCollection();
        private readonly SPViewCollection.SPViewType viewType;
        private bool defaultView;

        internal SPView(SPViewCollection owner, string title, SPViewCollection.SPViewType viewType, bool personalView)
        {
            this.owner = owner;
            this.viewType = viewType;
            Title = title;
            PersonalView = personalView;
        }

        public SPViewFieldCollection ViewFields
        {
            get { return viewFields; }
        }

        /// <summary>
        /// Whether this is the list's default view; making a view default makes the others not.
        /// </summary>
        public bool DefaultView
        {
            get { return defaultView; }
            set
            {
                if (value)
                {
                    owner.ClearDefault();
                }
                defaultView = value;
            }
        }

        public bool EditorModified { get; set; }

        public bool Hidden { get; set; }

        public bool IncludeRootFolder { get; set; }

        public bool MobileDefaultView { get; set; }

        public bool MobileView { get; set; }

        public bool Paged { get; set; }

        public bool PersonalView { get; private set; }

        public string Formats { get; set; }

        public string Joins { get; set; }

        public string Method { get; set; }

        public string ProjectedFields { get; set; }

        public string Query { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Kind of the view in upper case ("HTML", "GRID", ...).
        /// </summary>
        public string Type
        {
            get { return viewType.ToString().ToUpperInvariant(); }
        }

        public string ViewData { get; set; }

        public uint RowLimit { get; set; }

        /// <summary>
        /// The in-memory view holds its settings directly, so nothing is left to save.
        /// </summary>
        public void Update()
        {
        }
    }

    /// <summary>
    /// The views of a list.
    /// </summary>
    [Serializable]
    public class SPViewCollection
    {
        /// <summary>
        /// Kinds of view.
        /// </summary>
        public enum SPViewType
        {
            Html = 1,
            Grid = 2048,
            Calendar = 524288,
            Recurrence = 8193,
            Chart = 131072,
            Gantt = 67108864
        }

        private readonly List<SPView> views = new List<SPView>();

        internal SPViewCollection()
        {
        }

        public SPView this[int index]
        {
            get { return views[index]; }
        }

        public int Count
        {
            get { return views.Count; }
        }

        /// <summary>
        /// Creates a view with those fields and settings.
        /// </summary>
        public SPView Add(string strViewName, StringCollection strCollViewFields, string strQuery, string strViewJoins, string strViewProjectedFields, uint iRowLimit, bool bPaged, bool bMakeViewDefault, SPViewCollection.SPViewType type, bool bPersonalView)
        {
            SPView view = new SPView(this, strViewName, type, bPersonalView);
            if (strCollViewFields != null)
            {
                foreach (string field in strCollViewFields)
                {
                    view.ViewFields.Add(field);
                }
            }
            view.Query = strQuery;
            view.Joins = strViewJoins;
            view.ProjectedFields = strViewProjectedFields;
            view.RowLimit = iRowLimit;
            view.Paged = bPaged;
            views.Add(view);
            if (bMakeViewDefault)
            {
                view.DefaultView = true;
            }
            return view;
        }

        /// <summary>
        /// The default view, or null.
        /// </summary>
        internal SPView DefaultViewOrNull
        {
            get { return views.Find(v => v.DefaultView); }
        }

        internal void ClearDefault()
        {
            foreach (SPView view in views)
            {
                view.DefaultView = false;
            }
        }
    }

    /// <summary>
    /// The field names a view shows.
    /// </summary>
    [Serializable]
    public class SPViewFieldCollection
    {
        private readonly List<string> fieldNames = new List<string>();

        internal SPViewFieldCollection()
        {
        }

        public string this[int index]
        {
            get { return fieldNames[index]; }
        }

        public int Count
        {
            get { return fieldNames.Count; }
        }

        public void Add(string strField)
        {
            fieldNames.Add(strField);
        }

        public void DeleteAll()
        {
            fieldNames.Clear();
        }
    }

    #endregion
}
