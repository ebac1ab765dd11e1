/*
 * Lets the user choose where exported data goes (a folder, an XML file or a CSV file) and writes
 * each choice straight into the shared ProceedureDialog.ProceedureDialogObject.CurrentInfo,
 * calling ReportCriticalChanges after most changes. Component_LoadSettings fills the controls from
 * CurrentInfo. It offers folder or XML for a document library and XML or CSV for a list, and calls
 * the change handlers itself so stored values and visible panels follow. The isLoading flag is
 * raised only inside CheckIfLoadedCorrectly and makes those handlers do nothing while settings are
 * reloaded, which is why that method repeats the panel visibility logic afterwards.
 * CheckIfReadyForContinue enables or disables the dialog's Next button from the current control
 * state, and NextButtonClicked_Handler makes sure the target directory exists before moving on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Documents;
using System.Windows.Shapes;
using Path = System.IO.Path;

namespace JaldaFen.ProceedureDialog
{
    /// <summary>
    /// Interaction logic for ProceedureDestinationFileInfoConfiguration.xaml
    /// </summary>
    public partial class ProceedureDestinationFileInfoConfiguration : UserControl, IProceedureInitializableComponent, IProceedureComponent, IConfigurationComponent
    {
        /// <summary>
        /// Wires the three combo boxes to their item lists. The two editable combos get copies of
        /// the separator and quote lists, so the combos do not share list instances with the lookup
        /// tables read by SearchFieldSeparator and SearchFieldDataDelimiter.
        /// </summary>
        public ProceedureDestinationFileInfoConfiguration()
        {
            InitializeComponent();
            IfExistsCB.ItemsSource = IfExistsActions;
            FieldSeparatorCB.ItemsSource = new List<FieldSeparatorComboboxElement>(fieldSeparators);
            FieldDataDelimiterCB.ItemsSource = new List<QuoteTypeComboboxElement>(quoteTypes);
            // The editable text box inside each combo comes from its control template and does not
            // exist until layout has run, so the hookup is deferred to LayoutUpdated. Each hookup
            // handler detaches itself once it finds the text box.
            FieldSeparatorCB.LayoutUpdated += FieldSeparatorTextChangedEventSettingDelegate;
            FieldDataDelimiterCB.LayoutUpdated += FieldDataDelimiterTextChangedEventSettingDelegate;
        }

        /// <summary>
        /// Destination type that was selected before the current change ("folder", "*.xml", "*.csv"
        /// or null). DestinationTypeCB_SelectionChanged reads it to decide whether the path box is
        /// restored from FilePath or derived from the previous path.
        /// </summary>
        private string LastChoosedDestinationType;
        /// <summary>
        /// True only while CheckIfLoadedCorrectly reloads settings. Every UI handler checks it and
        /// skips writing to CurrentInfo, and SetFieldSeparator and SetFieldDataDelimiter use it to
        /// avoid forcing a default onto empty values.
        /// </summary>
        private bool isLoading;


        /// <summary>
        /// Runs on each layout pass of FieldSeparatorCB until the template's PART_EditableTextBox
        /// exists. It then routes that box's TextChanged to FieldSeparatorCB_SelectionChanged, so
        /// typed separators are picked up as well as list selections.
        /// </summary>
        private void FieldSeparatorTextChangedEventSettingDelegate(object sender, EventArgs e)
        {
            var FieldSeparatorTemplateTB = FieldSeparatorCB.Template.FindName("PART_EditableTextBox", FieldSeparatorCB) as TextBox;
            if (FieldSeparatorTemplateTB != null)
            {
                try
                {
                    // Removing before adding leaves only one subscription even if this runs again
                    // for the same text box.
                    FieldSeparatorTemplateTB.TextChanged -= FieldSeparatorCB_SelectionChanged;
                }
                catch
                {
                }
                FieldSeparatorTemplateTB.Name = "FieldSeparatorTB";
                FieldSeparatorTemplateTB.TextChanged += FieldSeparatorCB_SelectionChanged;
                // Detaching here stops the template lookup from repeating on every later layout
                // pass.
                FieldSeparatorCB.LayoutUpdated -= FieldSeparatorTextChangedEventSettingDelegate;
            }
        }

        /// <summary>
        /// Same deferred hookup as for the separator combo, routing text edits in the quote combo
        /// to FieldDataDelimiterCB_SelectionChanged.
        /// </summary>
        private void FieldDataDelimiterTextChangedEventSettingDelegate(object sender, EventArgs e)
        {
            var FieldDataDelimiterTemplateTB = FieldDataDelimiterCB.Template.FindName("PART_EditableTextBox", FieldDataDelimiterCB) as TextBox;
            if (FieldDataDelimiterTemplateTB != null)
            {
                try
                {
                    FieldDataDelimiterTemplateTB.TextChanged -= FieldDataDelimiterCB_SelectionChanged;
                }
                catch
                {
                }

                FieldDataDelimiterTemplateTB.Name = "FieldDataDelimiterTB";
                FieldDataDelimiterTemplateTB.TextChanged += FieldDataDelimiterCB_SelectionChanged;
                FieldDataDelimiterCB.LayoutUpdated -= FieldDataDelimiterTextChangedEventSettingDelegate;
            }
        }

                     



        #region FieldSeparator and FieldDataDelimiter comboboxes Stuff

        /// <summary>
        /// Built-in separators, each pairing an enum value, the header shown in the combo and the
        /// separator string itself. List order is the combo's index order: SetFieldSeparator maps a
        /// stored separator to its index, and index 0 (comma) is the default for an empty value.
        /// </summary>
        List<FieldSeparatorComboboxElement> fieldSeparators = new List<FieldSeparatorComboboxElement>()
        {
            new FieldSeparatorComboboxElement(FieldSeparators.Comma, "Comma(,)",","),
            new FieldSeparatorComboboxElement(FieldSeparators.Tab, "Tab(\t)","\t"),
            new FieldSeparatorComboboxElement(FieldSeparators.Semicolon,"Semicolon(;)",";"),
            new FieldSeparatorComboboxElement(FieldSeparators.Colon,"Colon(:)",":")
        };


        /// <summary>
        /// Built-in quote characters, used the same way as fieldSeparators. Index 0 (double quote)
        /// is the default for an empty stored quote.
        /// </summary>
        List<QuoteTypeComboboxElement> quoteTypes = new List<QuoteTypeComboboxElement>()
        {
            new QuoteTypeComboboxElement(QuoteTypes.DoubleQuote,"DoubleQuote(\")","\""),
            new QuoteTypeComboboxElement(QuoteTypes.SingleQuote,"SingleQuote(')","'")
        };

        #endregion

   

        /// <summary>
        /// Copies the path box text into CurrentInfo: DirectoryForShare when the destination type
        /// is "folder", FilePath for the file types. After a file path change, the CSV info grid is
        /// shown only if the stored container type is CSV. The Next button state is recomputed on
        /// every call made outside loading.
        /// </summary>
        private void OutputDestinationTB_TextChanged(object sender, RoutedEventArgs e)
        {
            if (!isLoading)
            {

                if ((AutoCompleteBox)sender == null) { return; }

                if (((AutoCompleteBox)sender).Name == "PathTB")
                {
                    // Editing the path clears any warning raised by CheckIfLoadedCorrectly for a
                    // missing path.
                    PathWarningImage.Visibility = Visibility.Hidden;
                    switch (DestinationTypeCB.SelectedItem.ToString())
                    {
                        case "folder":
                            ProceedureDialog.ProceedureDialogObject.CurrentInfo.DirectoryForShare = ((AutoCompleteBox)sender).Text;
                            ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
                            break;
                        default:
                            ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath = ((AutoCompleteBox)sender).Text;
                            ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
                            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType == FileDataContainerTypes.CSV)
                            {
                                FileInfoGrid.Visibility = Visibility.Visible;                                
                            }
                            else
                            {
                                FileInfoGrid.Visibility = Visibility.Hidden;
                            }
                            break;
                    }
                }

                CheckIfReadyForContinue();
            }
        }

        /// <summary>
        /// Choices for the if-exists combo. Component_LoadSettings replaces this list for each
        /// source type, and the selected string is stored unchanged in CurrentInfo.IfExistsAction.
        /// </summary>
        List<string> IfExistsActions = new List<string>()
        {
            "Overwrite", "Skip", "Append unique id"
        };

        /// <summary>
        /// Builds autocomplete entries from the directory part of the typed text, files first and
        /// then subdirectories. For example, typing "C:\Out\re" lists entries of "C:\Out". Text
        /// with no directory part, or naming a directory that does not exist, leaves the
        /// suggestions as they were.
        /// </summary>
        private void PathTB_Populating(object sender, PopulatingEventArgs e)
        {
            var lastText=PathTB.Text;
            var dirname = Path.GetDirectoryName(lastText);
            if (Directory.Exists(dirname))
            {
                var files = Directory.GetFiles(dirname, "*.*", SearchOption.TopDirectoryOnly);
                var dirs = Directory.GetDirectories(dirname, "*.*", SearchOption.TopDirectoryOnly);
                var candidates = new List<string>();
                // Entries are added in array order and capped at 15 in total, so when the
                // directory holds 15 or more files no subdirectories are offered.
                Array.ForEach(new[] { files, dirs }, x => Array.ForEach(x, y => { if (y.StartsWith(dirname, StringComparison.CurrentCultureIgnoreCase)&&(candidates.Count<15)) { candidates.Add(y);} }));
                PathTB.ItemsSource = candidates;
                PathTB.PopulateComplete();
            }
        }

        /// <summary>
        /// Opens a browse dialog for the path button. The "folder" type gets a folder browser
        /// seeded from DirectoryForShare; the file types get a file dialog filtered by the selected
        /// extension. This method writes nothing to CurrentInfo itself and only places the chosen
        /// path in PathTB.
        /// </summary>
        private void ConfigBut_Click(object sender, RoutedEventArgs e)
        {
            if (!isLoading)
            {
                if (sender == PathBut)
                {
                    switch (DestinationTypeCB.SelectedItem.ToString())
                    {
                        case "folder":
                            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

                            dialog.ShowNewFolderButton = true;
                            dialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
                            dialog.SelectedPath = ProceedureDialog.ProceedureDialogObject.CurrentInfo.DirectoryForShare;
                            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                PathTB.Text = dialog.SelectedPath;
                            }
                            break;
                        default:
                            System.Windows.Forms.OpenFileDialog FilePathOFD = new System.Windows.Forms.OpenFileDialog();

                            FilePathOFD.Multiselect = false;
                            // With both checks off, the dialog accepts a file or folder that does
                            // not exist yet; NextButtonClicked_Handler offers to create a missing
                            // folder later.
                            FilePathOFD.CheckPathExists = false;
                            FilePathOFD.CheckFileExists = false;
                            if ((DestinationTypeCB.SelectedItem==null)||(DestinationTypeCB.SelectedItem.ToString() == ""))
                            {
                                return;
                            }

                            // With a type other than these two, no filter is set.
                            if (DestinationTypeCB.SelectedItem.ToString() == "*.xml")
                            {
                                FilePathOFD.Filter = "XML files (*.xml)|*.xml";
                            }else if(DestinationTypeCB.SelectedItem.ToString() == "*.csv")
                            {
                                FilePathOFD.Filter = "CSV files (*.csv)|*.csv";
                            }

                            FilePathOFD.InitialDirectory = ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath;
                            if (FilePathOFD.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                PathTB.Text = FilePathOFD.FileName;
                            }
                            break;
                    }
                }
                CheckIfReadyForContinue();
            }
        }

        /// <summary>
        /// Applies a newly chosen destination type: stores the matching container type in
        /// CurrentInfo, shows only the panels that type uses, and rewrites the path box to fit.
        /// With nothing selected, the path controls are disabled. LastChoosedDestinationType is
        /// updated at the end, so during the switch it still holds the type being left.
        /// </summary>
        private void DestinationTypeCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!isLoading)
            {
                if (DestinationTypeCB.SelectedItem != null)
                {
                    PathChoosingGrid.IsEnabled = true;
                    switch (DestinationTypeCB.SelectedItem.ToString())
                    {
                        case "*.xml":
                            ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType = FileDataContainerTypes.XML;
                            FileInfoGrid.Visibility = Visibility.Hidden;
                            CSVInfoStackPanel.Visibility = Visibility.Hidden;
                            PreservePermissionsCheckBox.Visibility = Visibility.Visible;
                            try
                            {
                                // Coming from "folder", the path box holds a directory, so the
                                // stored FilePath is restored instead of deriving a file name from
                                // the folder path.
                                if (LastChoosedDestinationType == "folder")
                                {
                                    PathTB.Text = ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath;
                                }
                                else
                                {
                                    // Keeps the directory and base name and swaps the extension,
                                    // so "C:\Out\data.csv" becomes "C:\Out\data.xml". If the path
                                    // methods throw on the current text, the catch clears the box.
                                    PathTB.Text = Path.Combine(Path.GetDirectoryName(PathTB.Text), Path.GetFileNameWithoutExtension(PathTB.Text)) + ".xml";
                                }
                            }
                            catch
                            {
                                PathTB.Text = "";
                            }
                            break;
                        case "*.csv":
                            ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType = FileDataContainerTypes.CSV;
                            CSVInfoStackPanel.Visibility = Visibility.Visible;
                            FileInfoGrid.Visibility = Visibility.Visible;
                            PreservePermissionsCheckBox.Visibility = Visibility.Hidden;
                            try
                            {
                                if (LastChoosedDestinationType == "folder")
                                {
                                    PathTB.Text = ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath;
                                }
                                else
                                {
                                    // Same extension swap for CSV, so "C:\Out\data.xml" becomes
                                    // "C:\Out\data.csv".
                                    PathTB.Text = Path.Combine(Path.GetDirectoryName(PathTB.Text), Path.GetFileNameWithoutExtension(PathTB.Text)) + ".csv";
                                }
                            }
                            catch
                            {
                                PathTB.Text = "";
                            }
                            break;
                        case "folder":
                            ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType = FileDataContainerTypes.Folder;
                            FileInfoGrid.Visibility = Visibility.Hidden;
                            CSVInfoStackPanel.Visibility = Visibility.Hidden;
                            PreservePermissionsCheckBox.Visibility = Visibility.Hidden;
                            // The folder type always shows the stored DirectoryForShare, whichever
                            // type was selected before.
                            PathTB.Text = ProceedureDialog.ProceedureDialogObject.CurrentInfo.DirectoryForShare;
                            break;
                        default:
                            break;
                    }
                    ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
                }
                else
                {
                    PathChoosingGrid.IsEnabled = false;
                    ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
                }
                // Recorded after the switch so the next selection change can see which type it is
                // leaving.
                LastChoosedDestinationType = (string)DestinationTypeCB.SelectedItem;
                CheckIfReadyForContinue();
            }
        }

        /// <summary>
        /// Turns the separator combo's text into the separator string. Text equal to a built-in
        /// header such as "Semicolon(;)" yields ";". Any other text, such as a typed "|", is used
        /// as the separator itself, and empty text yields an empty separator.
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
        /// Same mapping for the quote combo: "SingleQuote(')" yields "'", and any other text is
        /// taken literally.
        /// </summary>
        private string SearchFieldDataDelimiter()
        {
            for (var i = 0; i < quoteTypes.Count; i++)
            {
                if (quoteTypes[i].Header == FieldDataDelimiterCB.Text) { return quoteTypes[i].Quote; }
            }
            return FieldDataDelimiterCB.Text;
        }

        /// <summary>
        /// Receives text changes from the combo's template text box, hooked in the constructor, and
        /// direct calls with null arguments from SetFieldSeparator; neither argument is read. It
        /// clears the warning image, stores the resolved separator and recomputes the Next button.
        /// </summary>
        private void FieldSeparatorCB_SelectionChanged(object sender, TextChangedEventArgs e)
        {
            if (!isLoading)
            {
                FieldSeparatorWarningImage.Visibility = Visibility.Hidden;
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldSeparator = SearchFieldSeparator();
                ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
                CheckIfReadyForContinue();
            }
        }

        /// <summary>
        /// Counterpart for the quote combo, storing the resolved quote in CurrentInfo.Quote.
        /// </summary>
        private void FieldDataDelimiterCB_SelectionChanged(object sender, TextChangedEventArgs e)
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
            // A null selection is ignored, so CurrentInfo.IfExistsAction keeps its previous value.
            if (!isLoading&&(IfExistsCB.SelectedItem!=null))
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
                // The loader calls these click handlers directly with null arguments after setting
                // IsChecked, so the stored value follows the restored check state.
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsCSVFileContainsHeadings = (bool)HasColumnNamesCheckBox.IsChecked;
                ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
            }
        }

        private void SaveAttachmentsCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (!isLoading)
            {
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsAttchmentsSholdBeExported = (bool)SaveAttachmentsCheckBox.IsChecked;
                ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
                CheckIfReadyForContinue();
            }
        }

        /// <summary>
        /// This box is shown only for the XML type, but Component_LoadSettings sets its state and
        /// calls this handler for both source types.
        /// </summary>
        private void PreservePermissionsCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (!isLoading)
            {
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsPreservePermissions = (bool)PreservePermissionsCheckBox.IsChecked;
                ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
                CheckIfReadyForContinue();
            }
        }


        #region SetVisualStuff

        /// <summary>
        /// Shows a stored separator in the combo. An empty value selects the first built-in entry
        /// (comma) unless settings are being reloaded, and a value matching a built-in separator
        /// selects that entry. Anything else is entered as free text. Each branch calls the change
        /// handler directly, so outside loading CurrentInfo is written even when the selection did
        /// not change.
        /// </summary>
        private void SetFieldSeparator(string FieldSeparator)
        {

            // While loading, an empty value gets no default. It reaches the free-text branch, the
            // combo text becomes empty, and CheckIfLoadedCorrectly later flags the missing
            // separator when the container type is CSV.
            if(string.IsNullOrEmpty(FieldSeparator)&&!isLoading)
            {
                FieldSeparatorCB.SelectedIndex=0;
                FieldSeparatorCB_SelectionChanged(FieldSeparatorCB,null);
                return;
            }
            for (var i = 0; i < fieldSeparators.Count; i++)
            {
                if (fieldSeparators[i].Separator == FieldSeparator)
                {
                    FieldSeparatorCB.SelectedIndex = i;
                    FieldSeparatorCB_SelectionChanged(FieldSeparatorCB, null);
                    return;
                }
            }
            FieldSeparatorCB.Text = FieldSeparator;
            FieldSeparatorCB_SelectionChanged(FieldSeparatorCB, null);
        }

        /// <summary>
        /// Same rules as SetFieldSeparator for the quote combo; outside loading, an empty value
        /// selects the double quote.
        /// </summary>
        private void SetFieldDataDelimiter(string FieldDataDelimiter)
        {
            if (string.IsNullOrEmpty(FieldDataDelimiter) && !isLoading)
            {
                FieldDataDelimiterCB.SelectedIndex = 0;
                FieldDataDelimiterCB_SelectionChanged(FieldDataDelimiterCB, null);
                return;
            }
            for (var i = 0; i < quoteTypes.Count; i++)
            {
                if (quoteTypes[i].Quote == FieldDataDelimiter)
                {
                    FieldDataDelimiterCB.SelectedIndex = i;
                    FieldDataDelimiterCB_SelectionChanged(FieldDataDelimiterCB, null);
                    return;
                }
            }
            FieldDataDelimiterCB.Text = FieldDataDelimiter;
            FieldDataDelimiterCB_SelectionChanged(FieldDataDelimiterCB, null);
        }

        /// <summary>
        /// Selects the stored if-exists action by exact, case-sensitive match and stores it through
        /// IfExistsCB_SelectionChanged. An unknown value falls back to index 0, which is
        /// "Overwrite" in both lists set by Component_LoadSettings; for document libraries,
        /// CheckIfLoadedCorrectly later detects that fallback.
        /// </summary>
        private void SetIfExistsAction(string IfExistsAction)
        {
            for (var i = 0; i < IfExistsActions.Count; i++)
            {
                if (IfExistsActions[i] == IfExistsAction)
                {
                    IfExistsCB.SelectedIndex = i;
                    IfExistsCB_SelectionChanged(this, null);
                    return;
                }
            }
            IfExistsCB.SelectedIndex = 0;
            IfExistsCB_SelectionChanged(this, null);
        }


        #endregion

        #region IConfigurationComponent automatical and optional methods

        /// <summary>
        /// Fills every control from CurrentInfo for the current source type. For a document library
        /// the destination is a folder or an XML file; for a list it is an XML or CSV file, with
        /// attachment and CSV options. Each value is applied by setting the control and then
        /// calling its handler directly, so outside loading the handlers write the same values back
        /// to CurrentInfo and report them.
        /// </summary>
        public void Component_LoadSettings()
        {
            PreservePermissionsCheckBox.Visibility = Visibility.Hidden;
            FieldDataDelimiterWarningImage.Visibility = Visibility.Hidden;
            FieldSeparatorWarningImage.Visibility = Visibility.Hidden;
            IfExistsWarningImage.Visibility = Visibility.Hidden;
            PathWarningImage.Visibility = Visibility.Hidden;

            // The source list name becomes the default file name after invalid file name
            // characters are replaced with '_'; for example, "Q1: Sales" gives "Q1_ Sales".
            // SourceListName must be non-null here, since Replace is called on it.
            var listname = ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName;
            for (int i = 0; i < Path.GetInvalidFileNameChars().Length; i++)
            {
                listname = listname.Replace(Path.GetInvalidFileNameChars()[i], '_');
            }

            var defaultInitializedFileName = "";
            switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceOperationType)
            {
                case OperationTypes.DocumentLibrary:
                    {
                        SaveAttachmentsCheckBox.Visibility = Visibility.Hidden;
                        AdditionalInfoStackPanel.Visibility = Visibility.Visible;

                        DestinationTypeCB.ItemsSource = new List<string>() { "folder", "*.xml" };
                        DestinationTypeLab.Content = "Choose a type of output:";
                        PathLab.Content = "Path to a destination:";
                        // CSV is not offered for document libraries, so CSV, Folder and any other
                        // value fall to the folder choice; only XML selects the XML entry.
                        switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType)
                        {
                            case FileDataContainerTypes.CSV:
                            case FileDataContainerTypes.Folder:
                            default:
                                // The folder default is the stored DirectoryForShare, or the
                                // user's Documents folder when none is stored.
                                defaultInitializedFileName = string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.DirectoryForShare) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : ProceedureDialog.ProceedureDialogObject.CurrentInfo.DirectoryForShare;
                                if (DestinationTypeCB.SelectedIndex != 0)
                                {
                                    DestinationTypeCB.SelectedIndex = 0;
                                }
                                // Called directly so the handler runs even when the index was
                                // already 0 and no selection change is raised.
                                DestinationTypeCB_SelectionChanged(this, null);
                                PathTB.Text = defaultInitializedFileName;
                                break;
                            case FileDataContainerTypes.XML:
                                if (string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath))
                                {
                                    // With no stored file, the default is the Documents folder
                                    // plus the cleaned list name plus ".xml".
                                    defaultInitializedFileName = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + listname + ".xml";
                                }
                                else
                                {
                                    // With a stored file, its directory and extension are kept and
                                    // only the name changes. For example, FilePath
                                    // "C:\Out\old.xml" and list "Q1: Sales" give "C:\Out\Q1_
                                    // Sales.xml".
                                    defaultInitializedFileName = Path.GetDirectoryName(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath) + "\\" + listname + Path.GetExtension(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath);
                                }
                                if (DestinationTypeCB.SelectedIndex != 1)
                                {
                                    DestinationTypeCB.SelectedIndex = 1;
                                }
                                DestinationTypeCB_SelectionChanged(this, null);
                                break;
                        }

                        // The stored preserve-permissions value is used only if CurrentInfo marks
                        // it as loaded; otherwise the box starts unchecked.
                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsPreservePermissionsLoaded)
                        {
                            PreservePermissionsCheckBox.IsChecked = ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsPreservePermissions;
                        }
                        else
                        {
                            PreservePermissionsCheckBox.IsChecked = false;
                        }
                        PreservePermissionsCheckBox_Click(this, null);
                        // Set after the type handler, so this computed default replaces the text
                        // that DestinationTypeCB_SelectionChanged put into the box.
                        PathTB.Text = defaultInitializedFileName;
                        // Document libraries offer "Append unique id" as the third action, while
                        // lists offer "Try Add". A fresh list is assigned on each load, so an
                        // entry appended by an earlier CheckIfLoadedCorrectly run is not kept.
                        IfExistsActions = new List<string>()
                        {
                            "Overwrite", "Skip", "Append unique id"
                        };
                        IfExistsCB.ItemsSource = IfExistsActions;
                        SetIfExistsAction(string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction) ? "Overwrite" : ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction);
                    }
                    break;
                case OperationTypes.List:
                    {
                        SaveAttachmentsCheckBox.Visibility = Visibility.Visible;
                        AdditionalInfoStackPanel.Visibility = Visibility.Hidden;
                        // Lists offer XML or CSV. Any stored type other than CSV, including
                        // Folder, selects XML.
                        DestinationTypeCB.ItemsSource = new List<string>() { "*.xml", "*.csv" };
                        DestinationTypeLab.Content = "Choose a type of output File:";
                        PathLab.Content = "Path to a destination File:";
                        SaveAttachmentsCheckBox.IsChecked = ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsAttchmentsSholdBeExported;
                        SaveAttachmentsCheckBox_Click(this, null);
                        switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType)
                        {
                            case FileDataContainerTypes.XML:
                            default:
                                if (string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath))
                                {
                                    defaultInitializedFileName = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + listname + ".xml";
                                }
                                else
                                {
                                    defaultInitializedFileName = Path.GetDirectoryName(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath) + "\\" + listname + Path.GetExtension(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath);
                                }
                                if (DestinationTypeCB.SelectedIndex != 0)
                                {
                                    DestinationTypeCB.SelectedIndex = 0;
                                }
                                DestinationTypeCB_SelectionChanged(this, null);
                                break;
                            case FileDataContainerTypes.CSV:
                                if (string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath))
                                {
                                    // With no stored file, the CSV default is the Documents folder
                                    // plus the cleaned list name plus ".csv".
                                    defaultInitializedFileName = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + listname + ".csv";
                                }
                                else
                                {
                                    defaultInitializedFileName = Path.GetDirectoryName(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath) + "\\" + listname + Path.GetExtension(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath);
                                }
                                if (DestinationTypeCB.SelectedIndex != 1)
                                {
                                    DestinationTypeCB.SelectedIndex = 1;
                                }
                                DestinationTypeCB_SelectionChanged(this, null);
                                break;
                        }
                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsPreservePermissionsLoaded)
                        {
                            PreservePermissionsCheckBox.IsChecked = ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsPreservePermissions;
                        }
                        else
                        {
                            PreservePermissionsCheckBox.IsChecked = false;
                        }
                        PreservePermissionsCheckBox_Click(this, null);
                        PathTB.Text = defaultInitializedFileName;
                        IfExistsActions = new List<string>()
                        {
                            "Overwrite", "Skip", "Try Add"
                        };
                        IfExistsCB.ItemsSource = IfExistsActions;
                        SetIfExistsAction(string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction) ? "Overwrite" : ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction);
                        // The CSV options are restored for every list source, even when XML is
                        // selected, so they are already set if the user switches to CSV.
                        SetFieldSeparator(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldSeparator);
                        SetFieldDataDelimiter(ProceedureDialog.ProceedureDialogObject.CurrentInfo.Quote);
                        HasColumnNamesCheckBox.IsChecked = ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsCSVFileContainsHeadings;
                        HasColumnNamesCheckBox_Click(this, null);
                    }
                    break;
            }
        }

        public void Component_SaveLoadedSettings()
        {
        }

        public Type GetNextPageType()
        {
            return typeof(DefaultConfirmation);
        }

        /// <summary>
        /// Reloads the page from CurrentInfo and reports whether the stored settings are usable;
        /// every false result also disables Next. All control work goes through Dispatcher.Invoke,
        /// which runs synchronously on the UI thread, so the method can be called from another
        /// thread and Result, captured by the lambdas, is final when returned.
        /// </summary>
        public bool CheckIfLoadedCorrectly()
        {
            bool Result = true;
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,new Action(()=>
                {
                    // With isLoading set, the handlers called by Component_LoadSettings change
                    // only the controls, so reloading does not write back to CurrentInfo or report
                    // changes.
                    isLoading=true;
                    Component_LoadSettings();
                    // Runs the Next logic during loading, so a missing target folder can bring up
                    // the create-directory prompt here. A refused Next fails the load.
                    if (!this.NextButtonClicked_Handler())
                    {
                        ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                        Result = false;
                    }
                    // Because the type handler did nothing during loading, the panel visibility
                    // and LastChoosedDestinationType that it normally sets are applied here
                    // instead.
                    isLoading = false;
                
                    if (DestinationTypeCB.SelectedItem != null)
                    {
                        PathChoosingGrid.IsEnabled = true;
                        switch (DestinationTypeCB.SelectedItem.ToString())
                        {
                            case "*.xml":
                                FileInfoGrid.Visibility = Visibility.Hidden;
                                CSVInfoStackPanel.Visibility = Visibility.Hidden;
                                PreservePermissionsCheckBox.Visibility = Visibility.Visible;
                                break;
                            // The CSV case leaves the preserve-permissions box hidden, as
                            // Component_LoadSettings set it.
                            case "*.csv":
                                CSVInfoStackPanel.Visibility = Visibility.Visible;
                                FileInfoGrid.Visibility = Visibility.Visible;
                                break;
                            case "folder":
                                FileInfoGrid.Visibility = Visibility.Hidden;
                                CSVInfoStackPanel.Visibility = Visibility.Hidden;
                                break;
                        }
                    }
                    else
                    {
                        PathChoosingGrid.IsEnabled = false;
                    }
                    LastChoosedDestinationType = (string)DestinationTypeCB.SelectedItem;

                    // Only document libraries show AdditionalInfoStackPanel. If the stored
                    // if-exists action is not one of the offered choices, SetIfExistsAction fell
                    // back to "Overwrite". The stored value is then appended to the list, selected
                    // and flagged, and the load fails; "Try Add" stored for a document library is
                    // one such case.
                    if ((AdditionalInfoStackPanel.Visibility == Visibility.Visible) && (!string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction)) && ((string)IfExistsCB.SelectedItem != ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction))
                    {
                        ((List<string>)IfExistsCB.ItemsSource).Add(ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction);
                        IfExistsCB.SelectedItem = ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction;
                        IfExistsWarningImage.Visibility = Visibility.Visible;
                        ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                        Result = false;
                    }
                }));
            // These checks read CurrentInfo directly, outside the dispatcher. Each failure shows
            // its own warning and none returns early, so every missing value is flagged in one
            // pass. A document library needs DirectoryForShare for the folder type or FilePath for
            // XML.
            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceOperationType == OperationTypes.DocumentLibrary)
            {
                if (((ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType == FileDataContainerTypes.Folder) && (string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.DirectoryForShare))) ||
                    ((ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType == FileDataContainerTypes.XML) && (string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath))))
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        PathWarningImage.Visibility = Visibility.Visible;
                        ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                    }));
                    Result = false;
                }
            }
            else
            {
                // Lists always need FilePath, and CSV output also needs both a separator and a
                // quote.
                if ((string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath)))
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        PathWarningImage.Visibility = Visibility.Visible;
                        ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                    }));
                    Result = false;
                }
                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType == FileDataContainerTypes.CSV)
                {
                    if (string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldSeparator))
                    {
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                            FieldSeparatorWarningImage.Visibility = Visibility.Visible;
                            ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                        }));
                        Result = false;
                    }
                    if (string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.Quote))
                    {
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                            FieldDataDelimiterWarningImage.Visibility = Visibility.Visible;
                            ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                        }));
                        Result = false;
                    }
                }
            }
            // Always continues to the DefaultConfirmation page.
            return Result;
        }

        /// <summary>
        /// Unlike CheckIfLoadedCorrectly, this loads with isLoading false, so every handler writes
        /// through to CurrentInfo. Next starts disabled and is enabled by the final check only if
        /// the page is complete.
        /// </summary>
        public void Component_Initialize()
        {
            ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
            Component_LoadSettings();
            CheckIfReadyForContinue();
        }

        public string KeyText { get { return "Choose File or Folder"; } }
        public string SummaryText { get { return "Specify target file or folder."; } }
        #endregion


        #region IProceedureComponent automatical and optional methods

        public bool isShouldBeHidedWhileCriticalReport { get { return true; } }

        /// <summary>
        /// Accepts Next only when the target directory is known and exists: DirectoryForShare for
        /// the folder type, otherwise the directory of FilePath, such as "C:\Out" for
        /// "C:\Out\list.xml". A missing directory brings up a prompt with Cancel as default, and OK
        /// creates it with any missing parent folders. The source operation type is copied to the
        /// target type before any check.
        /// </summary>
        public bool NextButtonClicked_Handler()
        {
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetOperationType = ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceOperationType;
            var folder = ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType == FileDataContainerTypes.Folder ? ProceedureDialog.ProceedureDialogObject.CurrentInfo.DirectoryForShare : Path.GetDirectoryName(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath);
            // A bare file name such as "list.xml" has an empty directory part, so Next is refused.
            if (string.IsNullOrEmpty(folder))
            {
                return false;
            }
            if (!Directory.Exists(folder))
            {
                if (System.Windows.MessageBox.Show("Directory does not exist. Create?", "Warning", MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                {
                    Directory.CreateDirectory(folder);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Recomputes the Next button from the controls, and only while the page has a parent. With
        /// no destination type, Next is disabled. CSV also needs a non-empty separator and quote,
        /// both in the combos and in CurrentInfo. Otherwise any non-empty path enables Next without
        /// checking that it exists; NextButtonClicked_Handler checks that later.
        /// </summary>
        public void CheckIfReadyForContinue()
        {
            if (this.Parent!=null)
            {

                if (DestinationTypeCB.SelectedItem == null)
                {
                    ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                }
                else
                {
                    if ((DestinationTypeCB.SelectedItem.ToString() == "*.csv") && ((string.IsNullOrEmpty(FieldSeparatorCB.Text)) ||
                                                                                    (string.IsNullOrEmpty(FieldDataDelimiterCB.Text)) ||
                                                                                    (string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FieldSeparator)) ||
                                                                                    (string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.Quote))))
                    {
                        ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                    }
                    else
                    {
                        if (PathTB.Text == "")
                        {
                            ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                        }
                        else
                        {
                            ProceedureDialog.ProceedureDialogObject.MakeNextButEnabled();
                        }
                    }
                }
            }
        }
              
        #endregion
    }
}
