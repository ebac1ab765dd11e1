// Stand-in for SharePoint's client object model (Microsoft.SharePoint.Client.dll): content types,
// written from this project's callers. Each ContentType is a view over a server SPContentType.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Client
{
    #region Content types

    public class ContentType : ClientObject
    {
        private FieldCollection fields;

        /// <summary>
        /// The id when it is known without the server (a parent's id is taken from its child's).
        /// </summary>
        internal string KnownId;

        internal SPContentType SPContentType
        {
            get { return (SPContentType)ServerObject; }
        }

        public ContentTypeId Id
        {
            get { return new ContentTypeId(StringId); }
        }

        public string StringId
        {
            get { return KnownId ?? SPContentType.Id.ToString(); }
        }

        public string Name
        {
            get { return SPContentType.Name; }
            set { Context.AddQuery(() => SPContentType.Name = value); }
        }

        public FieldCollection Fields
        {
            get { return fields ?? (fields = Child<FieldCollection>(() => SPContentType.Fields)); }
        }

        /// <summary>
        /// The content type this one derives from: its id without the last part ("00" and a GUID, or
        /// two hex digits), found among the web's content types.
        /// </summary>
        public ContentType Parent
        {
            get
            {
                string id = StringId;
                int length = id.Length > 36 && id.Substring(id.Length - 34, 2) == "00" ? id.Length - 34 : Math.Max(2, id.Length - 2);
                string parentId = id.Substring(0, length);
                ContentType parent = Child<ContentType>(() => ((ClientContext)Context).Web.SPWeb.AvailableContentTypes.Cast<SPContentType>().First(ct => ct.Id.ToString() == parentId));
                parent.KnownId = parentId;
                return parent;
            }
        }
    }

    public class ContentTypeCollection : ClientObjectCollection<ContentType>
    {
        internal SPContentTypeCollection SPContentTypes
        {
            get { return (SPContentTypeCollection)ServerObject; }
        }

        internal override IEnumerable<ContentType> FetchItems()
        {
            return SPContentTypes.Cast<SPContentType>().Select(ct => Wrap<ContentType>(ct)).ToList();
        }

        /// <summary>
        /// Adds a web content type to the list when the query runs.
        /// </summary>
        public ContentType AddExistingContentType(ContentType contentType)
        {
            ContentType added = Child<ContentType>(null);
            Context.AddQuery(() => added.Bind(SPContentTypes.Add(contentType.SPContentType)));
            return added;
        }
    }

    /// <summary>
    /// A content type id; ToString gives its "0x..." form.
    /// </summary>
    public sealed class ContentTypeId : ClientValueObject
    {
        private readonly string value;

        internal ContentTypeId(string value)
        {
            this.value = value;
        }

        public override string ToString()
        {
            return value;
        }
    }

    #endregion
}
