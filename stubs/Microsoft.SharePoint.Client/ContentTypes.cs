// Stand-in for SharePoint's client object model (Microsoft.SharePoint.Client.dll): content types,
// written from this project's callers. Each ContentType is a view over a server SPContentType.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Client
{
    #region Content types

    public class ContentType : ClientObject
    {
        private FieldCollection fields;

        internal SPContentType SPContentType
        {
            get { return (SPContentType)ServerObject; }
        }

        public ContentTypeId Id
        {
            get { return new ContentTypeId(SPContentType.Id.ToString()); }
        }

        public string Name
        {
            get { return SPContentType.Name; }
        }

        public FieldCollection Fields
        {
            get { return fields ?? (fields = Child<FieldCollection>(() => SPContentType.Fields)); }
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
    public sealed class ContentTypeId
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
