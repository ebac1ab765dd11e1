// Stand-in for SharePoint's client object model (Microsoft.SharePoint.Client.dll): list views, written
// from this project's callers. Each View is a view over a server SPView.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Microsoft.SharePoint.Client
{
    #region Views

    public class View : ClientObject
    {
        private ViewFieldCollection viewFields;

        internal SPView SPView
        {
            get { return (SPView)ServerObject; }
        }

        private void Set(Action<SPView> change)
        {
            Context.AddQuery(() => change(SPView));
        }

        public string Title
        {
            get { return SPView.Title; }
        }

        public string ViewQuery
        {
            get { return SPView.Query; }
        }

        /// <summary>
        /// The view's type name in upper case (for example "HTML").
        /// </summary>
        public string ViewType
        {
            get { return SPView.Type; }
        }

        public bool Paged
        {
            get { return SPView.Paged; }
        }

        public bool PersonalView
        {
            get { return SPView.PersonalView; }
        }

        public bool DefaultView
        {
            get { return SPView.DefaultView; }
        }

        public uint RowLimit
        {
            get { return SPView.RowLimit; }
        }

        /// <summary>
        /// The setters in this stub only queue the change for the next query, so the getter keeps
        /// returning the server value until ExecuteQuery runs. The real client View returns the new
        /// value at once. Like the other getters, this one also reads the server without any Load,
        /// where the real View throws PropertyOrFieldNotInitializedException for a property that
        /// was not loaded.
        /// </summary>
        public bool MobileView
        {
            get { return SPView.MobileView; }
            set { Set(v => v.MobileView = value); }
        }

        public bool MobileDefaultView
        {
            get { return SPView.MobileDefaultView; }
            set { Set(v => v.MobileDefaultView = value); }
        }

        public bool EditorModified
        {
            get { return SPView.EditorModified; }
            set { Set(v => v.EditorModified = value); }
        }

        public string Formats
        {
            get { return SPView.Formats; }
            set { Set(v => v.Formats = value); }
        }

        public bool Hidden
        {
            get { return SPView.Hidden; }
            set { Set(v => v.Hidden = value); }
        }

        public bool IncludeRootFolder
        {
            get { return SPView.IncludeRootFolder; }
            set { Set(v => v.IncludeRootFolder = value); }
        }

        public string Method
        {
            get { return SPView.Method; }
            set { Set(v => v.Method = value); }
        }

        public string ViewData
        {
            get { return SPView.ViewData; }
            set { Set(v => v.ViewData = value); }
        }

        public string ViewJoins
        {
            get { return SPView.Joins; }
            set { Set(v => v.Joins = value); }
        }

        public string ViewProjectedFields
        {
            get { return SPView.ProjectedFields; }
            set { Set(v => v.ProjectedFields = value); }
        }

        public ViewFieldCollection ViewFields
        {
            get { return viewFields ?? (viewFields = Child<ViewFieldCollection>(() => SPView.ViewFields)); }
        }

        public void Update()
        {
            Set(v => v.Update());
        }
    }

    public class ViewCollection : ClientObjectCollection<View>
    {
        internal SPViewCollection SPViews
        {
            get { return (SPViewCollection)ServerObject; }
        }

        internal override IEnumerable<View> FetchItems()
        {
            List<View> result = new List<View>();
            for (int i = 0; i < SPViews.Count; i++)
            {
                result.Add(Wrap<View>(SPViews[i]));
            }
            return result;
        }

        /// <summary>
        /// Creates the view when the query runs (a view of no type is an HTML view).
        /// </summary>
        public View Add(ViewCreationInformation parameters)
        {
            View view = Child<View>(null);
            StringCollection fields = new StringCollection();
            fields.AddRange(parameters.ViewFields ?? new string[0]);
            ViewType type = parameters.ViewTypeKind == ViewType.None ? ViewType.Html : parameters.ViewTypeKind;
            string title = parameters.Title;
            string query = parameters.Query;
            uint rowLimit = parameters.RowLimit;
            bool paged = parameters.Paged;
            bool setAsDefault = parameters.SetAsDefaultView;
            bool personal = parameters.PersonalView;
            Context.AddQuery(() => view.Bind(SPViews.Add(title, fields, query, null, null, rowLimit, paged, setAsDefault, ServerValues.ByName<SPViewCollection.SPViewType>(type), personal)));
            return view;
        }
    }

    public sealed class ViewCreationInformation
    {
        public string Title { get; set; }

        public string[] ViewFields { get; set; }

        public string Query { get; set; }

        public uint RowLimit { get; set; }

        public bool Paged { get; set; }

        public bool PersonalView { get; set; }

        public bool SetAsDefaultView { get; set; }

        public ViewType ViewTypeKind { get; set; }
    }

    public class ViewFieldCollection : ClientObjectCollection<string>
    {
        internal SPViewFieldCollection SPViewFields
        {
            get { return (SPViewFieldCollection)ServerObject; }
        }

        internal override IEnumerable<string> FetchItems()
        {
            List<string> result = new List<string>();
            for (int i = 0; i < SPViewFields.Count; i++)
            {
                result.Add(SPViewFields[i]);
            }
            return result;
        }

        public void Add(string strField)
        {
            Context.AddQuery(() => SPViewFields.Add(strField));
        }

        public void RemoveAll()
        {
            Context.AddQuery(() => SPViewFields.DeleteAll());
        }
    }

    public enum ViewType
    {
        None = 0,
        Html = 1,
        Grid = 2048,
        Calendar = 524288,
        Recurrence = 8193,
        Chart = 131072,
        Gantt = 67108864
    }

    #endregion
}
