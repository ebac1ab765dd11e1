using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace JaldaFen.ProceedureDialog
{
    /// <summary>
    /// Interaction logic for ProceedureSourceFileInfoConfiguration.xaml. The import twin of
    /// ProceedureDestinationFileInfoConfiguration: it picks the file or folder that is imported
    /// into the destination list chosen earlier.
    /// </summary>
    public partial class ProceedureSourceFileInfoConfiguration : UserControl, IProceedureInitializableComponent, IProceedureComponent, IConfigurationComponent
    {
        public ProceedureSourceFileInfoConfiguration()
        {
            InitializeComponent();
            FieldSeparatorCB.ItemsSource = new List<FieldSeparatorComboboxElement>(fieldSeparators);
            FieldDataDelimiterCB.ItemsSource = new List<QuoteTypeComboboxElement>(quoteTypes);
            // The editable text box inside the combo box exists only after its template is
            // applied, so the hook-up waits for a layout pass and then detaches itself.
            FieldSeparatorCB.LayoutUpdated += FieldSeparatorTextChangedEventSettingDelegate;
            FieldDataDelimiterCB.LayoutUpdated += FieldDataDelimiterTextChangedEventSettingDelegate;
        }

        private bool isLoading;

        /// <summary>
        /// Hooks TextChanged on the template's PART_EditableTextBox, so typed text is handled as
        /// well as picked items.
        /// </summary>
        private void FieldSeparatorTextChangedEventSettingDelegate(object sender, EventArgs e)
        {
            var FieldSeparatorTemplateTB = FieldSeparatorCB.Template.FindName("PART_EditableTextBox", FieldSeparatorCB) as TextBox;
            if (FieldSeparatorTemplateTB != null)
            {
                FieldSeparatorTemplateTB.TextChanged += FieldSeparatorCB_TextChanged;
                FieldSeparatorCB.LayoutUpdated -= FieldSeparatorTextChangedEventSettingDelegate;
            }
        }

        /// <summary>
        /// Same template hook-up as for the field separator, applied to the quote combo box.
        /// </summary>
        private void FieldDataDelimiterTextChangedEventSettingDelegate(object sender, EventArgs e)
        {
            var FieldDataDelimiterTemplateTB = FieldDataDelimiterCB.Template.FindName("PART_EditableTextBox", FieldDataDelimiterCB) as TextBox;
            if (FieldDataDelimiterTemplateTB != null)
            {
                FieldDataDelimiterTemplateTB.TextChanged += FieldDataDelimiterCB_TextChanged;
                FieldDataDelimiterCB.LayoutUpdated -= FieldDataDelimiterTextChangedEventSettingDelegate;
            }
        }

        #region FieldSeparator and FieldDataDelimiter comboboxes Stuff

        /// <summary>
        /// The combo boxes show an entry's Header (its ToString), and Separator or Quote is the
        /// character that is stored. The first entry is the default.
        /// </summary>
        List<FieldSeparatorComboboxElement> fieldSeparators = new List<FieldSeparatorComboboxElement>()
        {
            new FieldSeparatorComboboxElement(FieldSeparators.Comma, "Comma(,)",","),
            new FieldSeparatorComboboxElement(FieldSeparators.Tab, "Tab(\t)","\t"),
            new FieldSeparatorComboboxElement(FieldSeparators.Semicolon,"Semicolon(;)",";"),
            new FieldSeparatorComboboxElement(FieldSeparators.Colon,"Colon(:)",":")
        };

        List<QuoteTypeComboboxElement> quoteTypes = new List<QuoteTypeComboboxElement>()
        {
            new QuoteTypeComboboxElement(QuoteTypes.DoubleQuote,"DoubleQuote(\")","\""),
            new QuoteTypeComboboxElement(QuoteTypes.SingleQuote,"SingleQuote(')","'")
        };

        #endregion

        /// <summary>
        /// The combo box entry that stands for a stored file kind.
        /// </summary>
        private static string GetSourceTypeName(FileDataContainerTypes FileDataContainerType)
        {
            switch (FileDataContainerType)
            {
                case FileDataContainerTypes.CSV:
                    return "*.csv";
                case FileDataContainerTypes.Folder:
                    return "folder";
                default:
                    return "*.xml";
            }
        }

        private void SourceTypeCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!isLoading)
            {
                // A folder source fills DirectoryForShare and a file source FilePath, so the box
                // shows the stored path of the chosen kind.
                switch ((string)SourceTypeCB.SelectedItem)
                {
                    case "*.xml":
                        ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType = FileDataContainerTypes.XML;
                        PathTB.Text = ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath;
                        break;
                    case "*.csv":
                        ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType = FileDataContainerTypes.CSV;
                        PathTB.Text = ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath;
                        break;
                    case "folder":
                        ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType = FileDataContainerTypes.Folder;
                        PathTB.Text = ProceedureDialog.ProceedureDialogObject.CurrentInfo.DirectoryForShare;
                        break;
                }
                UpdatePanelsVisibility();
                ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
                CheckIfReadyForContinue();
            }
        }

        /// <summary>
        /// Shows the options of the chosen kind: the CSV settings for a CSV file and preserve
        /// permissions for an XML file. A folder has no columns to map, so the label of the
        /// mapping page is hidden for it.
        /// </summary>
        private void UpdatePanelsVisibility()
        {
            PathChoosingGrid.IsEnabled = SourceTypeCB.SelectedItem != null;
            CSVInfoStackPanel.Visibility = (string)SourceTypeCB.SelectedItem == "*.csv" ? Visibility.Visible : Visibility.Collapsed;
            PreservePermissionsCheckBox.Visibility = (string)SourceTypeCB.SelectedItem == "*.xml" ? Visibility.Visible : Visibility.Collapsed;
            if ((string)SourceTypeCB.SelectedItem == "folder")
            {
                ProceedureDialog.ProceedureDialogObject.MakeCollapsedComponent(typeof(ListAssociatesConfiguration));
            }
            else
            {
                ProceedureDialog.ProceedureDialogObject.MakeVisibleComponent(typeof(ListAssociatesConfiguration));
            }
        }

        private void SourcePathTB_TextChanged(object sender, RoutedEventArgs e)
        {
            if (!isLoading)
            {
                if ((string)SourceTypeCB.SelectedItem == "folder")
                {
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.DirectoryForShare = PathTB.Text;
                }
                else
                {
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath = PathTB.Text;
                }
                ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
                CheckIfReadyForContinue();
            }
        }

        private void PathTB_Populating(object sender, PopulatingEventArgs e)
        {
            // For a typed "C:\in\li" the entries of "C:\in" are suggested, at most 15, files
            // first.
            var dirname = Path.GetDirectoryName(PathTB.Text);
            if (Directory.Exists(dirname))
            {
                var files = Directory.GetFiles(dirname, "*.*", SearchOption.TopDirectoryOnly);
                var dirs = Directory.GetDirectories(dirname, "*.*", SearchOption.TopDirectoryOnly);
                var candidates = new List<string>();
                Array.ForEach(new[] { files, dirs }, x => Array.ForEach(x, y => { if (y.StartsWith(dirname, StringComparison.CurrentCultureIgnoreCase) && (candidates.Count < 15)) { candidates.Add(y); } }));
                PathTB.ItemsSource = candidates;
                PathTB.PopulateComplete();
            }
        }

        private void ConfigBut_Click(object sender, RoutedEventArgs e)
        {
            if (!isLoading)
            {
                switch ((string)SourceTypeCB.SelectedItem)
                {
                    case "folder":
                        System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                        // The source folder must exist, so none is created here.
                        dialog.ShowNewFolderButton = false;
                        dialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
                        dialog.SelectedPath = ProceedureDialog.ProceedureDialogObject.CurrentInfo.DirectoryForShare;
                        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            PathTB.Text = dialog.SelectedPath;
                        }
                        break;
                    case "*.xml":
                    case "*.csv":
                        System.Windows.Forms.OpenFileDialog FilePathOFD = new System.Windows.Forms.OpenFileDialog();
                        FilePathOFD.Multiselect = false;
                        FilePathOFD.CheckFileExists = true;
                        FilePathOFD.Filter = (string)SourceTypeCB.SelectedItem == "*.xml" ? "XML files (*.xml)|*.xml" : "CSV files (*.csv)|*.csv";
                        // The stored file opens the dialog in its folder.
                        FilePathOFD.FileName = ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath;
                        if (FilePathOFD.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            PathTB.Text = FilePathOFD.FileName;
                        }
                        break;
                }
                CheckIfReadyForContinue();
            }
        }

        /// <summary>
        /// A Header of the list maps back to its character; any other text is used as typed.
        /// </summary>
        private string SearchFieldSeparator()
        {
            for (var i = 0; i < fieldSeparators.Count; i++)
            {
                if (fieldSeparators[i].Header == FieldSeparatorCB.Text) { return fieldSeparators[i].Separator; }
            }
            return FieldSeparatorCB.Text;
        }

        /// <summary>
        /// Same mapping for quotes.
        /// </summary>
        private string SearchFieldDataDelimiter()
        {
            for (var i = 0; i < quoteTypes.Count; i++)
            {
                if (quoteTypes[i].Header == FieldDataDelimiterCB.Text) { return quoteTypes[i].Quote; }
            }
            return FieldDataDelimiterCB.Text;
        }

        private void FieldSeparatorCB_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!isLoading)
            {
                FieldSeparatorWarningImage.Visibility = Visibility.Hidden;
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldSeparator = SearchFieldSeparator();
                ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
                CheckIfReadyForContinue();
            }
        }

        private void FieldDataDelimiterCB_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!isLoading)
            {
                FieldDataDelimiterWarningImage.Visibility = Visibility.Hidden;
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.Quote = SearchFieldDataDelimiter();
                ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
                CheckIfReadyForContinue();
            }
        }

        private void IfExistsCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection is null while the items are being swapped, so that case is ignored.
            if (!isLoading && (IfExistsCB.SelectedItem != null))
            {
                IfExistsWarningImage.Visibility = Visibility.Hidden;
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction = IfExistsCB.SelectedItem.ToString();
                ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
            }
        }

        private void HasColumnNamesCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (!isLoading)
            {
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsCSVFileContainsHeadings = (bool)HasColumnNamesCheckBox.IsChecked;
                ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
            }
        }

        private void WorkflowSkipCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (!isLoading)
            {
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsWorkflowsShouldBeSkipped = (bool)WorkflowSkipCheckBox.IsChecked;
                ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
            }
        }

        private void PreservePermissionsCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (!isLoading)
            {
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsPreservePermissions = (bool)PreservePermissionsCheckBox.IsChecked;
                ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
            }
        }

        /// <summary>
        /// A new destination takes its kind from the TypeOfOperation attribute of the XML root
        /// that the export writes: "DocumentLibrary" gives a document library, "List" and
        /// "DiscussionBoard" give a list. Returns false when the file does not say.
        /// </summary>
        private bool SetOperationTypesFromXML()
        {
            try
            {
                XElement rootXML = XElement.Parse(File.ReadAllText(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath));
                switch (rootXML.Attribute(XName.Get("TypeOfOperation", "")).Value)
                {
                    case "DocumentLibrary":
                        ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetOperationType = OperationTypes.DocumentLibrary;
                        ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceOperationType = OperationTypes.DocumentLibrary;
                        return true;
                    case "List":
                    case "DiscussionBoard":
                        ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetOperationType = OperationTypes.List;
                        ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceOperationType = OperationTypes.List;
                        return true;
                }
            }
            catch (Exception error)
            {
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tThere is an error while reading the type of the source XML file, exception text: '" + error.Message + "'");
            }
            PathWarningImage.Visibility = Visibility.Visible;
            MessageBox.Show("The XML file is not an exported list or document library. Please choose another XML file.", "Wrong Data", MessageBoxButton.OK, MessageBoxImage.Hand);
            return false;
        }

        #region SetVisualStuff

        private void SetFieldSeparator(string FieldSeparator)
        {
            // An empty separator outside loading falls back to the first entry, Comma.
            if (string.IsNullOrEmpty(FieldSeparator) && !isLoading)
            {
                FieldSeparatorCB.SelectedIndex = 0;
                FieldSeparatorCB_TextChanged(FieldSeparatorCB, null);
                return;
            }
            for (var i = 0; i < fieldSeparators.Count; i++)
            {
                if (fieldSeparators[i].Separator == FieldSeparator)
                {
                    FieldSeparatorCB.SelectedIndex = i;
                    FieldSeparatorCB_TextChanged(FieldSeparatorCB, null);
                    return;
                }
            }
            FieldSeparatorCB.Text = FieldSeparator;
            FieldSeparatorCB_TextChanged(FieldSeparatorCB, null);
        }

        private void SetFieldDataDelimiter(string FieldDataDelimiter)
        {
            // An empty quote outside loading falls back to the first entry, DoubleQuote.
            if (string.IsNullOrEmpty(FieldDataDelimiter) && !isLoading)
            {
                FieldDataDelimiterCB.SelectedIndex = 0;
                FieldDataDelimiterCB_TextChanged(FieldDataDelimiterCB, null);
                return;
            }
            for (var i = 0; i < quoteTypes.Count; i++)
            {
                if (quoteTypes[i].Quote == FieldDataDelimiter)
                {
                    FieldDataDelimiterCB.SelectedIndex = i;
                    FieldDataDelimiterCB_TextChanged(FieldDataDelimiterCB, null);
                    return;
                }
            }
            FieldDataDelimiterCB.Text = FieldDataDelimiter;
            FieldDataDelimiterCB_TextChanged(FieldDataDelimiterCB, null);
        }

        /// <summary>
        /// Selects the offered action equal to the stored one, or the first when none is.
        /// Searches the list the combo box currently shows.
        /// </summary>
        private void SetIfExistsAction(string IfExistsAction)
        {
            var IfExistsActions = (List<string>)IfExistsCB.ItemsSource;
            IfExistsCB.SelectedIndex = Math.Max(0, IfExistsActions.IndexOf(IfExistsAction));
            IfExistsCB_SelectionChanged(this, null);
        }

        #endregion

        #region IConfigurationComponent automatical and optional methods

        /// <summary>
        /// Offers the kinds the destination accepts: a list takes a CSV or an XML file, a
        /// document library a folder or an XML package, and a new destination only an XML file
        /// exported from a list or library. Then fills the controls from CurrentInfo.
        /// </summary>
        public void Component_LoadSettings()
        {
            PathWarningImage.Visibility = Visibility.Hidden;
            FieldSeparatorWarningImage.Visibility = Visibility.Hidden;
            FieldDataDelimiterWarningImage.Visibility = Visibility.Hidden;
            IfExistsWarningImage.Visibility = Visibility.Hidden;

            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated)
            {
                SourceTypeCB.ItemsSource = new List<string>() { "*.xml" };
                // A new destination is empty, so no item can exist. "Overwrite" is accepted for
                // lists and libraries alike.
                AdditionalInfoStackPanel.Visibility = Visibility.Collapsed;
                IfExistsCB.ItemsSource = new List<string>() { "Overwrite" };
            }
            else if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetOperationType == OperationTypes.DocumentLibrary)
            {
                SourceTypeCB.ItemsSource = new List<string>() { "folder", "*.xml" };
                AdditionalInfoStackPanel.Visibility = Visibility.Visible;
                IfExistsCB.ItemsSource = new List<string>() { "Overwrite", "Skip", "Append unique id" };
            }
            else
            {
                SourceTypeCB.ItemsSource = new List<string>() { "*.xml", "*.csv" };
                AdditionalInfoStackPanel.Visibility = Visibility.Visible;
                IfExistsCB.ItemsSource = new List<string>() { "Overwrite", "Skip", "Try Add" };
            }

            // The stored kind is chosen when it is offered, otherwise the first offered one. A
            // new items list leaves nothing selected, so the SelectionChanged handler runs.
            SourceTypeCB.SelectedIndex = Math.Max(0, ((List<string>)SourceTypeCB.ItemsSource).IndexOf(GetSourceTypeName(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType)));
            // Set here as well, because the handler does nothing while loading.
            PathTB.Text = (string)SourceTypeCB.SelectedItem == "folder" ? ProceedureDialog.ProceedureDialogObject.CurrentInfo.DirectoryForShare : ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath;

            WorkflowSkipCheckBox.IsChecked = ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsWorkflowsShouldBeSkipped;
            WorkflowSkipCheckBox_Click(this, null);
            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsPreservePermissionsLoaded)
            {
                PreservePermissionsCheckBox.IsChecked = ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsPreservePermissions;
            }
            else
            {
                PreservePermissionsCheckBox.IsChecked = false;
            }
            PreservePermissionsCheckBox_Click(this, null);
            SetIfExistsAction(string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction) ? "Overwrite" : ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction);
            SetFieldSeparator(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldSeparator);
            SetFieldDataDelimiter(ProceedureDialog.ProceedureDialogObject.CurrentInfo.Quote);
            HasColumnNamesCheckBox.IsChecked = ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsCSVFileContainsHeadings;
            HasColumnNamesCheckBox_Click(this, null);
        }

        public void Component_SaveLoadedSettings()
        {
        }

        /// <summary>
        /// A CSV or XML file goes on to the column mapping; a folder has no columns to map.
        /// </summary>
        public Type GetNextPageType()
        {
            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType == FileDataContainerTypes.Folder)
            {
                return typeof(DefaultConfirmation);
            }
            return typeof(ListAssociatesConfiguration);
        }

        /// <summary>
        /// Rebuilds the page from the loaded settings with isLoading set, so the handlers neither
        /// write back nor report changes. A stored kind or action the destination does not offer
        /// is replaced by the one shown and flagged; a missing source, an unreadable new
        /// destination kind or empty CSV settings are flagged too. Any flag keeps the user here.
        /// </summary>
        public bool CheckIfLoadedCorrectly()
        {
            bool Result = true;
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                isLoading = true;
                Component_LoadSettings();
                isLoading = false;
                UpdatePanelsVisibility();

                if ((string)SourceTypeCB.SelectedItem != GetSourceTypeName(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType))
                {
                    SourceTypeCB_SelectionChanged(this, null);
                    PathWarningImage.Visibility = Visibility.Visible;
                    Result = false;
                }
                if ((string)IfExistsCB.SelectedItem != ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction)
                {
                    IfExistsCB_SelectionChanged(this, null);
                    if (AdditionalInfoStackPanel.Visibility == Visibility.Visible)
                    {
                        IfExistsWarningImage.Visibility = Visibility.Visible;
                        Result = false;
                    }
                }
                // The Next logic checks that the source exists and stores the operation types
                // that the progress page dispatches on.
                if (!this.NextButtonClicked_Handler())
                {
                    Result = false;
                }
                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType == FileDataContainerTypes.CSV)
                {
                    if (string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldSeparator))
                    {
                        FieldSeparatorWarningImage.Visibility = Visibility.Visible;
                        Result = false;
                    }
                    if (string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.Quote))
                    {
                        FieldDataDelimiterWarningImage.Visibility = Visibility.Visible;
                        Result = false;
                    }
                }
                if (!Result)
                {
                    ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                }
            }));
            return Result;
        }

        /// <summary>
        /// Next stays disabled until the loaded values pass the readiness check.
        /// </summary>
        public void Component_Initialize()
        {
            ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
            Component_LoadSettings();
            CheckIfReadyForContinue();
        }

        public string KeyText { get { return "Choose File or Folder"; } }
        public string SummaryText { get { return "Specify source file or folder."; } }
        #endregion


        #region IProceedureComponent automatical and optional methods

        public bool isShouldBeHidedWhileCriticalReport { get { return true; } }

        /// <summary>
        /// The source must exist. The progress page picks the import routine by
        /// SourceOperationType, so it follows the chosen destination, or, for a new destination,
        /// the kind written in the XML file.
        /// </summary>
        public bool NextButtonClicked_Handler()
        {
            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType == FileDataContainerTypes.Folder ? !Directory.Exists(ProceedureDialog.ProceedureDialogObject.CurrentInfo.DirectoryForShare) : !File.Exists(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath))
            {
                PathWarningImage.Visibility = Visibility.Visible;
                return false;
            }
            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated)
            {
                return SetOperationTypesFromXML();
            }
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceOperationType = ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetOperationType;
            return true;
        }

        /// <summary>
        /// Next is enabled only when a kind is chosen, the file or folder exists, and for a CSV
        /// file the separator and quote are set. A path that does not exist is flagged.
        /// </summary>
        public void CheckIfReadyForContinue()
        {
            // While the control is not placed in the dialog, the Next button state is left as it
            // is.
            if (this.Parent != null)
            {
                bool isSourceExists = (string)SourceTypeCB.SelectedItem == "folder" ? Directory.Exists(PathTB.Text) : File.Exists(PathTB.Text);
                PathWarningImage.Visibility = (string.IsNullOrEmpty(PathTB.Text) || isSourceExists) ? Visibility.Hidden : Visibility.Visible;
                if ((SourceTypeCB.SelectedItem == null) || !isSourceExists)
                {
                    ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                }
                else if (((string)SourceTypeCB.SelectedItem == "*.csv") && (string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldSeparator) ||
                                                                           string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.Quote)))
                {
                    ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                }
                else
                {
                    ProceedureDialog.ProceedureDialogObject.MakeNextButEnabled();
                }
            }
        }

        #endregion
    }
}
