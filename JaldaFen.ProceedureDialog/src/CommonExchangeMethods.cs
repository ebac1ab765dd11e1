/*
 * Lookup helpers for SharePoint collections. Each static method scans a collection in order and
 * returns the first entry whose name, internal name or id matches, or a not-found value. Content
 * types are searched by display name in both the client and server object models. The property
 * hands out one shared instance, created on first use under a lock.
 */
using Microsoft.SharePoint.Client;
using SP = Microsoft.SharePoint;

namespace JaldaFen.ProceedureDialog
{
    public partial class CommonExchangeMethods
    {
        public CommonExchangeMethods() { }
        public static CommonExchangeMethods CommonExchangeMethodsObject
        {
            // The null check and the creation both sit inside the lock, so two threads reading at
            // once cannot each build their own instance.
            get
            {
                //This creates a singleton
                //This creates a Nail in the head lock on the object
                lock (CommonExchangeMethodsObject_Locker)
                {
                    if (commonExchangeMethodsObject == null)
                    {
                        commonExchangeMethodsObject = new CommonExchangeMethods();
                    }
                    return commonExchangeMethodsObject;
                }
            }
        }

        //Exchanging Values by Comparing the Names
        public static ContentTypeId GetContentType(string ContentTypeName, ContentTypeCollection ContentTypeCollection)
        {
            // The comparison is exact and case-sensitive; if two content types share a name, the
            // first one wins.
            for (int i = 0; i < ContentTypeCollection.Count; i++)
            {
                if (ContentTypeName == ContentTypeCollection[i].Name)
                {
                    return ContentTypeCollection[i].Id;
                }
            }
            return null;
        }

        public static SP.SPContentTypeId GetContentType(string ContentTypeName, SP.SPContentTypeCollection ContentTypeCollection)
        {
            for (int i = 0; i < ContentTypeCollection.Count; i++)
            {
                if (ContentTypeName == ContentTypeCollection[i].Name)
                {
                    return ContentTypeCollection[i].Id;
                }
            }
            // SPContentTypeId.Empty is the no-match result here, where the client overload returns
            // null.
            return SP.SPContentTypeId.Empty;
        }

        /// <summary>
        /// Returns the position in listItems, not the id: items with ids 7, 12 and 30 and
        /// IdProperty 12 give 1, while an absent id gives -1.
        /// </summary>
        public static int GetIDInCCListByIdProperty(ListItemCollection listItems, int IdProperty)
        {
            for (int i = 0; i < listItems.Count; i++)
            {
                if (listItems[i].Id == IdProperty)
                {
                    return i;
                }
            }
            return -1;
        }

        //Exchanging Values by Comparing the Names

        public static Folder GetFolderByName(ClientObjectCollection<Folder> Collection, string Name)
        {
            // The client context must already have loaded the collection and its Name values
            // before this loop reads them.
            foreach (var item in Collection)
            {
                if (item.Name == Name)
                {
                    return item;
                }
            }
            return null;
        }

        public static Field GetFieldByInternalName(ClientObjectCollection<Field> Collection, string InternalName)
        {
            foreach (var item in Collection)
            {
                // Matches InternalName, not the display title, and returns null when nothing
                // matches.
                if (item.InternalName == InternalName)
                {
                    return item;
                }
            }
            return null;
        }

    }
}
