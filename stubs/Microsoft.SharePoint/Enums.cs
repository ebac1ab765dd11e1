// Stand-in for SharePoint's server object model (Microsoft.SharePoint.dll), written from this
// project's callers: the enumerations, with the real member names and values. Field types and role
// types are stored and parsed by name; list templates and base types have only the members the code
// names.
using System;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Kinds of list field.
    /// </summary>
    public enum SPFieldType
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

    /// <summary>
    /// Base type of a list.
    /// </summary>
    public enum SPBaseType
    {
        GenericList = 0,
        DocumentLibrary = 1,
        Survey = 4,
        Issue = 5
    }

    /// <summary>
    /// Templates a list is created from.
    /// </summary>
    public enum SPListTemplateType
    {
        DocumentLibrary = 101,
        Survey = 102,
        DiscussionBoard = 108,
        PictureLibrary = 109,
        WebPartCatalog = 113,
        ListTemplateCatalog = 114,
        XMLForm = 115,
        MasterPageCatalog = 116,
        WebPageLibrary = 119,
        SolutionCatalog = 121,
        ThemeCatalog = 123,
        DesignCatalog = 124,
        DataConnectionLibrary = 130,
        HelpLibrary = 151,
        HomePageLibrary = 212,
        MySiteDocumentLibrary = 700,
        IssueTracking = 1100
    }

    /// <summary>
    /// Kinds of built-in role definition.
    /// </summary>
    public enum SPRoleType
    {
        None = 0,
        Guest = 1,
        Reader = 2,
        Contributor = 3,
        WebDesigner = 4,
        Administrator = 5,
        Editor = 6
    }

    /// <summary>
    /// Who may see draft items of a list.
    /// </summary>
    public enum DraftVisibilityType
    {
        Reader = 1,
        Author = 2,
        Approver = 4
    }

    /// <summary>
    /// Options of SPFieldCollection.AddFieldAsXml.
    /// </summary>
    [Flags]
    public enum SPAddFieldOptions
    {
        AddFieldInternalNameHint = 8
    }
}
