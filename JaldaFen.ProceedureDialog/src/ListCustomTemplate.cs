/*
 * Copies a SharePoint list's settings, views, fields, content type names and, optionally, its role
 * assignments into a template object, and can build a new list from that template. Capturing and
 * building each come in two forms: one over the client object model through a ClientContext, and
 * one over the server object model through SPList and SPWeb. Both forms fill the same fields, so a
 * template captured in one mode can be used to build a list in the other. Templates move as XML:
 * CreateXml serializes an instance to an XListSettings element, and Load turns such an element
 * back into an instance. In both CreateList forms, list properties are set first, then fields are
 * added before views are filled, and permissions are handled last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Microsoft.SharePoint;

namespace JaldaFen.ProceedureDialog
{
    /// <summary>
    /// XmlRoot names the serialized root element XListSettings. CreateXml returns that element and
    /// Load expects it. The public parameterless constructor further down is what XmlSerializer
    /// uses to build instances.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlRoot("XListSettings")]
    public class ListCustomTemplate
    {
        /// <summary>
        /// Each scalar setting is written as an attribute of the root element, so every one must be
        /// a type XmlSerializer can write as an attribute.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool OnQuickLaunch;
        [System.Xml.Serialization.XmlAttribute]
        public string Description;
        /// <summary>
        /// Holds the base template number of the source list. The client constructor copies
        /// BaseTemplate as is, and the server constructor casts SPListTemplateType to int.
        /// CreateList passes it back as TemplateType, or casts it to SPListTemplateType in server
        /// mode.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public int ListType;
        [System.Xml.Serialization.XmlAttribute]
        public bool EnableModeration;
        [System.Xml.Serialization.XmlAttribute]
        public bool EnableVersioning;
        [System.Xml.Serialization.XmlAttribute]
        public bool EnableMinorVersions;
        /// <summary>
        /// Stored as the client enum in both modes. The server paths convert it to and from
        /// Microsoft.SharePoint.DraftVisibilityType by member name, so the two enums must share
        /// member names.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public Microsoft.SharePoint.Client.DraftVisibilityType DraftVersionVisibility;
        [System.Xml.Serialization.XmlAttribute]
        public bool ContentTypesEnabled;
        [System.Xml.Serialization.XmlAttribute]
        public bool EnableAttachments;
        [System.Xml.Serialization.XmlAttribute]
        public bool EnableFolderCreation;
        [System.Xml.Serialization.XmlAttribute]
        public bool NoCrawl;
        [System.Xml.Serialization.XmlAttribute]
        public string ValidationFormula;
        [System.Xml.Serialization.XmlAttribute]
        public string ValidationMessage;
        [System.Xml.Serialization.XmlAttribute]
        public bool Hidden;
        [System.Xml.Serialization.XmlAttribute]
        public bool IsApplicationList;
        [System.Xml.Serialization.XmlAttribute]
        public string Direction;
        [System.Xml.Serialization.XmlAttribute]
        public bool MultipleDataList;
        /// <summary>
        /// Holds only the fields that pass the capture filter: visible, writable, not the
        /// ContentType field and not an attachments field. CreateList removes entries whose
        /// internal name the new list already has, then adds the rest.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("FieldsTemplate")]
        [System.Xml.Serialization.XmlArray("FieldsTemplates")]
        public List<FieldTemplate> FieldsTemplates = new List<FieldTemplate>(); 
        /// <summary>
        /// Holds one entry per source view. CreateList treats a title match on the new list as an
        /// existing view to refill and removes that entry, then creates new views from whatever
        /// entries remain.
        /// </summary>
        [System.Xml.Serialization.XmlArray("ViewsTemplates")]
        [System.Xml.Serialization.XmlArrayItem("ViewsTemplate")]
        public List<ViewTemplate> ViewsTemplates = new List<ViewTemplate>(); 
        /// <summary>
        /// Holds content type names only. CreateList looks each name up among the web's available
        /// content types.
        /// </summary>
        [System.Xml.Serialization.XmlArray("ContentTypes")]
        [System.Xml.Serialization.XmlArrayItem("ContentType")]
        public List<string> ContentTypes = new List<string>(); 
        /// <summary>
        /// Has no initializer, so it stays null unless the source list had unique role assignments
        /// and permissions were requested. It is also null after Load when the XML has no
        /// SPPermissions element. CreateList skips permissions on null, resets inheritance on an
        /// empty list, and otherwise replaces all assignments with these entries.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("Permission")]
        [System.Xml.Serialization.XmlArray("SPPermissions")]
        public List<Permission> Permissions;

        /// <summary>
        /// Captures a template through the client object model, batching requests into a few round
        /// trips. One query covers list properties, fields, views and content types. Further
        /// queries fetch view field names and field schemas, and two more run for members and
        /// binding names when permissions are captured.
        /// </summary>
        public ListCustomTemplate(Microsoft.SharePoint.Client.ClientContext ctx, Microsoft.SharePoint.Client.List CurList, bool IsPreservePermissions)
        {
            // Several Load calls on the same object add up, and nothing is fetched until
            // ExecuteQuery. Reading any of these properties before that call would fail.
            ctx.Load(CurList, L => L.Fields, L => L.Views, L => L.OnQuickLaunch, L => L.HasUniqueRoleAssignments, L => L.RoleAssignments, L => L.Description, L => L.EnableModeration, L => L.ValidationFormula, L => L.ValidationMessage);
            ctx.Load(CurList, L => L.EnableMinorVersions, L => L.DraftVersionVisibility, L => L.ContentTypesEnabled);
            ctx.Load(CurList, L => L.EnableAttachments, L => L.EnableFolderCreation, L => L.NoCrawl, L => L.Hidden);
            ctx.Load(CurList, L => L.IsApplicationList, L => L.Direction, L => L.MultipleDataList, L => L.EnableVersioning);
            ctx.Load(CurList, L => L.BaseTemplate, L => L.ContentTypesEnabled, L => L.ContentTypes);
            ctx.ExecuteQuery();
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Starting to load List properties(ClientContext mode)");
            OnQuickLaunch = CurList.OnQuickLaunch;
            Description = CurList.Description;
            ListType = CurList.BaseTemplate;
            EnableModeration = CurList.EnableModeration;
            EnableVersioning = CurList.EnableVersioning;
            EnableMinorVersions = CurList.EnableMinorVersions;
            DraftVersionVisibility = CurList.DraftVersionVisibility;
            ContentTypesEnabled = CurList.ContentTypesEnabled;
            EnableAttachments = CurList.EnableAttachments;
            EnableFolderCreation = CurList.EnableFolderCreation;
            NoCrawl = CurList.NoCrawl;
            ValidationFormula = CurList.ValidationFormula;
            ValidationMessage = CurList.ValidationMessage;
            Hidden = CurList.Hidden;
            IsApplicationList = CurList.IsApplicationList;
            Direction = CurList.Direction;
            MultipleDataList = CurList.MultipleDataList;
            // Filled from the default view while views are read, then used to mark which fields
            // belong on the default view. The views loop must therefore run before the fields
            // loop. With no default view, the list stays empty and every field gets
            // AddToDefaultView false.
            List<string> DefaultViewFields = new List<string>();
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Starting to load List views data(ClientContext mode)");
            Microsoft.SharePoint.Client.ViewCollection Views = CurList.Views;
            for (int v = 0; v < Views.Count; v++)
            {
                // ViewFields is requested for each view, and all of these requests go out together
                // in the single ExecuteQuery below.
                ctx.Load(Views[v], V => V.ViewFields);
            }
            ctx.ExecuteQuery();
            for (int v = 0; v < Views.Count; v++)
            {
                string[] ViewFields = Views[v].ViewFields.ToArray();
                if (Views[v].DefaultView)
                {
                    DefaultViewFields = ViewFields.ToList();
                }
                // Turns the upper-case type string into an enum member name, because Enum.Parse
                // here is case-sensitive. For example, "HTML" becomes "H" + "tml" = "Html", and
                // "GRID" becomes "Grid". The string must be non-empty and match a ViewType member,
                // or indexing or Enum.Parse throws.
                string str = Views[v].ViewType[0] + Views[v].ViewType.Substring(1).ToLower(); 
                // The source DefaultView flag is passed as SetAsDefaultView, so CreateList makes
                // the same view the default when it creates it.
                ViewsTemplates.Add(new ViewTemplate
                    (
                    Views[v].ViewQuery,
                    Views[v].Title,
                    Views[v].Paged,
                    Views[v].PersonalView,
                    Views[v].DefaultView,
                    Views[v].RowLimit,
                    ViewFields,
                    (Microsoft.SharePoint.Client.ViewType)Enum.Parse(typeof(Microsoft.SharePoint.Client.ViewType), str),
                    Views[v].MobileView,
                    Views[v].MobileDefaultView,
                    Views[v].EditorModified,
                    Views[v].Formats,
                    Views[v].Hidden,
                    Views[v].IncludeRootFolder,
                    Views[v].Method,
                    Views[v].ViewData,
                    Views[v].ViewJoins,
                    Views[v].ViewProjectedFields
                    )
                    );
            }
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Starting to load List fields data(ClientContext mode)");
            Microsoft.SharePoint.Client.FieldCollection Fields = CurList.Fields;
            for (int f = 0; f < Fields.Count; f++)
            {
                // SchemaXml is requested for each field in one batch. It is the definition
                // CreateList later hands to AddFieldAsXml.
                ctx.Load(Fields[f], F => F.SchemaXml);
            }
            ctx.ExecuteQuery();
            for (int f = 0; f < Fields.Count; f++)
            {
                // Keeps visible, writable fields other than the ContentType field and attachments.
                // A kept field counts toward the default view when its internal name appears in
                // DefaultViewFields; for example, Title shown in the default view gives
                // AddToDefaultView true.
                if ((!Fields[f].Hidden) && (!Fields[f].ReadOnlyField) && (Fields[f].InternalName != "ContentType") && (Fields[f].FieldTypeKind != Microsoft.SharePoint.Client.FieldType.Attachments))
                {
                    FieldsTemplates.Add(new FieldTemplate(Fields[f].InternalName, Fields[f].SchemaXml, DefaultViewFields.IndexOf(Fields[f].InternalName) >= 0));
                }
            }
            ContentTypesEnabled = CurList.ContentTypesEnabled;
            // Only names are kept, not the content type definitions, so building a list later can
            // only attach content types that already exist under the same name.
            foreach (Microsoft.SharePoint.Client.ContentType CurCT in CurList.ContentTypes)
            {
                ContentTypes.Add(CurCT.Name);
            }
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Starting to load List permissions(ClientContext mode)");
            // Permissions stays null when the list inherits permissions or preservation is off,
            // and CreateList reads null as leaving inheritance untouched.
            if (CurList.HasUniqueRoleAssignments)
            {
                if (IsPreservePermissions)
                {
                    for (int x = 0; x < CurList.RoleAssignments.Count; x++)
                    {
                        // The first round fetches each assignment's member and its binding
                        // collection. The binding names need a second round, because the binding
                        // objects only exist on the client after this query.
                        ctx.Load(CurList.RoleAssignments[x], RA => RA.Member, RA => RA.Member.LoginName, RA => RA.RoleDefinitionBindings);
                    }
                    ctx.ExecuteQuery();
                    for (int x = 0; x < CurList.RoleAssignments.Count; x++)
                    {
                        for (int y = 0; y < CurList.RoleAssignments[x].RoleDefinitionBindings.Count; y++)
                        {
                            ctx.Load(CurList.RoleAssignments[x].RoleDefinitionBindings[y], RDB => RDB.Name);
                        }
                    }
                    ctx.ExecuteQuery();
                    Permissions = new List<Permission>();
                    for (int x = 0; x < CurList.RoleAssignments.Count; x++)
                    {
                        // Assignments with no bindings are skipped, and so is one whose single
                        // binding is Guest. For example, bindings {Guest} give no entry, while
                        // {Guest, Contributor} give an entry holding Contributor only, because the
                        // inner loop drops Guest.
                        if (CurList.RoleAssignments[x].RoleDefinitionBindings.Count > 0)
                        {
                            if ((CurList.RoleAssignments[x].RoleDefinitionBindings.Count != 1) || (CurList.RoleAssignments[x].RoleDefinitionBindings[0].RoleTypeKind != Microsoft.SharePoint.Client.RoleType.Guest))
                            {
                                Permissions.Add(new Permission());
                                // The member's Title is stored as the name CreateList later
                                // resolves through SharePointHelper.MemberDefined. The server
                                // constructor stores Member.Name instead.
                                Permissions[Permissions.Count - 1].MemberName = CurList.RoleAssignments[x].Member.Title;
                                Permissions[Permissions.Count - 1].RoleDefinitionBindingsTypes = new List<SPRoleType>();
                                for (int y = 0; y < CurList.RoleAssignments[x].RoleDefinitionBindings.Count; y++)
                                {
                                    if (CurList.RoleAssignments[x].RoleDefinitionBindings[y].RoleTypeKind != Microsoft.SharePoint.Client.RoleType.Guest)
                                    {
                                        // The client RoleType is converted to SPRoleType through
                                        // its member name, so this relies on the two enums sharing
                                        // names.
                                        Permissions[Permissions.Count - 1].RoleDefinitionBindingsTypes.Add((SPRoleType)Enum.Parse(typeof(SPRoleType), CurList.RoleAssignments[x].RoleDefinitionBindings[y].RoleTypeKind.ToString()));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Used by XmlSerializer. It leaves the three template lists at their empty initializers
        /// and Permissions null.
        /// </summary>
        public ListCustomTemplate() { }
        /// <summary>
        /// Performs the same capture as the client constructor, but reads directly from a server
        /// SPList, so there is no loading or batching. Enum values that differ between the two
        /// object models are converted by member name into the client types the fields hold.
        /// </summary>
        public ListCustomTemplate(Microsoft.SharePoint.SPList CurList, bool IsPreservePermissions)
        {
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Starting to load List properties(SP mode)");
            OnQuickLaunch = CurList.OnQuickLaunch;
            Description = CurList.Description;
            ListType = (int)CurList.BaseTemplate;
            EnableModeration = CurList.EnableModeration;
            EnableVersioning = CurList.EnableVersioning;
            EnableMinorVersions = CurList.EnableMinorVersions;
            // Converts the server DraftVisibilityType to the client enum the field stores,
            // matching by member name.
            DraftVersionVisibility = (Microsoft.SharePoint.Client.DraftVisibilityType)Enum.Parse(typeof(Microsoft.SharePoint.Client.DraftVisibilityType), CurList.DraftVersionVisibility.ToString());
            ContentTypesEnabled = CurList.ContentTypesEnabled;
            EnableAttachments = CurList.EnableAttachments;
            EnableFolderCreation = CurList.EnableFolderCreation;
            NoCrawl = CurList.NoCrawl;
            ValidationFormula = CurList.ValidationFormula;
            ValidationMessage = CurList.ValidationMessage;
            Hidden = CurList.Hidden;
            IsApplicationList = CurList.IsApplicationList;
            Direction = CurList.Direction;
            MultipleDataList = CurList.MultipleDataList;
            List<string> DefaultViewFields = new List<string>();
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Starting to load List views data(SP mode)");
            Microsoft.SharePoint.SPViewCollection Views = CurList.Views;
            for (int v = 0; v < Views.Count; v++)
            {
                // Copies the SPViewFieldCollection into a plain array so the template holds only
                // the internal names.
                string[] ViewFields = new string[Views[v].ViewFields.Count];
                for (int j = 0; j < Views[v].ViewFields.Count; j++)
                {
                    ViewFields[j] = Views[v].ViewFields[j];
                }
                if (Views[v].DefaultView)
                {
                    DefaultViewFields = ViewFields.ToList();
                }
                // Same conversion as the client path: for example, a Type of "HTML" becomes "Html"
                // for Enum.Parse into the client ViewType.
                string str = Views[v].Type[0] + Views[v].Type.Substring(1).ToLower(); 
                ViewsTemplates.Add(new ViewTemplate
                    (
                    Views[v].Query,
                    Views[v].Title,
                    Views[v].Paged,
                    Views[v].PersonalView,
                    Views[v].DefaultView,
                    Views[v].RowLimit,
                    ViewFields,
                    (Microsoft.SharePoint.Client.ViewType)Enum.Parse(typeof(Microsoft.SharePoint.Client.ViewType), str),
                    Views[v].MobileView,
                    Views[v].MobileDefaultView,
                    Views[v].EditorModified,
                    Views[v].Formats,
                    Views[v].Hidden,
                    Views[v].IncludeRootFolder,
                    Views[v].Method,
                    Views[v].ViewData,
                    Views[v].Joins,
                    Views[v].ProjectedFields
                    )
                    );
            }
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Starting to load List fields data(SP mode)");
            Microsoft.SharePoint.SPFieldCollection Fields = CurList.Fields;
            for (int f = 0; f < Fields.Count; f++)
            {
                // Same filter as the client path, with SPFieldType.Attachments standing in for the
                // client FieldType.
                if ((!Fields[f].Hidden) && (!Fields[f].ReadOnlyField) && (Fields[f].InternalName != "ContentType") && (Fields[f].Type != Microsoft.SharePoint.SPFieldType.Attachments))
                {
                    FieldsTemplates.Add(new FieldTemplate(Fields[f].InternalName, Fields[f].SchemaXml, DefaultViewFields.IndexOf(Fields[f].InternalName) >= 0));
                }
            }
            ContentTypesEnabled = CurList.ContentTypesEnabled;
            foreach (Microsoft.SharePoint.SPContentType CurCT in CurList.ContentTypes)
            {
                ContentTypes.Add(CurCT.Name);
            }
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Starting to load List permissions(SP mode)");
            if (CurList.HasUniqueRoleAssignments)
            {
                if (IsPreservePermissions)
                {
                    Permissions = new List<Permission>();
                    for (int x = 0; x < CurList.RoleAssignments.Count; x++)
                    {
                        if (CurList.RoleAssignments[x].RoleDefinitionBindings.Count > 0)
                        {
                            // Same Guest filtering as the client path. Server role types are
                            // already SPRoleType, so they are stored without a name conversion.
                            if ((CurList.RoleAssignments[x].RoleDefinitionBindings.Count != 1) || (CurList.RoleAssignments[x].RoleDefinitionBindings[0].Type != SPRoleType.Guest))
                            {
                                Permissions.Add(new Permission());
                                // The server path stores the member's Name, which CreateList
                                // resolves against the target web.
                                Permissions[Permissions.Count - 1].MemberName = CurList.RoleAssignments[x].Member.Name;
                                Permissions[Permissions.Count - 1].RoleDefinitionBindingsTypes = new List<SPRoleType>();
                                for (int y = 0; y < CurList.RoleAssignments[x].RoleDefinitionBindings.Count; y++)
                                {
                                    if (CurList.RoleAssignments[x].RoleDefinitionBindings[y].Type != SPRoleType.Guest)
                                    {
                                        Permissions[Permissions.Count - 1].RoleDefinitionBindingsTypes.Add(CurList.RoleAssignments[x].RoleDefinitionBindings[y].Type);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Deserializes an XListSettings element, such as one produced by CreateXml, into a new
        /// instance. The element name must match the XmlRoot name, or Deserialize throws. List
        /// members absent from the XML keep their initializers; Permissions, which has none, stays
        /// null.
        /// </summary>
        public static ListCustomTemplate Load(System.Xml.Linq.XElement XListSettings) 
        {
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Starting to load XML data with List creation settings");
            ListCustomTemplate CurList = null;
            System.Xml.Serialization.XmlSerializer Formatter = new System.Xml.Serialization.XmlSerializer(typeof(ListCustomTemplate));
            System.Xml.XmlReader XmlR = XListSettings.CreateReader();
            CurList = (ListCustomTemplate)Formatter.Deserialize(XmlR);
            XmlR.Close();
            return CurList;
        }
        /// <summary>
        /// Does a linear search of an already loaded client field collection and returns the first
        /// field with exactly that internal name, or null. CreateList uses the null result to drop
        /// view field names the new list lacks.
        /// </summary>
        private Microsoft.SharePoint.Client.Field GetFieldByInternalName(Microsoft.SharePoint.Client.ClientObjectCollection<Microsoft.SharePoint.Client.Field> Collection, string InternalName)
        {
            foreach (Microsoft.SharePoint.Client.Field CurField in Collection)
            {
                if (CurField.InternalName == InternalName)
                {
                    return CurField;
                }
            }
            return null;
        }
        /// <summary>
        /// Does a case-sensitive name comparison over a loaded client content type collection.
        /// CreateList uses it to avoid adding a content type the new list already has.
        /// </summary>
        private bool IsContentTypeExists(string ContentTypeName, Microsoft.SharePoint.Client.ContentTypeCollection ContentTypeCollection)
        {
            for (int i = 0; i < ContentTypeCollection.Count; i++)
            {
                if (ContentTypeName == ContentTypeCollection[i].Name)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Server overload of the same check, comparing names one by one over an
        /// SPContentTypeCollection.
        /// </summary>
        private bool IsContentTypeExists(string ContentTypeName, Microsoft.SharePoint.SPContentTypeCollection ContentTypeCollection)
        {
            for (int i = 0; i < ContentTypeCollection.Count; i++)
            {
                if (ContentTypeName == ContentTypeCollection[i].Name)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Creates a list with the given title in ctx.Web and applies the template in stages:
        /// properties, fields, content types, views, then permissions, sent over several
        /// ExecuteQuery calls. The call consumes the instance: matched FieldsTemplates and
        /// ViewsTemplates entries are removed as they are handled, so a second call on the same
        /// instance sees fewer entries. If any permission member can't be resolved, it finishes the
        /// other steps and then throws, leaving the created list in place.
        /// </summary>
        public void CreateList(Microsoft.SharePoint.Client.ClientContext ctx, string Title, bool IsPreservePermissions)
        {
            Microsoft.SharePoint.Client.ListCreationInformation Creator = new Microsoft.SharePoint.Client.ListCreationInformation();
            Creator.Title = Title;
            Creator.Description = Description;
            Creator.TemplateType = ListType;
            // Quick launch can be set through the creation information here, whereas the server
            // path sets OnQuickLaunch after the list exists.
            Creator.QuickLaunchOption = OnQuickLaunch ? Microsoft.SharePoint.Client.QuickLaunchOptions.On : Microsoft.SharePoint.Client.QuickLaunchOptions.Off;
            Microsoft.SharePoint.Client.List L = ctx.Web.Lists.Add(Creator);
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Starting to set List properties(ClientContext mode)");
            L.EnableModeration = this.EnableModeration;
            L.EnableVersioning = this.EnableVersioning;
            L.EnableMinorVersions = this.EnableMinorVersions;
            L.DraftVersionVisibility = this.DraftVersionVisibility;
            L.ContentTypesEnabled = this.ContentTypesEnabled;
            L.EnableAttachments = this.EnableAttachments;
            L.EnableFolderCreation = this.EnableFolderCreation;
            L.NoCrawl = this.NoCrawl;
            L.ValidationFormula = this.ValidationFormula;
            L.ValidationMessage = this.ValidationMessage;
            L.Direction = this.Direction;
            L.MultipleDataList = this.MultipleDataList;
            // Update only queues the property changes. The ExecuteQuery below sends them along
            // with the list creation, and also loads the new list's existing fields, views and
            // role assignments for the matching steps.
            L.Update();
            ctx.Load(L, NewList => NewList.Fields, NewList => NewList.Views, NewList => NewList.RoleAssignments);
            ctx.ExecuteQuery();
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Starting to set List fields data(ClientContext mode)");
            Microsoft.SharePoint.Client.FieldCollection Fields = L.Fields;
            // Removes template entries for fields the new list already has, so AddFieldAsXml is
            // only called for missing ones. For example, a new custom list already has Title, so a
            // captured Title entry is removed. Each existing field removes at most one entry.
            for (int f = 0; f < Fields.Count; f++)
            {
                for (int i = 0; i < FieldsTemplates.Count; i++)
                {
                    if (Fields[f].InternalName == FieldsTemplates[i].InternalName)
                    {
                        FieldsTemplates.RemoveAt(i);
                        break;
                    }
                }
            }
            for (int i = 0; i < FieldsTemplates.Count; i++)
            {
                // AddFieldInternalNameHint makes the field's internal name come from SchemaXml, so
                // the view step can find the field by its captured internal name.
                Fields.AddFieldAsXml(FieldsTemplates[i].SchemaXml, FieldsTemplates[i].AddToDefaultView, Microsoft.SharePoint.Client.AddFieldOptions.AddFieldInternalNameHint);
            }
            // Reloads the fields so the newly added ones are present for the view step. Also loads
            // the list's content types and the web's available content types for the name lookups
            // below.
            ctx.Load(Fields);
            ctx.Load(L.ContentTypes);
            ctx.Load(ctx.Web.AvailableContentTypes);
            ctx.ExecuteQuery();
            L.ContentTypesEnabled = this.ContentTypesEnabled;
            // Names already on the list are left alone. Names not found among the web's available
            // content types are skipped without any log entry.
            foreach (string CurCTName in ContentTypes)
            {
                if (!IsContentTypeExists(CurCTName, L.ContentTypes))
                {
                    Microsoft.SharePoint.Client.ContentType CurCT = null;
                    for (int ict = 0; ict < ctx.Web.AvailableContentTypes.Count; ict++)
                    {
                        if (ctx.Web.AvailableContentTypes[ict].Name == CurCTName)
                        {
                            CurCT = ctx.Web.AvailableContentTypes[ict];
                            break;
                        }
                    }
                    if (CurCT != null)
                    {
                        L.ContentTypes.AddExistingContentType(CurCT);
                    }
                }
            }
            // Sends the content type changes before any views are touched.
            L.Update();
            ctx.ExecuteQuery();
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Starting to set List views data(ClientContext mode)");
            Microsoft.SharePoint.Client.ExceptionHandlingScope scope = new Microsoft.SharePoint.Client.ExceptionHandlingScope(ctx);
            Microsoft.SharePoint.Client.ViewCollection Views = L.Views;
            // Existing views of the new list are matched to templates by title. A match has its
            // fields cleared and refilled with those template names the list actually has, and its
            // template entry is removed so it is not created again. Only the field list of a
            // matched view changes; its query, row limit and other settings stay as the new list
            // created them.
            for (int v = 0; v < Views.Count; v++)
            {
                for (int i = 0; i < ViewsTemplates.Count; i++)
                {
                    if (Views[v].Title == ViewsTemplates[i].Title)
                    {
                        Microsoft.SharePoint.Client.View View = Views[v];
                        View.ViewFields.RemoveAll();
                        for (int j = 0; j < ViewsTemplates[i].ViewFields.Length; j++)
                        {
                            try
                            {
                                // A name missing from L.Fields returns null and is skipped. An
                                // exception inside the lookup is swallowed, which also skips that
                                // name.
                                if (GetFieldByInternalName(L.Fields, ViewsTemplates[i].ViewFields[j]) != null)
                                {
                                    View.ViewFields.Add(ViewsTemplates[i].ViewFields[j]);
                                }
                            }
                            catch { }
                        }
                        // View.Update is only queued here. It is sent by the first ExecuteQuery in
                        // the next loop, or by the one after that loop.
                        View.Update();
                        ViewsTemplates.RemoveAt(i);
                        break;
                    }
                }
            }
            // Each remaining template becomes a new view holding only the field names the list
            // has. For example, a template listing Title, Status and Gone, where Gone is not on
            // the list, gives a view with Title and Status.
            for (int i = 0; i < ViewsTemplates.Count; i++)
            {
                List<string> newViewFields = new List<string>();
                for (int j = 0; j < ViewsTemplates[i].ViewFields.Length; j++)
                {
                    try
                    {
                        if (GetFieldByInternalName(L.Fields, ViewsTemplates[i].ViewFields[j]) != null)
                        {
                            newViewFields.Add(ViewsTemplates[i].ViewFields[j]);
                        }
                    }
                    catch { }
                }
                Microsoft.SharePoint.Client.ViewCreationInformation ViewInfo = new Microsoft.SharePoint.Client.ViewCreationInformation();
                ViewInfo.ViewFields = newViewFields.ToArray();
                ViewInfo.Title = ViewsTemplates[i].Title;
                ViewInfo.Paged = ViewsTemplates[i].Paged;
                ViewInfo.PersonalView = ViewsTemplates[i].PersonalView;
                ViewInfo.Query = ViewsTemplates[i].Query;
                ViewInfo.RowLimit = ViewsTemplates[i].RowLimit;
                ViewInfo.SetAsDefaultView = ViewsTemplates[i].SetAsDefaultView;
                ViewInfo.ViewTypeKind = ViewsTemplates[i].ViewType;
                Microsoft.SharePoint.Client.View View = Views.Add(ViewInfo);
                // Settings not covered by ViewCreationInformation are set on the returned view.
                // They are sent, together with the view creation, by the ExecuteQuery at the end
                // of each iteration.
                View.MobileView = ViewsTemplates[i].MobileView;
                View.MobileDefaultView = ViewsTemplates[i].MobileDefaultView;
                View.EditorModified = ViewsTemplates[i].EditorModified;
                View.Formats = ViewsTemplates[i].Formats;
                View.Hidden = ViewsTemplates[i].Hidden;
                View.IncludeRootFolder = ViewsTemplates[i].IncludeRootFolder;
                View.Method = ViewsTemplates[i].Method;
                View.ViewData = ViewsTemplates[i].ViewData;
                View.ViewJoins = ViewsTemplates[i].ViewJoins;
                View.ViewProjectedFields = ViewsTemplates[i].ViewProjectedFields;
                View.Update();
                ctx.ExecuteQuery();
            }
            // Sends anything still queued, such as the updates to matched views when no new views
            // were created.
            ctx.ExecuteQuery();
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Starting to set List permissions(ClientContext mode)");
            bool IsNoUser = false;
            if (IsPreservePermissions)
            {
                if ((Permissions != null) && (Permissions != null))
                {
                    if (Permissions.Count > 0)
                    {
                        // Breaks inheritance while copying the parent's assignments, then deletes
                        // the first assignment repeatedly until the loaded collection reports
                        // none. This leaves only the assignments added below from the template.
                        L.BreakRoleInheritance(true, true);
                        while (L.RoleAssignments.Count > 0)
                        {
                            L.RoleAssignments[0].DeleteObject();
                        }
                        for (int i = 0; i < Permissions.Count; i++)
                        {
                            // Resolves a principal by the stored member name. A missing principal,
                            // or an entry with no role types, sets IsNoUser and logs the name, but
                            // the loop carries on with the other entries.
                            Microsoft.SharePoint.Client.Principal CurPrincipal = SharePointHelper.MemberDefined(ctx, ctx.Web, Permissions[i].MemberName);
                            if ((CurPrincipal != null) && (Permissions[i].RoleDefinitionBindingsTypes.Count > 0))
                            {
                                Microsoft.SharePoint.Client.RoleDefinitionBindingCollection CurRoleDefinitionBinding = new Microsoft.SharePoint.Client.RoleDefinitionBindingCollection(ctx);
                                for (int j = 0; j < Permissions[i].RoleDefinitionBindingsTypes.Count; j++)
                                {
                                    // Each stored SPRoleType is mapped by name to the client
                                    // RoleType, then to the web's role definition of that type.
                                    CurRoleDefinitionBinding.Add(ctx.Web.RoleDefinitions.GetByType((Microsoft.SharePoint.Client.RoleType)Enum.Parse(typeof(Microsoft.SharePoint.Client.RoleType), Permissions[i].RoleDefinitionBindingsTypes[j].ToString())));
                                }
                                L.RoleAssignments.Add(CurPrincipal, CurRoleDefinitionBinding);
                            }
                            else
                            {
                                IsNoUser = true;
                                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Can't find a user or group '" + Permissions[i].MemberName + "' on the Sharepoint server. Not all SPPermissions were set correctly.");
                            }
                        }
                        L.Update();
                    }
                    else
                    {
                        // Capture produces an empty Permissions list when every assignment had no
                        // bindings or only Guest. In that case the new list is reset to inherit
                        // from its parent.
                        L.ResetRoleInheritance();
                    }
                    // All permission changes are sent here, before any exception for unresolved
                    // members is thrown.
                    ctx.ExecuteQuery();
                }
            }
            if (IsNoUser)
            {
                // Thrown only after the list and every resolvable permission already exist on the
                // server. The caller sees the failure, but the list stays.
                throw new Exception("Can't find user or group at the server");
            }
        }
        /// <summary>
        /// Server object model counterpart of the client CreateList: creates the list in web, then
        /// sets properties, fields, views, content types and permissions, saving with Update after
        /// each stage. Like the client version, it removes handled field and view template entries
        /// from this instance. It throws at the end if any permission member could not be resolved.
        /// </summary>
        public void CreateList(Microsoft.SharePoint.SPWeb web, string Title, bool IsPreservePermissions)
        {
            // Lists.Add returns the new list's Guid, which the indexer turns into the SPList.
            // ListType is cast back to SPListTemplateType for the call.
            Microsoft.SharePoint.SPList L = web.Lists[web.Lists.Add(Title, Description, (Microsoft.SharePoint.SPListTemplateType)ListType)];
            L.Update();
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Starting to set List properties(SP mode)");
            // Quick launch is set here after creation, unlike the client path, which sets it in
            // the creation information.
            L.OnQuickLaunch = this.OnQuickLaunch;
            L.EnableModeration = this.EnableModeration;
            L.EnableVersioning = this.EnableVersioning;
            L.EnableMinorVersions = this.EnableMinorVersions;
            // Converts the stored client enum to the server DraftVisibilityType by member name.
            L.DraftVersionVisibility = (Microsoft.SharePoint.DraftVisibilityType)Enum.Parse(typeof(Microsoft.SharePoint.DraftVisibilityType), this.DraftVersionVisibility.ToString());
            L.ContentTypesEnabled = this.ContentTypesEnabled;
            L.EnableAttachments = this.EnableAttachments;
            L.EnableFolderCreation = this.EnableFolderCreation;
            L.NoCrawl = this.NoCrawl;
            L.ValidationFormula = this.ValidationFormula;
            L.ValidationMessage = this.ValidationMessage;
            L.Direction = this.Direction;
            L.MultipleDataList = this.MultipleDataList;
            L.Update();
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Starting to load List fields data(SP mode)");
            Microsoft.SharePoint.SPFieldCollection Fields = L.Fields;
            // Removes template entries for fields the new list already has, so only missing fields
            // are added below, each with its captured internal name.
            for (int f = 0; f < Fields.Count; f++)
            {
                for (int i = 0; i < FieldsTemplates.Count; i++)
                {
                    if (Fields[f].InternalName == FieldsTemplates[i].InternalName)
                    {
                        FieldsTemplates.RemoveAt(i);
                        break;
                    }
                }
            }
            for (int i = 0; i < FieldsTemplates.Count; i++)
            {
                Fields.AddFieldAsXml(FieldsTemplates[i].SchemaXml, FieldsTemplates[i].AddToDefaultView, Microsoft.SharePoint.SPAddFieldOptions.AddFieldInternalNameHint);
            }
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Starting to set List views data(SP mode)");
            Microsoft.SharePoint.SPViewCollection Views = L.Views;
            // Matches existing views to templates by title, as in the client path.
            // SPFieldCollection.GetFieldByInternalName is used for the lookup, so the try block
            // guards each name.
            for (int v = 0; v < Views.Count; v++)
            {
                for (int i = 0; i < ViewsTemplates.Count; i++)
                {
                    if (Views[v].Title == ViewsTemplates[i].Title)
                    {
                        Microsoft.SharePoint.SPView View = Views[v];
                        // Clears the matched view's fields before refilling them in template
                        // order.
                        View.ViewFields.DeleteAll();
                        for (int j = 0; j < ViewsTemplates[i].ViewFields.Length; j++)
                        {
                            try
                            {
                                Microsoft.SharePoint.SPField CurField = L.Fields.GetFieldByInternalName(ViewsTemplates[i].ViewFields[j]);
                                if (CurField != null)
                                {
                                    View.ViewFields.Add(ViewsTemplates[i].ViewFields[j]);
                                }
                            }
                            catch { }
                        }
                        View.Update();
                        ViewsTemplates.RemoveAt(i);
                        break;
                    }
                }
            }
            for (int i = 0; i < ViewsTemplates.Count; i++)
            {
                System.Collections.Specialized.StringCollection newViewFields = new System.Collections.Specialized.StringCollection();
                for (int j = 0; j < ViewsTemplates[i].ViewFields.Length; j++)
                {
                    try
                    {
                        // GetFieldByInternalName can throw for an unknown name, which drops that
                        // field from the new view.
                        if (L.Fields.GetFieldByInternalName(ViewsTemplates[i].ViewFields[j]) != null)
                        {
                            newViewFields.Add(ViewsTemplates[i].ViewFields[j]);
                        }
                    }
                    catch { }
                }
                // Joins and projected fields are passed straight to SPViewCollection.Add. The
                // client ViewType is mapped to SPViewType by name (for example Html to Html), so
                // each captured type needs a matching SPViewType member.
                Microsoft.SharePoint.SPView View = Views.Add(ViewsTemplates[i].Title, newViewFields, ViewsTemplates[i].Query, ViewsTemplates[i].ViewJoins, ViewsTemplates[i].ViewProjectedFields, ViewsTemplates[i].RowLimit, ViewsTemplates[i].Paged, ViewsTemplates[i].SetAsDefaultView, (Microsoft.SharePoint.SPViewCollection.SPViewType)Enum.Parse(typeof(Microsoft.SharePoint.SPViewCollection.SPViewType), ViewsTemplates[i].ViewType.ToString()), ViewsTemplates[i].PersonalView);
                // The settings Add does not take are set on the returned view and saved by Update.
                View.MobileView = ViewsTemplates[i].MobileView;
                View.MobileDefaultView = ViewsTemplates[i].MobileDefaultView;
                View.EditorModified = ViewsTemplates[i].EditorModified;
                View.Formats = ViewsTemplates[i].Formats;
                View.Hidden = ViewsTemplates[i].Hidden;
                View.IncludeRootFolder = ViewsTemplates[i].IncludeRootFolder;
                View.Method = ViewsTemplates[i].Method;
                View.ViewData = ViewsTemplates[i].ViewData;
                View.Update();
            }
            L.ContentTypesEnabled = this.ContentTypesEnabled;
            // Uses the same name-based lookup as the client path, but against
            // L.ParentWeb.AvailableContentTypes. Here content types are added after views, whereas
            // the client path adds them before views.
            foreach (string CurCTName in ContentTypes)
            {
                if (!IsContentTypeExists(CurCTName, L.ContentTypes))
                {
                    Microsoft.SharePoint.SPContentType CurCT = null;
                    for (int ict = 0; ict < L.ParentWeb.AvailableContentTypes.Count; ict++)
                    {
                        if (L.ParentWeb.AvailableContentTypes[ict].Name == CurCTName)
                        {
                            CurCT = L.ParentWeb.AvailableContentTypes[ict];
                            break;
                        }
                    }
                    if (CurCT != null)
                    {
                        L.ContentTypes.Add(CurCT);
                    }
                }
            }
            L.Update();
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Starting to set List permissions(SP mode)");
            bool IsNoUser = false;
            if (IsPreservePermissions)
            {
                if ((Permissions != null) && (Permissions != null))
                {
                    if (Permissions.Count > 0)
                    {
                        // Breaks inheritance while copying the parent's assignments, then removes
                        // them one by one so only the template's assignments are added back.
                        L.BreakRoleInheritance(true, true);
                        while (L.RoleAssignments.Count > 0)
                        {
                            // Remove(0) takes the first assignment on each pass until the
                            // collection is empty.
                            L.RoleAssignments.Remove(0);
                        }
                        for (int i = 0; i < Permissions.Count; i++)
                        {
                            // Resolves the stored name against the parent web. Unresolved names
                            // are logged and flagged but do not stop the loop.
                            Microsoft.SharePoint.SPPrincipal CurPrincipal = SharePointHelper.MemberDefined(L.ParentWeb, Permissions[i].MemberName);
                            if ((CurPrincipal != null) && (Permissions[i].RoleDefinitionBindingsTypes.Count > 0))
                            {
                                Microsoft.SharePoint.SPRoleAssignment CurRoleAssignment = new Microsoft.SharePoint.SPRoleAssignment(CurPrincipal);
                                for (int j = 0; j < Permissions[i].RoleDefinitionBindingsTypes.Count; j++)
                                {
                                    // Stored SPRoleType values go straight to GetByType, with no
                                    // name conversion needed in server mode.
                                    CurRoleAssignment.RoleDefinitionBindings.Add(L.ParentWeb.RoleDefinitions.GetByType(Permissions[i].RoleDefinitionBindingsTypes[j]));
                                }
                                L.RoleAssignments.Add(CurRoleAssignment);
                            }
                            else
                            {
                                IsNoUser = true;
                                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Can't find a user or group '" + Permissions[i].MemberName + "' on the Sharepoint server. Not all SPPermissions were set correctly.");
                            }
                        }
                        L.Update();
                    }
                    else
                    {
                        // An empty Permissions list makes the new list inherit from its parent
                        // again.
                        L.ResetRoleInheritance();
                    }
                }
            }
            // Thrown only after every other change, including the resolvable permissions, has been
            // saved.
            if (IsNoUser)
            {
                throw new Exception("Can't find user or group at the server");
            }
        }
        /// <summary>
        /// Serializes this instance with XmlSerializer into a StringBuilder, then parses that text
        /// into an XElement named XListSettings by the XmlRoot attribute. The writer is flushed and
        /// closed before the text is read, so the parsed output is complete. The XElement created
        /// first is replaced by the parsed one.
        /// </summary>
        public System.Xml.Linq.XElement CreateXml() 
        {
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Starting to create XML data with List creation settings");
            System.Xml.Linq.XElement CurXML = new System.Xml.Linq.XElement("XListSettings");
            StringBuilder CurStringBuilder = new StringBuilder();
            System.Xml.XmlWriter CurXMLW = System.Xml.XmlWriter.Create(CurStringBuilder);
            System.Xml.Serialization.XmlSerializer Formatter = new System.Xml.Serialization.XmlSerializer(typeof(ListCustomTemplate));
            Formatter.Serialize(CurXMLW, this);
            CurXMLW.Flush();
            CurXMLW.Close();
            CurXML = System.Xml.Linq.XElement.Parse(CurStringBuilder.ToString());
            return CurXML;
        }
        /// <summary>
        /// Holds one captured field: its internal name, its full SchemaXml stored as an attribute
        /// string, and whether it was shown in the source list's default view.
        /// </summary>
        [Serializable]
        public class FieldTemplate
        {
            [System.Xml.Serialization.XmlAttribute]
            public string InternalName;
            [System.Xml.Serialization.XmlAttribute]
            public string SchemaXml;
            [System.Xml.Serialization.XmlAttribute]
            public bool AddToDefaultView;
            /// <summary>
            /// Used by XmlSerializer when reading FieldsTemplate elements.
            /// </summary>
            public FieldTemplate() { }
            public FieldTemplate(string _InternalName, string _SchemaXml, bool _AddToDefaultView)
            {
                InternalName = _InternalName;
                SchemaXml = _SchemaXml;
                AddToDefaultView = _AddToDefaultView;
            }
        }
        /// <summary>
        /// Holds one captured view with the settings needed to recreate it. ViewFields is written
        /// as a ViewFields element with one ViewField child per internal name; every other member
        /// is an attribute.
        /// </summary>
        [Serializable]
        public class ViewTemplate
        {
            [System.Xml.Serialization.XmlAttribute]
            public string Query;
            [System.Xml.Serialization.XmlAttribute]
            public string Title;
            [System.Xml.Serialization.XmlAttribute]
            public bool Paged;
            [System.Xml.Serialization.XmlAttribute]
            public bool PersonalView;
            /// <summary>
            /// Holds the source view's DefaultView flag, which becomes SetAsDefaultView when the
            /// view is created.
            /// </summary>
            [System.Xml.Serialization.XmlAttribute]
            public bool SetAsDefaultView;
            [System.Xml.Serialization.XmlAttribute]
            public uint RowLimit;
            [System.Xml.Serialization.XmlArrayItem("ViewField")]
            [System.Xml.Serialization.XmlArray("ViewFields")]
            public string[] ViewFields;
            /// <summary>
            /// Stored as the client enum in both modes. The server path maps it to SPViewType by
            /// member name.
            /// </summary>
            [System.Xml.Serialization.XmlAttribute]
            public Microsoft.SharePoint.Client.ViewType ViewType;
            [System.Xml.Serialization.XmlAttribute]
            public bool MobileView;
            [System.Xml.Serialization.XmlAttribute]
            public bool MobileDefaultView;
            [System.Xml.Serialization.XmlAttribute]
            public bool EditorModified;
            [System.Xml.Serialization.XmlAttribute]
            public string Formats;
            [System.Xml.Serialization.XmlAttribute]
            public bool Hidden;
            [System.Xml.Serialization.XmlAttribute]
            public bool IncludeRootFolder;
            [System.Xml.Serialization.XmlAttribute]
            public string Method;
            [System.Xml.Serialization.XmlAttribute]
            public string ViewData;
            [System.Xml.Serialization.XmlAttribute]
            public string ViewJoins;
            [System.Xml.Serialization.XmlAttribute]
            public string ViewProjectedFields;
            /// <summary>
            /// Used by XmlSerializer when reading ViewsTemplate elements.
            /// </summary>
            public ViewTemplate() { }
            /// <summary>
            /// Copies the arguments in order into the fields. The ViewFields array is kept by
            /// reference, not copied.
            /// </summary>
            public ViewTemplate(string _Query, string _Title, bool _Paged, bool _PersonalView, bool _SetAsDefaultView, uint _RowLimit, string[] _ViewFields, Microsoft.SharePoint.Client.ViewType _ViewType, bool _MobileView, bool _MobileDefaultView, bool _EditorModified, string _Formats, bool _Hidden, bool _IncludeRootFolder, string _Method, string _ViewData, string _ViewJoins, string _ViewProjectedFields)
            {
                Query = _Query;
                Title = _Title;
                Paged = _Paged;
                PersonalView = _PersonalView;
                SetAsDefaultView = _SetAsDefaultView;
                RowLimit = _RowLimit;
                ViewFields = _ViewFields;
                ViewType = _ViewType;
                MobileView = _MobileView;
                MobileDefaultView = _MobileDefaultView;
                EditorModified = _EditorModified;
                Formats = _Formats;
                Hidden = _Hidden;
                IncludeRootFolder = _IncludeRootFolder;
                Method = _Method;
                ViewData = _ViewData;
                ViewJoins = _ViewJoins;
                ViewProjectedFields = _ViewProjectedFields;
            }
        }
    }
}
