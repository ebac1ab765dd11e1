// Stand-in for SharePoint's client object model (Microsoft.SharePoint.Client.dll): the Utilities
// namespace (the discussion board helpers), written from this project's callers.
using System;
using System.Linq;

namespace Microsoft.SharePoint.Client.Utilities
{
    /// <summary>
    /// Discussion board helpers: a discussion is a folder item of the Discussion content type, a reply
    /// an item of the Message content type inside the discussion's folder.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// A discussion titled title in the list's root folder; it is created by its Update.
        /// </summary>
        public static ListItem CreateNewDiscussion(ClientRuntimeContext context, List list, string title)
        {
            ListItem item = list.NewItem(null);
            item.Create = () =>
            {
                SPFolder root = list.SPList.RootFolder;
                SPListItem created = root.SubFolders.Add(FreeFolderName(root, title)).Item;
                created["ContentTypeId"] = ListContentTypeId(list.SPList, SPBuiltInContentTypeId.Discussion);
                created["Title"] = title;
                return created;
            };
            return item;
        }

        /// <summary>
        /// A reply in the folder of the discussion parent; it is created by its Update.
        /// </summary>
        public static ListItem CreateNewDiscussionReply(ClientRuntimeContext context, ListItem parent)
        {
            List list = parent.ParentList;
            ListItem item = list.NewItem(null);
            item.Create = () =>
            {
                SPListItem created = list.SPList.CreateItem(parent.SPListItem.folder, null, null);
                created["ContentTypeId"] = ListContentTypeId(list.SPList, SPBuiltInContentTypeId.Message);
                return created;
            };
            return item;
        }

        /// <summary>
        /// The id of the list's content type derived from the built-in one (the built-in id when the
        /// list has none).
        /// </summary>
        private static string ListContentTypeId(SPList list, SPContentTypeId builtIn)
        {
            SPContentType contentType = list.ContentTypes.Cast<SPContentType>().FirstOrDefault(ct => ct.Id.ToString().StartsWith(builtIn.ToString(), StringComparison.OrdinalIgnoreCase));
            return (contentType == null ? builtIn : contentType.Id).ToString();
        }

        /// <summary>
        /// The title made fit for a folder name, numbered when a folder of that name exists.
        /// </summary>
        private static string FreeFolderName(SPFolder parent, string title)
        {
            string name = new string((title ?? "").Select(c => "\\/:*?\"<>|#%".IndexOf(c) >= 0 ? '_' : c).ToArray()).Trim();
            if (name.Length == 0)
            {
                name = "Discussion";
            }
            string candidate = name;
            for (int i = 1; parent.SubFolders.Cast<SPFolder>().Any(f => string.Equals(f.Name, candidate, StringComparison.OrdinalIgnoreCase)); i++)
            {
                candidate = name + "_" + i;
            }
            return candidate;
        }
    }
}
