using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;

namespace JaldaFen.ProceedureDialog
{
    /// <summary>
    /// Settings of one operation, shared by the wizard pages, the processing classes and the
    /// console. InfoForShareSerializator writes and reads every serialized property by name.
    /// While IsHaveAccessToChangeRegisry is true, the setters of the single-value settings also
    /// store the value under the program's registry key, and GetFromRegistry reads them back on
    /// the next start. Passwords are not stored here: UrlsRegestryHelper keeps them scrambled in
    /// the saved-address list, and GetFromRegistry takes them from there.
    /// </summary>
    public class InfoForShare
    {
        /// <summary>
        /// Subkey of the program's registry key that holds the last-used settings
        /// </summary>
        private const string RegistrySubKey = "LastSettings\\";

        #region Registry switch and in-memory properties
        /// <summary>
        /// While true, setters also store their values in the registry
        /// </summary>
        public bool IsHaveAccessToChangeRegisry { get; set; }

        /// <summary>
        /// Set when IsPreservePermissions came from a loaded settings file
        /// </summary>
        public bool IsPreservePermissionsLoaded { get; set; }

        /// <summary>
        /// Password for the first site
        /// </summary>
        public string FirstUserPass { get; set; }

        /// <summary>
        /// Password for the second site
        /// </summary>
        public string SecondUserPass { get; set; }
        #endregion

        #region Column mapping
        /// <summary>
        /// Source column names, parallel to TargetColumns and FieldTypes
        /// </summary>
        public List<string> SourceColumns { get; set; }

        /// <summary>
        /// Target column internal names
        /// </summary>
        public List<string> TargetColumns { get; set; }

        /// <summary>
        /// Target field types
        /// </summary>
        public List<SPFieldType> FieldTypes { get; set; }

        /// <summary>
        /// Saved state of the association page: source display names
        /// </summary>
        public List<string> StartSourceListFieldsNames_ConfigSavedInfo { get; set; }

        /// <summary>
        /// Saved state of the association page: target display names
        /// </summary>
        public List<string> StartTargetListFieldsNames_ConfigSavedInfo { get; set; }

        /// <summary>
        /// Saved state of the association page: target field types
        /// </summary>
        public List<SPFieldType> StartListFieldsTypes_ConfigSavedInfo { get; set; }

        /// <summary>
        /// Saved state of the association page: required target fields
        /// </summary>
        public List<string> TargetListNessesaryFields_ConfigSavedInfo { get; set; }

        /// <summary>
        /// Saved state of the association page: source internal names
        /// </summary>
        public List<string> StartSourceListFieldsInternalNames_ConfigSavedInfo { get; set; }

        /// <summary>
        /// Saved state of the association page: target internal names
        /// </summary>
        public List<string> StartTargetListFieldsInternalNames_ConfigSavedInfo { get; set; }

        /// <summary>
        /// Saved state of the association page: sample data rows
        /// </summary>
        public List<string> SampleDataListContent_ConfigSavedInfo { get; set; }
        #endregion

        #region Settings stored in the registry
        /// <summary>
        /// Import into SharePoint (true) or export (false)
        /// </summary>
        public bool IsImportTypeOfOperation
        {
            get { return isImportTypeOfOperation; }
            set
            {
                isImportTypeOfOperation = value;
                SaveToRegistry("IsImportTypeOfOperation", value);
            }
        }
        private bool isImportTypeOfOperation;

        /// <summary>
        /// Other side of the transfer: file, list or ODBC
        /// </summary>
        public DataTypes DataContainerType
        {
            get { return dataContainerType; }
            set
            {
                dataContainerType = value;
                SaveToRegistry("DataContainerType", value);
            }
        }
        private DataTypes dataContainerType;

        /// <summary>
        /// File format: CSV, XML or folder
        /// </summary>
        public FileDataContainerTypes FileDataContainerType
        {
            get { return fileDataContainerType; }
            set
            {
                fileDataContainerType = value;
                SaveToRegistry("FileDataContainerType", value);
            }
        }
        private FileDataContainerTypes fileDataContainerType;

        /// <summary>
        /// Kind of the source list
        /// </summary>
        public OperationTypes SourceOperationType
        {
            get { return sourceOperationType; }
            set
            {
                sourceOperationType = value;
                SaveToRegistry("SourceOperationType", value);
            }
        }
        private OperationTypes sourceOperationType;

        /// <summary>
        /// Kind of the target list
        /// </summary>
        public OperationTypes TargetOperationType
        {
            get { return targetOperationType; }
            set
            {
                targetOperationType = value;
                SaveToRegistry("TargetOperationType", value);
            }
        }
        private OperationTypes targetOperationType;

        /// <summary>
        /// Primary site: the target on import, the source on export
        /// </summary>
        public string FirstSiteUrl
        {
            get { return firstSiteUrl; }
            set
            {
                firstSiteUrl = value;
                SaveToRegistry("FirstSiteUrl", value);
            }
        }
        private string firstSiteUrl;

        /// <summary>
        /// Login for the first site
        /// </summary>
        public string FirstUserLogin
        {
            get { return firstUserLogin; }
            set
            {
                firstUserLogin = value;
                SaveToRegistry("FirstUserLogin", value);
            }
        }
        private string firstUserLogin;

        /// <summary>
        /// Use the current Windows user for the first site
        /// </summary>
        public bool IsFirstCurrentUserSelected
        {
            get { return isFirstCurrentUserSelected; }
            set
            {
                isFirstCurrentUserSelected = value;
                SaveToRegistry("IsFirstCurrentUserSelected", value);
            }
        }
        private bool isFirstCurrentUserSelected;

        /// <summary>
        /// Second site (list to list)
        /// </summary>
        public string SecondSiteUrl
        {
            get { return secondSiteUrl; }
            set
            {
                secondSiteUrl = value;
                SaveToRegistry("SecondSiteUrl", value);
            }
        }
        private string secondSiteUrl;

        /// <summary>
        /// Login for the second site
        /// </summary>
        public string SecondUserLogin
        {
            get { return secondUserLogin; }
            set
            {
                secondUserLogin = value;
                SaveToRegistry("SecondUserLogin", value);
            }
        }
        private string secondUserLogin;

        /// <summary>
        /// Use the current Windows user for the second site
        /// </summary>
        public bool IsSecondCurrentUserSelected
        {
            get { return isSecondCurrentUserSelected; }
            set
            {
                isSecondCurrentUserSelected = value;
                SaveToRegistry("IsSecondCurrentUserSelected", value);
            }
        }
        private bool isSecondCurrentUserSelected;

        /// <summary>
        /// Source list title
        /// </summary>
        public string SourceListName
        {
            get { return sourceListName; }
            set
            {
                sourceListName = value;
                SaveToRegistry("SourceListName", value);
            }
        }
        private string sourceListName;

        /// <summary>
        /// Target list title
        /// </summary>
        public string TargetListName
        {
            get { return targetListName; }
            set
            {
                targetListName = value;
                SaveToRegistry("TargetListName", value);
            }
        }
        private string targetListName;

        /// <summary>
        /// Create the target list instead of using an existing one
        /// </summary>
        public bool IsNewDestinationListShouldBeCreated
        {
            get { return isNewDestinationListShouldBeCreated; }
            set
            {
                isNewDestinationListShouldBeCreated = value;
                SaveToRegistry("IsNewDestinationListShouldBeCreated", value);
            }
        }
        private bool isNewDestinationListShouldBeCreated;

        /// <summary>
        /// File path on the file side
        /// </summary>
        public string FilePath
        {
            get { return filePath; }
            set
            {
                filePath = value;
                SaveToRegistry("FilePath", value);
            }
        }
        private string filePath;

        /// <summary>
        /// Folder path on the folder side
        /// </summary>
        public string DirectoryForShare
        {
            get { return directoryForShare; }
            set
            {
                directoryForShare = value;
                SaveToRegistry("DirectoryForShare", value);
            }
        }
        private string directoryForShare;

        /// <summary>
        /// CSV quote character
        /// </summary>
        public string Quote
        {
            get { return quote; }
            set
            {
                quote = value;
                SaveToRegistry("Quote", value);
            }
        }
        private string quote;

        /// <summary>
        /// CSV field separator
        /// </summary>
        public string FieldSeparator
        {
            get { return fieldSeparator; }
            set
            {
                fieldSeparator = value;
                SaveToRegistry("FieldSeparator", value);
            }
        }
        private string fieldSeparator;

        /// <summary>
        /// The first CSV row holds the column names
        /// </summary>
        public bool IsCSVFileContainsHeadings
        {
            get { return isCSVFileContainsHeadings; }
            set
            {
                isCSVFileContainsHeadings = value;
                SaveToRegistry("IsCSVFileContainsHeadings", value);
            }
        }
        private bool isCSVFileContainsHeadings;

        /// <summary>
        /// What to do with an item that already exists ("Overwrite", "Skip", ...)
        /// </summary>
        public string IfExistsAction
        {
            get { return ifExistsAction; }
            set
            {
                ifExistsAction = value;
                SaveToRegistry("IfExistsAction", value);
            }
        }
        private string ifExistsAction;

        /// <summary>
        /// Do not start workflows on added or changed items
        /// </summary>
        public bool IsWorkflowsShouldBeSkipped
        {
            get { return isWorkflowsShouldBeSkipped; }
            set
            {
                isWorkflowsShouldBeSkipped = value;
                SaveToRegistry("IsWorkflowsShouldBeSkipped", value);
            }
        }
        private bool isWorkflowsShouldBeSkipped;

        /// <summary>
        /// Copy item permissions
        /// </summary>
        public bool IsPreservePermissions
        {
            get { return isPreservePermissions; }
            set
            {
                isPreservePermissions = value;
                SaveToRegistry("IsPreservePermissions", value);
            }
        }
        private bool isPreservePermissions;

        /// <summary>
        /// Also export attachments
        /// </summary>
        public bool IsAttchmentsSholdBeExported
        {
            get { return isAttchmentsSholdBeExported; }
            set
            {
                isAttchmentsSholdBeExported = value;
                SaveToRegistry("IsAttchmentsSholdBeExported", value);
            }
        }
        private bool isAttchmentsSholdBeExported;
        #endregion

        #region Registry
        /// <summary>
        /// Stores one setting under the program's key while IsHaveAccessToChangeRegisry is true.
        /// Null removes the stored value.
        /// </summary>
        /// <param name="name">Property name</param>
        /// <param name="value">Property value</param>
        private void SaveToRegistry(string name, object value)
        {
            if (IsHaveAccessToChangeRegisry)
            {
                Utility.MyReg reg = new Utility.MyReg("FenmeBex\\" + ProgrammInfo.ProgrammName);
                reg[RegistrySubKey + name] = value == null ? null : value.ToString();
            }
        }

        /// <summary>
        /// Reads one stored setting; null when it is missing
        /// </summary>
        private static string ReadFromRegistry(Utility.MyReg reg, string name)
        {
            return (string)reg[RegistrySubKey + name];
        }

        /// <summary>
        /// Reads one stored enum setting by name. A missing value gives the enum's default.
        /// </summary>
        private static T ReadEnumFromRegistry<T>(Utility.MyReg reg, string name) where T : struct
        {
            T value;
            Enum.TryParse(ReadFromRegistry(reg, name), out value);
            return value;
        }

        /// <summary>
        /// Creates an object holding the last-used settings. The site addresses are "" rather
        /// than null when none is stored. A password is taken from the saved-address list
        /// (UrlsRegestryHelper) when that list holds the site with the same login. The returned
        /// object does not write to the registry until IsHaveAccessToChangeRegisry is set.
        /// </summary>
        /// <returns>Settings read from the registry</returns>
        public static InfoForShare GetFromRegistry()
        {
            Utility.MyReg reg = new Utility.MyReg("FenmeBex\\" + ProgrammInfo.ProgrammName);
            InfoForShare info = new InfoForShare();

            info.IsImportTypeOfOperation = ReadFromRegistry(reg, "IsImportTypeOfOperation") == bool.TrueString;
            info.DataContainerType = ReadEnumFromRegistry<DataTypes>(reg, "DataContainerType");
            info.FileDataContainerType = ReadEnumFromRegistry<FileDataContainerTypes>(reg, "FileDataContainerType");
            info.SourceOperationType = ReadEnumFromRegistry<OperationTypes>(reg, "SourceOperationType");
            info.TargetOperationType = ReadEnumFromRegistry<OperationTypes>(reg, "TargetOperationType");
            info.FirstSiteUrl = ReadFromRegistry(reg, "FirstSiteUrl") ?? "";
            info.FirstUserLogin = ReadFromRegistry(reg, "FirstUserLogin");
            info.IsFirstCurrentUserSelected = ReadFromRegistry(reg, "IsFirstCurrentUserSelected") == bool.TrueString;
            info.SecondSiteUrl = ReadFromRegistry(reg, "SecondSiteUrl") ?? "";
            info.SecondUserLogin = ReadFromRegistry(reg, "SecondUserLogin");
            info.IsSecondCurrentUserSelected = ReadFromRegistry(reg, "IsSecondCurrentUserSelected") == bool.TrueString;
            info.SourceListName = ReadFromRegistry(reg, "SourceListName");
            info.TargetListName = ReadFromRegistry(reg, "TargetListName");
            info.IsNewDestinationListShouldBeCreated = ReadFromRegistry(reg, "IsNewDestinationListShouldBeCreated") == bool.TrueString;
            info.FilePath = ReadFromRegistry(reg, "FilePath");
            info.DirectoryForShare = ReadFromRegistry(reg, "DirectoryForShare");
            info.Quote = ReadFromRegistry(reg, "Quote");
            info.FieldSeparator = ReadFromRegistry(reg, "FieldSeparator");
            info.IsCSVFileContainsHeadings = ReadFromRegistry(reg, "IsCSVFileContainsHeadings") == bool.TrueString;
            info.IfExistsAction = ReadFromRegistry(reg, "IfExistsAction");
            info.IsWorkflowsShouldBeSkipped = ReadFromRegistry(reg, "IsWorkflowsShouldBeSkipped") == bool.TrueString;
            info.IsPreservePermissions = ReadFromRegistry(reg, "IsPreservePermissions") == bool.TrueString;
            info.IsAttchmentsSholdBeExported = ReadFromRegistry(reg, "IsAttchmentsSholdBeExported") == bool.TrueString;

            Dictionary<string, UrlsRegestryHelper.Credentials> urls = null;
            UrlsRegestryHelper.ReadUrlsFromReg(ref urls);
            if (urls.ContainsKey(info.FirstSiteUrl) && urls[info.FirstSiteUrl].Login == info.FirstUserLogin)
            {
                info.FirstUserPass = urls[info.FirstSiteUrl].Password;
            }
            if (urls.ContainsKey(info.SecondSiteUrl) && urls[info.SecondSiteUrl].Login == info.SecondUserLogin)
            {
                info.SecondUserPass = urls[info.SecondSiteUrl].Password;
            }
            return info;
        }
        #endregion

        #region Copy and comparison
        /// <summary>
        /// Deep copy: the lists are copied, not shared. The copy does not write to the registry.
        /// </summary>
        /// <returns>New object with the same settings</returns>
        public InfoForShare GetNewObjectFromThis()
        {
            InfoForShare copy = (InfoForShare)MemberwiseClone();
            copy.IsHaveAccessToChangeRegisry = false;
            copy.SourceColumns = CopyList(SourceColumns);
            copy.TargetColumns = CopyList(TargetColumns);
            copy.FieldTypes = CopyList(FieldTypes);
            copy.StartSourceListFieldsNames_ConfigSavedInfo = CopyList(StartSourceListFieldsNames_ConfigSavedInfo);
            copy.StartTargetListFieldsNames_ConfigSavedInfo = CopyList(StartTargetListFieldsNames_ConfigSavedInfo);
            copy.StartListFieldsTypes_ConfigSavedInfo = CopyList(StartListFieldsTypes_ConfigSavedInfo);
            copy.TargetListNessesaryFields_ConfigSavedInfo = CopyList(TargetListNessesaryFields_ConfigSavedInfo);
            copy.StartSourceListFieldsInternalNames_ConfigSavedInfo = CopyList(StartSourceListFieldsInternalNames_ConfigSavedInfo);
            copy.StartTargetListFieldsInternalNames_ConfigSavedInfo = CopyList(StartTargetListFieldsInternalNames_ConfigSavedInfo);
            copy.SampleDataListContent_ConfigSavedInfo = CopyList(SampleDataListContent_ConfigSavedInfo);
            return copy;
        }

        /// <summary>
        /// Compares with another settings object; null gives false. With isListAssociationsOnly
        /// true only the settings the column-association page is built from are compared
        /// (direction, sites, users, lists, file and CSV options), not the mapping that the page
        /// itself writes, so a revisit keeps the user's mapping. With false every setting is
        /// compared.
        /// </summary>
        /// <param name="other">Object to compare with</param>
        /// <param name="isListAssociationsOnly">Compare only what the association page depends on</param>
        /// <returns>True when the compared settings are equal</returns>
        public bool Equals(InfoForShare other, bool isListAssociationsOnly)
        {
            if (other == null)
            {
                return false;
            }
            bool isEqual = IsImportTypeOfOperation == other.IsImportTypeOfOperation
                && DataContainerType == other.DataContainerType
                && FileDataContainerType == other.FileDataContainerType
                && SourceOperationType == other.SourceOperationType
                && TargetOperationType == other.TargetOperationType
                && FirstSiteUrl == other.FirstSiteUrl
                && FirstUserLogin == other.FirstUserLogin
                && IsFirstCurrentUserSelected == other.IsFirstCurrentUserSelected
                && SecondSiteUrl == other.SecondSiteUrl
                && SecondUserLogin == other.SecondUserLogin
                && IsSecondCurrentUserSelected == other.IsSecondCurrentUserSelected
                && SourceListName == other.SourceListName
                && TargetListName == other.TargetListName
                && IsNewDestinationListShouldBeCreated == other.IsNewDestinationListShouldBeCreated
                && FilePath == other.FilePath
                && Quote == other.Quote
                && FieldSeparator == other.FieldSeparator
                && IsCSVFileContainsHeadings == other.IsCSVFileContainsHeadings;
            if (isListAssociationsOnly)
            {
                return isEqual;
            }
            return isEqual
                && FirstUserPass == other.FirstUserPass
                && SecondUserPass == other.SecondUserPass
                && DirectoryForShare == other.DirectoryForShare
                && IfExistsAction == other.IfExistsAction
                && IsWorkflowsShouldBeSkipped == other.IsWorkflowsShouldBeSkipped
                && IsPreservePermissions == other.IsPreservePermissions
                && IsAttchmentsSholdBeExported == other.IsAttchmentsSholdBeExported
                && ListsEqual(SourceColumns, other.SourceColumns)
                && ListsEqual(TargetColumns, other.TargetColumns)
                && ListsEqual(FieldTypes, other.FieldTypes)
                && ListsEqual(StartSourceListFieldsNames_ConfigSavedInfo, other.StartSourceListFieldsNames_ConfigSavedInfo)
                && ListsEqual(StartTargetListFieldsNames_ConfigSavedInfo, other.StartTargetListFieldsNames_ConfigSavedInfo)
                && ListsEqual(StartListFieldsTypes_ConfigSavedInfo, other.StartListFieldsTypes_ConfigSavedInfo)
                && ListsEqual(TargetListNessesaryFields_ConfigSavedInfo, other.TargetListNessesaryFields_ConfigSavedInfo)
                && ListsEqual(StartSourceListFieldsInternalNames_ConfigSavedInfo, other.StartSourceListFieldsInternalNames_ConfigSavedInfo)
                && ListsEqual(StartTargetListFieldsInternalNames_ConfigSavedInfo, other.StartTargetListFieldsInternalNames_ConfigSavedInfo)
                && ListsEqual(SampleDataListContent_ConfigSavedInfo, other.SampleDataListContent_ConfigSavedInfo);
        }

        /// <summary>
        /// Copies a list; null stays null
        /// </summary>
        private static List<T> CopyList<T>(List<T> list)
        {
            return list == null ? null : new List<T>(list);
        }

        /// <summary>
        /// Two lists are equal when both are null or both hold the same items in the same order
        /// </summary>
        private static bool ListsEqual<T>(List<T> first, List<T> second)
        {
            if (first == null || second == null)
            {
                return first == second;
            }
            return first.SequenceEqual(second);
        }
        #endregion
    }
}
