// Stand-in for SharePoint's client object model (Microsoft.SharePoint.Client.dll): fields and field
// values, written from this project's callers. Each Field is a view over a server SPField.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    #region Fields

    /// <summary>
    /// Properties here read the server SPField directly, so they give values without Load or
    /// ExecuteQuery, unlike the library, where reading a property that was not loaded throws
    /// PropertyOrFieldNotInitializedException.
    /// </summary>
    public class Field : ClientObject
    {
        internal SPField SPField
        {
            get { return (SPField)ServerObject; }
        }

        /// <summary>
        /// An attribute of the field's schema (null when absent).
        /// </summary>
        internal string SchemaAttribute(string name)
        {
            XAttribute attribute = XElement.Parse(SPField.SchemaXml).Attribute(name);
            return attribute == null ? null : attribute.Value;
        }

        public string InternalName
        {
            get { return SPField.InternalName; }
        }

        public string Title
        {
            get { return SPField.Title; }
        }

        public FieldType FieldTypeKind
        {
            get { return ServerValues.ByName<FieldType>(SPField.Type); }
        }

        public bool Hidden
        {
            get { return SPField.Hidden; }
        }

        public bool ReadOnlyField
        {
            get { return SPField.ReadOnlyField; }
        }

        public bool Required
        {
            get { return SPField.Required; }
        }

        public bool EnforceUniqueValues
        {
            get { return SPField.EnforceUniqueValues; }
        }

        public string SchemaXml
        {
            get { return SPField.SchemaXml; }
        }

        /// <summary>
        /// The Default element of the field's schema (null when it has none).
        /// </summary>
        public string DefaultValue
        {
            get
            {
                XElement element = XElement.Parse(SPField.SchemaXml).Element("Default");
                return element == null ? null : element.Value;
            }
        }

        /// <summary>
        /// A proxy of the field's own kind (FieldNumber, FieldCurrency or Field).
        /// </summary>
        internal static Field Wrap(ClientObject owner, SPField field)
        {
            switch (field.Type)
            {
                case SPFieldType.Currency:
                    return owner.Wrap<FieldCurrency>(field);
                case SPFieldType.Number:
                    return owner.Wrap<FieldNumber>(field);
                default:
                    return owner.Wrap<Field>(field);
            }
        }
    }

    public class FieldNumber : Field
    {
    }

    public class FieldCurrency : FieldNumber
    {
        /// <summary>
        /// The LCID attribute of the field's schema.
        /// </summary>
        public int CurrencyLocaleId
        {
            get
            {
                string lcid = SchemaAttribute("LCID");
                return lcid == null ? 0 : int.Parse(lcid);
            }
        }
    }

    public class FieldCollection : ClientObjectCollection<Field>
    {
        internal SPFieldCollection SPFields
        {
            get { return (SPFieldCollection)ServerObject; }
        }

        internal override IEnumerable<Field> FetchItems()
        {
            return SPFields.Cast<SPField>().Select(f => Field.Wrap(this, f)).ToList();
        }

        /// <summary>
        /// The first field that matches, found when the query runs.
        /// </summary>
        private Field Find(string name, Func<SPField, bool> match)
        {
            Field field = Child<Field>(() =>
            {
                SPField found = SPFields.Cast<SPField>().FirstOrDefault(match);
                if (found == null)
                {
                    throw new ServerException("Column '" + name + "' does not exist. It may have been deleted by another user.", new ArgumentException().HResult, null);
                }
                return found;
            });
            return field;
        }

        public Field GetByInternalNameOrTitle(string strName)
        {
            return Find(strName, f => f.InternalName == strName || f.Title == strName);
        }

        public Field GetByTitle(string title)
        {
            return Find(title, f => f.Title == title);
        }

        /// <summary>
        /// Adds the field when the query runs.
        /// </summary>
        public Field AddFieldAsXml(string schemaXml, bool addToDefaultView, AddFieldOptions options)
        {
            Field field = Child<Field>(null);
            Context.AddQuery(() => field.Bind(SPFields.GetFieldByInternalName(SPFields.AddFieldAsXml(schemaXml, addToDefaultView, (SPAddFieldOptions)(int)options))));
            return field;
        }
    }

    #endregion

    #region Field values

    public class FieldLookupValue
    {
        public int LookupId { get; set; }

        public string LookupValue { get; internal set; }
    }

    public class FieldUserValue : FieldLookupValue
    {
    }

    /// <summary>
    /// The item's values as text.
    /// </summary>
    public sealed class FieldStringValues : ClientObject
    {
        internal ListItem Owner;

        /// <summary>
        /// This stub builds the text when it is read, from the owner item's client-side values, so
        /// values set since the last query show here; the library returns the text the server sent
        /// when the values were loaded.
        /// </summary>
        public string this[string fieldName]
        {
            get { return ServerValues.AsText(Owner[fieldName]); }
        }
    }

    #endregion

    #region Enums

    /// <summary>
    /// Only AddFieldInternalNameHint is defined in this stub; the library's enum also has
    /// DefaultValue, AddToDefaultContentType, AddFieldToDefaultView and other flags.
    /// </summary>
    [Flags]
    public enum AddFieldOptions
    {
        AddFieldInternalNameHint = 8
    }

    public enum FieldType
    {
        Invalid = 0,
        Integer = 1,
        Text = 2,
        Note = 3,
        DateTime = 4,
        Counter = 5,
        Choice = 6,
        Lookup = 7,
        Boolean = 8,
        Number = 9,
        Currency = 10,
        URL = 11,
        Computed = 12,
        Threading = 13,
        Guid = 14,
        MultiChoice = 15,
        GridChoice = 16,
        Calculated = 17,
        File = 18,
        Attachments = 19,
        User = 20,
        Recurrence = 21,
        CrossProjectLink = 22,
        ModStat = 23,
        Error = 24,
        ContentTypeId = 25,
        PageSeparator = 26,
        ThreadIndex = 27,
        WorkflowStatus = 28,
        AllDayEvent = 29,
        WorkflowEventType = 30,
        Geolocation = 31,
        OutcomeChoice = 32,
        MaxItems = 33
    }

    #endregion
}
