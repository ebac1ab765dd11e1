/*
 * Drives one wizard page where the user picks a list or document library on the second site, as
 * the source on import or the target on export; on export the page can instead create a new list
 * by name. The page also sets the if-exists action and the workflow and permission options.
 * Component_Initialize starts a background thread that checks access to the site, and SuccessCase
 * or FailureCase then run on the UI thread to unlock or lock the options panel and show status.
 * Each choice goes into the shared ProceedureDialog.ProceedureDialogObject.CurrentInfo and is
 * reported through ReportCriticalChanges, and CheckIfReadyForContinue then recomputes whether Next
 * is enabled. The isLoading flag stops IfExistsCB handlers from overwriting the saved action while
 * Component_LoadSettings refills the controls. CheckIfLoadedCorrectly repeats the access check and
 * validates restored settings synchronously, marshalling UI work through Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Media;
using System.Threading;
using System.Windows.Forms;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;
using Image = System.Drawing.Image;
using Bitmap = System.Drawing.Bitmap;
using System.Windows.Documents;

namespace JaldaFen.ProceedureDialog
{
    /// <summary>
    /// Логика взаимодействия для ProceedureSecondListConfiguration.xaml
    /// </summary>
    public partial class ProceedureSecondListConfiguration : UserControl, IProceedureInitializableComponent, IConfigurationComponent
    {
        private Process p = new Process();
        /// <summary>
        /// Type filter for SecondListCB, set by Component_LoadSettings. It is the source type on
        /// export, the target type on import into an existing list, or Null on import into a new
        /// list, which lets InitSecondListCB offer every list.
        /// </summary>
        private OperationTypes OperationType;
        /// <summary>
        /// While true, IfExistsCB_SelectionChanged leaves CurrentInfo.IfExistsAction alone and
        /// CheckIfReadyForContinue does nothing. Component_LoadSettings and CheckIfLoadedCorrectly
        /// set it around their bulk updates.
        /// </summary>
        private bool isLoading;
        /// <summary>
        /// Background thread running CheckSPSiteAccess. Component_Initialize creates it, and it is
        /// aborted when the control's visual parent changes.
        /// </summary>
        private Thread t;
        /// <summary>
        /// While true, CheckIfReadyForContinue leaves the Next button untouched.
        /// </summary>
        private bool isCheckingSPSiteAccess;
        /// <summary>
        /// Result of the latest access check. SuccessCase and the success path of
        /// CheckIfLoadedCorrectly set it to true; Component_Initialize and FailureCase set it to
        /// false. Next stays disabled while it is false.
        /// </summary>
        private bool isCheckingSPSiteAccessGranted;
        /// <summary>
        /// Set by Component_Initialize. SuccessCase reloads the page settings only while it is
        /// true.
        /// </summary>
        private bool isLoadingShouldBeLaunched;
        /// <summary>
        /// Name that CheckIfLoadedCorrectly appended to SecondListCB because the saved list was not
        /// among the site's lists. While it is selected, a warning is shown and Next stays
        /// disabled. Component_Initialize resets it to null.
        /// </summary>
        private string RestrictedListName;

        public ProceedureSecondListConfiguration()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Aborts the access-check thread when the control is attached elsewhere or removed, so a
        /// pending check is stopped rather than later marshalling SuccessCase or FailureCase onto
        /// this page. Any exception from the abort is swallowed, including the
        /// NullReferenceException raised when Component_Initialize has not yet created t.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            try
            {
                t.Abort();
            }
            catch
            {

            }
            base.OnVisualParentChanged(oldParent);
        }

        /// <summary>
        /// Switches to new-list mode on export. It enables the name box, disables the existing-list
        /// picker, records the choice in CurrentInfo and refreshes Next. The null checks let the
        /// handler run while the named grids or the dialog object are not yet assigned.
        /// </summary>
        private void NewListRB_Checked(object sender, RoutedEventArgs e)
        {
            if (ExistingListChoosingGrid != null && NewListCreatingGrid != null)
            {
                NewListCreatingGrid.IsEnabled = true;
                ExistingListChoosingGrid.IsEnabled = false;
            }
            // ReportCriticalChanges tells the dialog that this page's settings changed.
            if (ProceedureDialog.ProceedureDialogObject != null)
            {
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated = true;
                ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
            }
            CheckIfReadyForContinue();
        }

        /// <summary>
        /// Mirror of NewListRB_Checked for choosing an existing list. The picker is enabled, the
        /// name box is disabled, and IsNewDestinationListShouldBeCreated is cleared.
        /// </summary>
        private void ExistingListRB_Checked(object sender, RoutedEventArgs e)
        {
            if (ExistingListChoosingGrid != null && NewListCreatingGrid != null)
            {
                NewListCreatingGrid.IsEnabled = false;
                ExistingListChoosingGrid.IsEnabled = true;
            }
            if (ProceedureDialog.ProceedureDialogObject != null)
            {
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated = false;
                ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
            }
            CheckIfReadyForContinue();
        }

        /// <summary>
        /// Typing a name matters only in new-list mode. The change is then reported, and
        /// CheckIfReadyForContinue reruns its empty-name and duplicate-name checks.
        /// </summary>
        private void NewListNameTB_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated)
            {
                ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
                CheckIfReadyForContinue();
            }
        }

        /// <summary>
        /// Handles a list pick. A real name hides the warning. On import, that name also becomes
        /// SourceListName, and the list's type decides SourceOperationType and the if-exists
        /// choices. Picking RestrictedListName shows the warning instead. On export the pick is not
        /// stored here, because NextButtonClicked_Handler copies it later. Changes are reported and
        /// readiness is rechecked even when nothing is selected.
        /// </summary>
        private void SecondListCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SecondListCB.SelectedItem != null)
            {
                if (RestrictedListName == null || SecondListCB.SelectedItem.ToString() != RestrictedListName)
                {
                    SecondListWarningImage.Visibility = Visibility.Hidden;
                    // Only on import does the picked list define the source; on export the source
                    // type was fixed earlier and is used as OperationType.
                    if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation)
                    {
                        ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName = SecondListCB.SelectedItem.ToString();
                        try
                        {
                            // GetListType asks the dialog for the named list's type. If it throws,
                            // the error is logged and neither the source type nor the choices
                            // change.
                            switch (ProceedureDialog.ProceedureDialogObject.GetListType(SecondListCB.SelectedItem.ToString(), false))
                            {
                                // Document libraries get 'Append unique id' as their third choice,
                                // while lists get 'Try Add'.
                                case OperationTypes.DocumentLibrary:
                                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceOperationType = OperationTypes.DocumentLibrary;
                                    IfExistsCB.ItemsSource = new List<string>() 
                            {
                                "Overwrite",
                                "Skip",
                                "Append unique id"
                            };
                                    // Re-applies the stored action to the new choices. If the
                                    // stored action is not among them, it falls back to the first
                                    // choice, 'Overwrite'.
                                    SetIfExistsAction(ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction);
                                    IfExistsCB_SelectionChanged(IfExistsCB, null);
                                    break;
                                case OperationTypes.List:
                                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceOperationType = OperationTypes.List;
                                    IfExistsCB.ItemsSource = new List<string>() 
                            {
                                "Overwrite",
                                "Skip",
                                "Try Add"
                            };
                                    SetIfExistsAction(ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction);
                                    IfExistsCB_SelectionChanged(IfExistsCB, null);
                                    break;
                            }
                        }
                        catch (Exception error)
                        {
                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tThere is an error while choosing Source Type, exception text: '" + error.Message + "'");
                        }
                    }
                }
                else
                {
                    // The placeholder marks a list not found on the site, so it is flagged, and
                    // CheckIfReadyForContinue keeps Next disabled while it is selected.
                    SecondListWarningImage.Visibility = Visibility.Visible;
                }
            }
            ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
            CheckIfReadyForContinue();
        }

        /// <summary>
        /// Writes the picked action into CurrentInfo and reports it, except while isLoading is set.
        /// This stops refilled choices from replacing the saved action mid-load.
        /// Component_LoadSettings calls this handler again once loading ends.
        /// </summary>
        private void IfExistsCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!isLoading && IfExistsCB.SelectedItem != null)
            {
                IfExistsWarningImage.Visibility = Visibility.Hidden;
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction = IfExistsCB.SelectedItem.ToString();
                ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
            }
        }

        /// <summary>
        /// Selects IfExistsAction in IfExistsCB by exact string match and pushes it through
        /// IfExistsCB_SelectionChanged. ItemsSource must be a List&lt;string&gt;. Example: with
        /// choices Overwrite, Skip, Try Add and the value 'Append unique id', nothing matches, so
        /// index 0, 'Overwrite', is selected.
        /// </summary>
        private void SetIfExistsAction(String IfExistsAction)
        {
            for (int i = 0;i < ((List<string>)IfExistsCB.ItemsSource).Count; i++)
            {
                if (((List<string>)IfExistsCB.ItemsSource)[i] == IfExistsAction)
                {
                    IfExistsCB.SelectedIndex = i;
                    IfExistsCB_SelectionChanged(this, null);
                    return;
                }
            }
            // Fallback when the value is absent from the choices, which includes null.
            IfExistsCB.SelectedIndex = 0;
            IfExistsCB_SelectionChanged(this, null);
        }

        /// <summary>
        /// Copies the checkbox state into CurrentInfo. Component_LoadSettings calls this directly
        /// after setting IsChecked from code, because a code change to IsChecked does not raise
        /// Click.
        /// </summary>
        private void WorkflowSkipCheckBox_Click(object sender, RoutedEventArgs e)
        {
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsWorkflowsShouldBeSkipped = WorkflowSkipCheckBox.IsChecked.Value;
            ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
        }

        /// <summary>
        /// Same pattern as WorkflowSkipCheckBox_Click, applied to the preserve-permissions option.
        /// </summary>
        private void PreservePermissionsCheckBox_Click(object sender, RoutedEventArgs e)
        {
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsPreservePermissions = PreservePermissionsCheckBox.IsChecked.Value;
            ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
        }

        /// <summary>
        /// Fills SecondListCB with the titles from CurrentSecondUserListsNamesList whose type
        /// matches OperationType; Null lets every title through. It then selects the saved name and
        /// calls the selection handler directly. That keeps CurrentInfo and the if-exists choices
        /// in step even when the index did not change and no event is raised.
        /// </summary>
        public void InitSecondListCB()
        {
            ProceedureDialog SP = ProceedureDialog.ProceedureDialogObject;
            var resList = SP.CurrentSecondUserListsNamesList.Where(list =>
                {
                    // Example: with OperationType List, a document library titled 'Docs' is
                    // dropped and a list titled 'Tasks' is kept.
                    if (list.Type == OperationTypes.DocumentLibrary && OperationType == OperationTypes.DocumentLibrary ||
                       list.Type == OperationTypes.List && OperationType == OperationTypes.List ||
                       OperationType == OperationTypes.Null)
                    {
                        return true;
                    }
                    return false;
                }).Select(list => list.Title);
            // Stored as a List<string> because other methods cast ItemsSource back to that type.
            List<string> returnList = resList.ToList();
            SecondListCB.ItemsSource = returnList;
            // Export restores the saved target and import the saved source, each only when that
            // name is among the filtered titles.
            if (!SP.CurrentInfo.IsImportTypeOfOperation && ((List<string>)SecondListCB.ItemsSource).IndexOf(SP.CurrentInfo.TargetListName) >= 0)
            {
                SecondListCB.SelectedIndex = ((List<string>)SecondListCB.ItemsSource).IndexOf(SP.CurrentInfo.TargetListName);
                SecondListCB_SelectionChanged(this, null);
            }
            else if (SP.CurrentInfo.IsImportTypeOfOperation && ((List<string>)SecondListCB.ItemsSource).IndexOf(SP.CurrentInfo.SourceListName) >= 0)
            {
                SecondListCB.SelectedIndex = ((List<string>)SecondListCB.ItemsSource).IndexOf(SP.CurrentInfo.SourceListName);
                SecondListCB_SelectionChanged(this, null);
            }
            else if (SP.CurrentSecondUserListsNamesList.Count > 0)
            {
                // Otherwise the first entry is selected, provided CurrentSecondUserListsNamesList
                // is not empty.
                SecondListCB.SelectedIndex = 0;
                SecondListCB_SelectionChanged(this, null);
            }
        }

        /// <summary>
        /// Refills every control from CurrentInfo. isLoading is set first so handlers fired along
        /// the way do not overwrite IfExistsAction. It is cleared before the final
        /// IfExistsCB_SelectionChanged so the shown action is committed once. Export shows both
        /// radio buttons, with the existing-list grid indented under them. Import hides the radio
        /// buttons and the new-list grid and leaves only the picker.
        /// </summary>
        public void Component_LoadSettings()
        {
            isLoading = true;
            IfExistsWarningImage.Visibility = Visibility.Hidden;
            SecondListWarningImage.Visibility = Visibility.Hidden;
            if (!ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation)
            {
                // On export only lists of the source's kind are offered, because the target takes
                // the source's type.
                OperationType = ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceOperationType;
                ExistingListChoosingGrid.Margin = new Thickness(16, 0, 0, 0);
                ExistingListChoosingGrid.IsEnabled = false;
                ExistingListRB.Visibility = Visibility.Visible;
                NewListCreatingGrid.Visibility = Visibility.Visible;
                NewListRB.Visibility = Visibility.Visible;
            }
            else
            {
                if (!ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated)
                {
                    OperationType = ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetOperationType;
                }
                else
                {
                    // On import into a new destination the filter is Null, so every list on the
                    // site is offered as a source.
                    OperationType = OperationTypes.Null;
                }
                ExistingListChoosingGrid.Margin = new Thickness(0);
                ExistingListChoosingGrid.IsEnabled = true;
                ExistingListRB.Visibility = Visibility.Hidden;
                NewListCreatingGrid.Visibility = Visibility.Hidden;
                NewListRB.Visibility = Visibility.Hidden;
            }
            // Setting Text raises TextChanged, which reports a change only in new-list mode.
            NewListNameTB.Text = ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName;
            InitSecondListCB();
            // Checking a radio button from code may raise no Checked event if it was already
            // checked. Each handler is therefore also called directly so the grids and CurrentInfo
            // are always set.
            if (!ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation)
            {
                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated)
                {
                    NewListRB.IsChecked = true;
                    NewListRB_Checked(this, null);
                }
                else
                {
                    ExistingListRB.IsChecked = true;
                    ExistingListRB_Checked(this, null);
                }
            }
            // Type word for the label; it stays empty when OperationType is Null.
            String ListOrDocumentLibrary = "";
            // Builds the if-exists choices for the filter type, defaulting to 'Overwrite' when no
            // action is saved. With OperationType Null no case matches, and the choices are left
            // as set by the earlier selection handler.
            switch (OperationType)
            {
                case OperationTypes.DocumentLibrary:
                    ListOrDocumentLibrary = "DocumentLibrary";
                    IfExistsCB.ItemsSource = new List<string>() 
                {
                    "Overwrite",
                    "Skip",
                    "Append unique id"
                };
                    SetIfExistsAction(string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction) ? "Overwrite" : ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction);
                    break;
                case OperationTypes.List:
                    ListOrDocumentLibrary = "List";
                    IfExistsCB.ItemsSource = new List<string>() 
                {
                    "Overwrite",
                    "Skip",
                    "Try Add"
                };
                    SetIfExistsAction(string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction) ? "Overwrite" : ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction);
                    break;
            }
            // Example: import from a document library gives the label 'Select a source
            // DocumentLibrary:'.
            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation)
            {
                SecondListLab.Content = "Select a source " + ListOrDocumentLibrary + ":";
            }
            else
            {
                SecondListLab.Content = "Select a target " + ListOrDocumentLibrary + ":";
            }
            // The permissions box stays unchecked until CurrentInfo reports that a value was
            // loaded.
            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsPreservePermissionsLoaded)
            {
                PreservePermissionsCheckBox.IsChecked = ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsPreservePermissions;
            }
            else
            {
                PreservePermissionsCheckBox.IsChecked = false;
            }
            // Pushes the restored checkbox values back into CurrentInfo and reports them.
            PreservePermissionsCheckBox_Click(this, null);
            WorkflowSkipCheckBox.IsChecked = ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsWorkflowsShouldBeSkipped;
            WorkflowSkipCheckBox_Click(this, null);
            // Loading ends before the if-exists handler runs, so this call does write the shown
            // action into CurrentInfo.
            isLoading = false;
            IfExistsCB_SelectionChanged(IfExistsCB, null);
            CheckIfReadyForContinue();
        }

        public void Component_SaveLoadedSettings()
        {

        }

        /// <summary>
        /// Type of the wizard page that follows this one.
        /// </summary>
        public Type GetNextPageType()
        {
            return typeof(ListAssociatesConfiguration);
        }

        /// <summary>
        /// Re-validates restored settings and returns true only when they can be continued with. UI
        /// work goes through Dispatcher.Invoke, so the method can run on a thread other than the UI
        /// thread, while the access check runs on the calling thread. Invoke is synchronous, so
        /// Result, assigned inside the delegates, holds the final verdict when returned.
        /// </summary>
        public bool CheckIfLoadedCorrectly()
        {
            // Blocks CheckIfReadyForContinue and the if-exists write-back during the check.
            isLoading = true;

            bool Result = true;

            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                    new Action(
                                                        delegate()
                                                        {
                                                            
                                                            ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                                                            // Any failure loading the image is logged and shown
                                                            // in a message box, and the check goes on.
                                                            try
                                                            {
                                                                Uri uriImageSource = new Uri("icons\\loading.gif", UriKind.RelativeOrAbsolute);
                                                                Stream imageStreamSource = Application.GetResourceStream(uriImageSource).Stream;
                                                                // pictureBoxLoading is a Windows Forms PictureBox,
                                                                // so it takes a System.Drawing.Bitmap rather than a
                                                                // WPF image.
                                                                pictureBoxLoading.Image = new Bitmap(imageStreamSource);
                                                                pictureBoxLoading.SizeMode = PictureBoxSizeMode.StretchImage;
                                                            }
                                                            catch (Exception imageError)
                                                            {
                                                                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tLoading image 'loading.gif' failed with exception: '" + imageError.Message + "'");
                                                                MessageBox.Show("Error loading image 'loading.gif'. See log file for details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                                            }

                                                            // The status box gets a fresh FlowDocument holding
                                                            // one paragraph that names SecondSiteUrl.
                                                            FlowDocument BindingMessage = new FlowDocument();
                                                            StatusTB.Document = BindingMessage;
                                                            Paragraph MessagePar = new Paragraph();
                                                            MessagePar.Inlines.Add("Connecting to '" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl + "'");
                                                            StatusTB.Document.Blocks.Add(MessagePar);

                                                        }
                                                    ));

            // An empty string means access was granted. Any other value is error text for
            // FailureCase, and the method then returns false.
            string error = ProceedureDialog.ProceedureDialogObject.CheckAccessToServer(false, false);
            if (error == "")
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                    new Action(
                                        delegate()
                                        {
                                            // Same state change as SuccessCase, but without
                                            // reloading settings; the reload happens further down.
                                            isCheckingSPSiteAccessGranted = true;
                                            FileInfoConfigurationStackPanel.IsEnabled = true;
                                            IntroductionTB.Foreground = System.Windows.Media.Brushes.Black;

                                            try
                                            {
                                                Uri uriImageSource = new Uri("icons\\Succeeded.png", UriKind.RelativeOrAbsolute);
                                                Stream imageStreamSource = Application.GetResourceStream(uriImageSource).Stream;
                                                pictureBoxLoading.Image = new Bitmap(imageStreamSource);
                                            }
                                            catch (Exception imageError)
                                            {
                                                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tLoading image 'Succeeded.png' failed with exception: '" + imageError.Message + "'");
                                                MessageBox.Show("Error loading image 'Succeeded.png'. See log file for details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                            }

                                            FlowDocument BindingMessage = new FlowDocument();
                                            StatusTB.Document = BindingMessage;
                                            Paragraph MessagePar = new Paragraph();
                                            MessagePar.Inlines.Add("Successfully connected to '" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl + "'");
                                            StatusTB.Document.Blocks.Add(MessagePar);
                                        }
                                    ));
            }
            else
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(
                        delegate()
                        {
                            FailureCase(error);
                        }
                    ));
                return false;
            }

            // The list that must already exist on the site: the source on import, the target on
            // export.
            string NewBindingListName = ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation ?
                                                        ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName :
                                                        ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName;
            bool isBindingListExistedInLists = false;
            bool isNeedToWorkWithCurrentList = true;
            // Captured before the reload below, which can replace IfExistsAction with the first
            // choice when the saved action is not offered.
            string SavedIfExistsAction = ProceedureDialog.ProceedureDialogObject.CurrentInfo.IfExistsAction;

            // Export into a new list has no existing list to look for, so the existence check is
            // skipped for it.
            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated && 
                !ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation)
            {
                isNeedToWorkWithCurrentList = false;
            }

            // Exact, case-sensitive comparison against every title on the site.
            for (int i = 0;
                 i < ProceedureDialog.ProceedureDialogObject.CurrentSecondUserListsNamesList.Count; i++)
            {
                if (ProceedureDialog.ProceedureDialogObject.CurrentSecondUserListsNamesList[i].Title ==
                    NewBindingListName)
                {
                    isBindingListExistedInLists = true;
                }
            }

            // Reloads the controls from CurrentInfo now that access is confirmed.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(
                        delegate()
                        {
                            isLoading = true;
                            Component_LoadSettings();
                            isLoading = false;
                        }
                    ));

            if (isNeedToWorkWithCurrentList)
            {
                // Example: a saved name 'Archive' that the site lacks is appended to SecondListCB,
                // remembered as RestrictedListName and selected with the warning shown, and the
                // method returns false. An empty name just clears the selection.
                if (string.IsNullOrEmpty(NewBindingListName) || !isBindingListExistedInLists)
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(
                            delegate()
                            {
                                if (string.IsNullOrEmpty(NewBindingListName))
                                {
                                    SecondListCB.SelectedIndex = -1;
                                }
                                else
                                {
                                    // A new list is built because the ComboBox does not watch a
                                    // List<string> for additions; assigning a new instance makes
                                    // it show the added name.
                                    List<string> tempList = new List<string>((List<string>)SecondListCB.ItemsSource);
                                    tempList.Add(NewBindingListName);
                                    RestrictedListName = NewBindingListName;
                                    SecondListCB.ItemsSource = tempList;
                                    SecondListCB.SelectedItem = NewBindingListName;
                                }
                                SecondListWarningImage.Visibility = Visibility.Visible;
                            }
                        ));

                    return false;
                }

            }

            // Final checks on the UI thread. Each failing check clears Result, so several warnings
            // can appear together.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                    new Action(
                                        delegate()
                                        {
                                            // Copies the final selection into CurrentInfo before
                                            // the checks below read it.
                                            NextButtonClicked_Handler();

                                            // Export into a new list needs only a target name. The
                                            // other modes need a non-empty name that is also among
                                            // SecondListCB's items.
                                            if (!ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation && ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated)
                                            {
                                                if (string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName))
                                                {
                                                    Result = false;
                                                }
                                            }
                                            else
                                            {
                                                // Copy of the shown names, used for the membership
                                                // test and, when the name is missing, extended and
                                                // set as the new ItemsSource.
                                                List<string> tempList = new List<string>((List<string>)SecondListCB.ItemsSource);

                                                if ((ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation &&
                                                     string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName))
                                                    || ((!ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation &&
                                                         string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName))))
                                                {
                                                    SecondListCB.SelectedIndex = -1;
                                                    SecondListWarningImage.Visibility = Visibility.Visible;
                                                    CheckIfReadyForContinue();
                                                    Result = false;
                                                }
                                                else if ((ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation &&
                                                     tempList.IndexOf(ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName) < 0)
                                                    || (!ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation &&
                                                        tempList.IndexOf(ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName) < 0))
                                                {
                                                    // The missing name is appended and selected as the
                                                    // last item so the user sees which saved list was
                                                    // not found.
                                                    if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation)
                                                        tempList.Add(ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName);
                                                    else
                                                        tempList.Add(ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName);
                                                    SecondListCB.ItemsSource = tempList;
                                                    SecondListCB.SelectedIndex = tempList.Count - 1;
                                                    SecondListWarningImage.Visibility = Visibility.Visible;
                                                    CheckIfReadyForContinue();
                                                    Result = false;
                                                }
                                            }

                                            // Covers the case where the reload dropped the saved
                                            // action, for example 'Try Add' once the list turned
                                            // out to be a document library and only 'Append unique
                                            // id' was offered. The saved value is then added back,
                                            // selected and flagged, and Next is disabled.
                                            if (!string.IsNullOrEmpty(SavedIfExistsAction) &&
                                                (string)IfExistsCB.SelectedItem != SavedIfExistsAction)
                                            {
                                                ((List<string>)IfExistsCB.ItemsSource).Add(SavedIfExistsAction);
                                                IfExistsCB.SelectedItem = SavedIfExistsAction;
                                                IfExistsWarningImage.Visibility = Visibility.Visible;
                                                ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                                                Result = false;
                                            }

                                            // Same name rules as CheckIfReadyForContinue: an empty
                                            // name, or one equal to an existing list title, fails.
                                            if (!ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation && 
                                                ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated)
                                            {
                                                if (string.IsNullOrEmpty(NewListNameTB.Text))
                                                {
                                                    ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                                                    Result = false;
                                                }
                                                try
                                                {
                                                    for (int i = 0; i < ProceedureDialog.ProceedureDialogObject.CurrentSecondUserListsNamesList.Count; i++)
                                                    {
                                                        if (ProceedureDialog.ProceedureDialogObject.CurrentSecondUserListsNamesList[i].Title == NewListNameTB.Text)
                                                        {
                                                            ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                                                            Result = false;
                                                            break;
                                                        }
                                                    }
                                                }
                                                catch
                                                {
                                                    
                                                }
                                            }


                                        }
                                    ));

            isLoading = false;

            return Result;
        }

        /// <summary>
        /// Called when the page opens. It locks Next and the options panel, clears the placeholder,
        /// and starts the access-check thread. At this point CheckIfReadyForContinue can at most
        /// disable Next, because access is not yet granted.
        /// </summary>
        public void Component_Initialize()
        {
            isCheckingSPSiteAccessGranted = false;
            ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
            RestrictedListName = null;
            isLoadingShouldBeLaunched = true;
            FileInfoConfigurationStackPanel.IsEnabled = false;
            IntroductionTB.Foreground = System.Windows.Media.Brushes.Gray;
            t = new Thread(new ThreadStart(this.CheckSPSiteAccess));
            t.Name = "Access To Server Checking Thread";
            t.Start();
            CheckIfReadyForContinue();
        }

        public String KeyText
        {
            get
            {
                return "Choose List or Document Library";
            }
        }

        public String SummaryText
        {
            get
            {
                return "Specify list or document library and operation options.";
            }
        }

        public Boolean isShouldBeHidedWhileCriticalReport
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Export into a new list: the one mode that needs no list selected in the combo box.
        /// </summary>
        private bool IsExportIntoNewList
        {
            get
            {
                return !ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation && ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated;
            }
        }

        /// <summary>
        /// Copies the final target name and type into CurrentInfo on export, and the target type
        /// on import into a new list. It returns false
        /// without changes when nothing is selected in the combo box, except in "create new" mode on export.
        /// </summary>
        public bool NextButtonClicked_Handler()
        {
            // With nothing selected, only export into a new list can proceed, because it takes its
            // name from NewListNameTB.
            if (SecondListCB.SelectedItem == null && !IsExportIntoNewList)
            {
                return false;
            }
            InfoForShare IfShare = ProceedureDialog.ProceedureDialogObject.CurrentInfo;
            if (!IfShare.IsImportTypeOfOperation)
            {
                // Example: export into a new list named 'Tasks2' stores 'Tasks2' as TargetListName
                // and the source's type as TargetOperationType.
                IfShare.TargetListName = IfShare.IsNewDestinationListShouldBeCreated ?
                                                                        NewListNameTB.Text :
                                                                        SecondListCB.SelectedItem.ToString();
                IfShare.TargetOperationType = IfShare.SourceOperationType;
            }
            else if (IfShare.IsNewDestinationListShouldBeCreated)
            {
                // A new destination on import takes the source's type. Import into an existing
                // list writes nothing here, because SecondListCB_SelectionChanged already stored
                // the source.
                IfShare.TargetOperationType = IfShare.SourceOperationType;
            }
            return true;
        }

        /// <summary>
        /// Decides whether Next is enabled. It does nothing while the page is detached, while the
        /// check runs, or during a load. With no selected list, outside "create new" mode on export, it
        /// leaves the button as it was, and Component_Initialize disabled it at the start.
        /// </summary>
        public void CheckIfReadyForContinue()
        {
            // A detached page does not touch the dialog's buttons.
            if (this.Parent != null)
            {
                if (!isCheckingSPSiteAccess && !isLoading)
                {
                    if (SecondListCB.SelectedItem != null || IsExportIntoNewList)
                    {
                        // Next stays disabled until an access check succeeds.
                        if (!isCheckingSPSiteAccessGranted)
                        {
                            ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                        }
                        else
                        {
                            // A placeholder name from CheckIfLoadedCorrectly can be displayed but
                            // never continued with, unless a new list is created instead.
                            if (RestrictedListName != null && !IsExportIntoNewList && SecondListCB.SelectedItem.ToString() == RestrictedListName)
                            {
                                ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                            }
                            else if (!ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation && ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated)
                            {
                                // In new-list mode on export, the typed name must be non-empty and
                                // must not equal any existing title (case-sensitive). Example:
                                // with titles 'Tasks' and 'Docs', typing 'Tasks' disables Next and
                                // 'Tasks2' enables it.
                                if (string.IsNullOrEmpty(NewListNameTB.Text))
                                {
                                    ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                                }
                                else
                                {
                                    bool isNameAlreadyUsed = false;
                                    try
                                    {
                                        for (int i = 0; i < ProceedureDialog.ProceedureDialogObject.CurrentSecondUserListsNamesList.Count; i++)
                                        {
                                            if (ProceedureDialog.ProceedureDialogObject.CurrentSecondUserListsNamesList[i].Title == NewListNameTB.Text)
                                            {
                                                ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                                                isNameAlreadyUsed = true;
                                                break;
                                            }
                                        }
                                    }
                                    catch
                                    {

                                    }
                                    if (!isNameAlreadyUsed)
                                    {
                                        ProceedureDialog.ProceedureDialogObject.MakeNextButEnabled();
                                    }
                                }
                            }
                            else
                            {
                                // Any other real, selected list is enough to continue.
                                ProceedureDialog.ProceedureDialogObject.MakeNextButEnabled();
                            }
                        }
                    }
                }
            }
        }

        #region Other

        /// <summary>
        /// Parameterless delegate used to hand method groups to Dispatcher.Invoke.
        /// </summary>
        private delegate void SimpleDelegate();

        /// <summary>
        /// Body of thread t. CheckAccessToServer runs on this thread so the UI thread is not
        /// blocked during the call, while each UI update is marshalled to the dispatcher. The
        /// outcome goes to SuccessCase or FailureCase, and the thread then aborts itself.
        /// </summary>
        private void CheckSPSiteAccess()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                    new SimpleDelegate(
                                                        ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled));
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                    new Action(
                                                        delegate()
                                                        {
                                                            ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                                                            try
                                                            {
                                                                Uri uriImageSource = new Uri("icons\\loading.gif", UriKind.RelativeOrAbsolute);
                                                                Stream imageStreamSource = Application.GetResourceStream(uriImageSource).Stream;
                                                                pictureBoxLoading.Image = new Bitmap(imageStreamSource);
                                                                pictureBoxLoading.SizeMode = PictureBoxSizeMode.StretchImage;
                                                            }
                                                            catch (Exception imageError)
                                                            {
                                                                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tLoading image 'loading.gif' failed with exception: '" + imageError.Message + "'");
                                                                MessageBox.Show("Error loading image 'loading.gif'. See log file for details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                                            }

                                                            FlowDocument BindingMessage = new FlowDocument();
                                                            StatusTB.Document = BindingMessage;
                                                            Paragraph MessagePar = new Paragraph();
                                                            MessagePar.Inlines.Add("Connecting to '" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl + "'");
                                                            StatusTB.Document.Blocks.Add(MessagePar);

                                                        }
                                                    ));

            // An empty string means success, as in CheckIfLoadedCorrectly.
            string error = ProceedureDialog.ProceedureDialogObject.CheckAccessToServer(false, false);
            if (error == "")
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new SimpleDelegate(
                        SuccessCase
                    ));
            }
            else
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(
                        delegate()
                        {
                            FailureCase(error);
                        }
                    ));
            }
            // Ends the worker by raising a thread abort on itself once the outcome has been handed
            // to the UI thread.
            Thread.CurrentThread.Abort();
        }

        /// <summary>
        /// UI-thread end of a successful check. It grants access and unlocks the options, and
        /// reloads settings when Component_Initialize asked for it. It then shows the success icon
        /// and message, and finally lets CheckIfReadyForContinue enable Next.
        /// </summary>
        private void SuccessCase()
        {
            isCheckingSPSiteAccessGranted = true;
            ProceedureDialog.ProceedureDialogObject.MakeBackButEnabled();
            IntroductionTB.Foreground = System.Windows.Media.Brushes.Black;
            FileInfoConfigurationStackPanel.IsEnabled = true;
            // The reload has to follow the unlock, so the controls it fills are enabled and the
            // lists are known.
            if (isLoadingShouldBeLaunched)
            {
                Component_LoadSettings();
            }

            try
            {
                Uri uriImageSource = new Uri("icons\\Succeeded.png", UriKind.RelativeOrAbsolute);
                Stream imageStreamSource = Application.GetResourceStream(uriImageSource).Stream;
                pictureBoxLoading.Image = new Bitmap(imageStreamSource);
            }
            catch (Exception error)
            {
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tLoading image 'Succeeded.png' failed with exception: '" + error.Message + "'");
                MessageBox.Show("Error loading image 'Succeeded.png'. See log file for details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            FlowDocument BindingMessage = new FlowDocument();
            StatusTB.Document = BindingMessage;
            Paragraph MessagePar = new Paragraph();
            MessagePar.Inlines.Add("Successfully connected to '" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl + "'");
            StatusTB.Document.Blocks.Add(MessagePar);

            // Runs last, after isCheckingSPSiteAccessGranted is true, so Next can now be enabled.
            CheckIfReadyForContinue();
        }

        /// <summary>
        /// UI-thread end of a failed check. It revokes access, locks the options, enables Back so
        /// the user can leave the page, and shows the failure icon with a message chosen from the
        /// error text.
        /// </summary>
        private void FailureCase(String error)
        {
            isCheckingSPSiteAccessGranted = false;
            FileInfoConfigurationStackPanel.IsEnabled = false;
            IntroductionTB.Foreground = System.Windows.Media.Brushes.Gray;
            ProceedureDialog.ProceedureDialogObject.MakeBackButEnabled();

            try
            {
                Uri uriImageSource = new Uri("icons\\Failed.png", UriKind.RelativeOrAbsolute);
                Stream imageStreamSource = Application.GetResourceStream(uriImageSource).Stream;
                pictureBoxLoading.Image = new Bitmap(imageStreamSource);
            }
            catch (Exception error1)
            {
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tLoading image 'Failed.png' failed with exception: '" + error1.Message + "'");
                MessageBox.Show("Error loading image 'Failed.png'. See log file for details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Two exact error strings and one substring for HTTP 401 get their own texts. Any
            // other error gets a generic message with a link to the log.
            if (error == "User cannot be found.")
            {
                FlowDocument ErrorMessage = new FlowDocument();
                StatusTB.Document = ErrorMessage;
                Paragraph MessagePar = new Paragraph();
                MessagePar.Inlines.Add("User cannot be found. Please check username and password and try again.");
                StatusTB.Document.Blocks.Add(MessagePar);
            }
            else
                if (error == "Invalid Password")
                {
                    FlowDocument ErrorMessage = new FlowDocument();
                    StatusTB.Document = ErrorMessage;
                    Paragraph MessagePar = new Paragraph();
                    MessagePar.Inlines.Add("Invalid password. Please check username and password and try again.");
                    StatusTB.Document.Blocks.Add(MessagePar);
                }
                else
                    if (error.Contains("The remote server returned an error: (401) Unauthorized."))
                    {
                        FlowDocument ErrorMessage = new FlowDocument();
                        StatusTB.Document = ErrorMessage;
                        Paragraph MessagePar = new Paragraph();
                        MessagePar.Inlines.Add("Invalid username or password. Please try again.");
                        StatusTB.Document.Blocks.Add(MessagePar);
                    }
                    else
                    {
                        FlowDocument ErrorMessage = new FlowDocument();
                        StatusTB.Document = ErrorMessage;
                        Paragraph MessagePar = new Paragraph();
                        MessagePar.Inlines.Add("Error connecting to '" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl + "'. See log file for details.");
                        Hyperlink OpenLogHyperlink = new Hyperlink();
                        OpenLogHyperlink.Inlines.Add("View log File");
                        // The handler below never reads this URI. It opens ProgrammName.log from a
                        // ProgrammName folder under the roaming application-data folder in
                        // Notepad.
                        OpenLogHyperlink.NavigateUri = new Uri("http://www.google.com");
                        OpenLogHyperlink.RequestNavigate += new RequestNavigateEventHandler(delegate(object sender, RequestNavigateEventArgs e)
                        {
                            Process.Start("notepad.exe", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + ProgrammInfo.ProgrammName + "\\" + ProgrammInfo.ProgrammName + ".log");
                        });
                        MessagePar.Inlines.Add(OpenLogHyperlink);
                        StatusTB.Document.Blocks.Add(MessagePar);
                    }
        }

        #endregion
    }
}
