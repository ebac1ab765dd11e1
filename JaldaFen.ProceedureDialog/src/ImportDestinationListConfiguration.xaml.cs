/*
 * Lets the user pick the import destination: either a new list named in NewListNameTB, or an
 * existing list chosen in ExistingListNameCB, whose items are the titles from
 * CurrentFirstUserListsNamesList. Handlers write the mode and TargetOperationType into the shared
 * CurrentInfo, collapse the dependent pages, report a critical change and then recheck readiness.
 * Next is enabled only for a non-empty new name that matches no existing title, or for an existing
 * selection that is not RestrictedListName. CheckIfLoadedCorrectly checks the saved settings from
 * any thread, doing the UI work through Dispatcher.Invoke. A saved name that is not found is added
 * to the combo box and marked restricted. TargetListName itself is written only by
 * NextButtonClicked_Handler.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Linq;

namespace JaldaFen.ProceedureDialog
{
    /// <summary>
    /// Interaction logic for ImportDestinationListConfiguration.xaml
    /// </summary>
    public partial class ImportDestinationListConfiguration : UserControl, IProceedureInitializableComponent, IConfigurationComponent 
    {
        bool isLoading = false;

        /// <summary>
        /// Set only by CheckIfLoadedCorrectly to a saved target name that matches no existing list.
        /// While that name is selected, the warning image shows and Next stays disabled.
        /// Component_Initialize resets it to null.
        /// </summary>
        string RestrictedListName = null;//нельзя выбрать когда-либо уже выбранный этим диалогом список.

        public ImportDestinationListConfiguration()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ItemsSource is built as a List&lt;string&gt;, and later code casts it back to that type.
        /// The saved TargetListName is selected if present, otherwise the first item. For example,
        /// titles ["A","B"] with target "B" select index 1, and target "C" selects index 0. An
        /// empty list leaves the selection untouched.
        /// </summary>
        public void SetTargetListOfLists()
        {
            ProceedureDialog pr = ProceedureDialog.ProceedureDialogObject;
            ExistingListNameCB.ItemsSource =
                pr.CurrentFirstUserListsNamesList
                    .Select(list => list.Title).ToList();
            if (((List<string>)ExistingListNameCB.ItemsSource).IndexOf(pr.CurrentInfo.TargetListName) >= 0)
            {
                ExistingListNameCB.SelectedIndex =
                    ((List<string>)ExistingListNameCB.ItemsSource).IndexOf(pr.CurrentInfo.TargetListName);
            }
            else if (((List<string>)ExistingListNameCB.ItemsSource).Count > 0)
            {
                ExistingListNameCB.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// The null guards let the handler run even when the grids or the dialog object are not yet
        /// set.
        /// </summary>
        void NewListRB_Checked(object sender, RoutedEventArgs e)
        {
            if (ExistingListChoosingGrid != null && NewListCreatingGrid != null)
            {
                NewListCreatingGrid.IsEnabled = true;
                ExistingListChoosingGrid.IsEnabled = false;
            }
            if (ProceedureDialog.ProceedureDialogObject != null)
            {
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated = true;
                ReportCriticalChanges();
                ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
            }
            CheckIfReadyForContinue();
        }
        void ExistingListRB_Checked(object sender, RoutedEventArgs e)
        {
            if (ExistingListChoosingGrid != null && NewListCreatingGrid != null)
            {
                NewListCreatingGrid.IsEnabled = false;
                ExistingListChoosingGrid.IsEnabled = true;
            }
            if (ProceedureDialog.ProceedureDialogObject != null)
            {
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated = false;
                // The selection did not change, so its handler is called to set the target type again.
                ExistingListNameCB_SelectionChanged(this, null);
                ReportCriticalChanges();
                ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
            }
            CheckIfReadyForContinue();
        }

        /// <summary>
        /// Edits matter only in new-list mode; the text is copied into TargetListName only when
        /// Next is handled.
        /// </summary>
        private void NewListNameTB_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated)
            {
                ReportCriticalChanges();
                ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
                CheckIfReadyForContinue();
            }
        }
        /// <summary>
        /// Also called directly with null args. The list type is looked up by name, and
        /// TargetOperationType changes only for DocumentLibrary or List; any other result keeps the
        /// previous value. Selecting the restricted name shows the warning and reports no critical
        /// change. Readiness is rechecked in existing mode even with no selection.
        /// </summary>
        private void ExistingListNameCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated)
            {
                if (ExistingListNameCB.SelectedItem != null)
                {
                    if (RestrictedListName == null || ExistingListNameCB.SelectedItem.ToString() != RestrictedListName)
                    {
                        if (
                           ProceedureDialog.ProceedureDialogObject.GetListType(ExistingListNameCB.SelectedItem.ToString(), true)
                           == OperationTypes.DocumentLibrary)
                        {
                            ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetOperationType = OperationTypes.DocumentLibrary;
                        }
                        else if (ProceedureDialog.ProceedureDialogObject.GetListType(ExistingListNameCB.SelectedItem.ToString(), true)
                            == OperationTypes.List)
                        {
                            ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetOperationType = OperationTypes.List;
                        }
                        ExistingListNameWarningImage.Visibility = Visibility.Hidden;
                        ReportCriticalChanges();
                        ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
                    }
                    else
                    {
                        ExistingListNameWarningImage.Visibility = Visibility.Visible;
                    }
                }
                CheckIfReadyForContinue();
            }
        }





        /// <summary>
        /// A destination change collapses these four pages rather than every deeper page.
        /// </summary>
        void ReportCriticalChanges()
        {
            ProceedureDialog.ProceedureDialogObject.MakeCollapsedComponent(typeof(ProceedureSourceFileInfoConfiguration));
            ProceedureDialog.ProceedureDialogObject.MakeCollapsedComponent(typeof(ProceedureDestinationFileInfoConfiguration));
            ProceedureDialog.ProceedureDialogObject.MakeCollapsedComponent(typeof(ListAssociatesConfiguration));
            ProceedureDialog.ProceedureDialogObject.MakeCollapsedComponent(typeof(ProceedureSecondListConfiguration));
        }



        /// <summary>
        /// The text box gets the saved name in both modes. The combo box is filled before a radio
        /// handler is replayed, so the existing-list handler already sees a selection.
        /// </summary>
        public void Component_LoadSettings()
        {
            ExistingListNameWarningImage.Visibility = Visibility.Hidden;
            NewListNameTB.Text = ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName;
            SetTargetListOfLists();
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

        /// <summary>
        /// Nothing is buffered here; handlers and NextButtonClicked_Handler write CurrentInfo
        /// directly.
        /// </summary>
        public void Component_SaveLoadedSettings(){}
        public Type GetNextPageType()
        {
            return typeof(ImportSourceTypeConfiguration);
        }
        /// <summary>
        /// Runs the full initialization on the UI thread, then validates the result in this order:
        /// the saved name must exist in existing mode, a selection must be present, and a new name
        /// must not duplicate an existing title. Only then is the name committed through
        /// NextButtonClicked_Handler. Any failed check returns false.
        /// </summary>
        public bool CheckIfLoadedCorrectly()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                isLoading = true;
                Component_Initialize();
                isLoading = false;
            }));
                // The scan does not stop at the first match; find only records whether some title
                // equals the saved name exactly.
                bool find = false;
                for (int i = 0; i < ProceedureDialog.ProceedureDialogObject.CurrentFirstUserListsNamesList.Count; i++)
                {
                    if (ProceedureDialog.ProceedureDialogObject.CurrentFirstUserListsNamesList[i].Title ==
                        ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName)
                    {
                        find = true;
                    }
                }
                if (!ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated)
                {
                    if (string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName) || !find)
                    {
                        // For example, saved "Old" with titles ["A","B"] gives items
                        // ["A","B","Old"], with "Old" restricted and selected and the warning
                        // visible. The result is false, so the user must pick again.
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => 
                        {
                            if (string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName))
                                ExistingListNameCB.SelectedIndex = -1;
                            else
                            {
                                // The replacement source stays a List<string>, so the casts in
                                // SetTargetListOfLists and here remain valid.
                                var tmpList =
                                    new List<string>((List<string>)ExistingListNameCB.ItemsSource);
                                tmpList.Add(ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName);
                                RestrictedListName = ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName;
                                ExistingListNameCB.ItemsSource = tmpList;
                                ExistingListNameCB.SelectedItem = ProceedureDialog.ProceedureDialogObject.CurrentInfo.TargetListName;
                            }
                            ExistingListNameWarningImage.Visibility = Visibility.Visible;
                        }));
                        return false;
                    }
                }
                // Invoke is synchronous, so Result set inside the lambda can be read right after
                // the call.
                bool Result = true;
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (!ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated &&
                        ExistingListNameCB.SelectedItem == null)
                    {
                        Result = false;
                    }
                }));
                if (!Result)
                {
                    return false;
                }
                if (!ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated)
                {
                    if (!find)
                    {
                        return false;
                    }
                }
                else
                {
                    // A new name equal to an existing title fails and disables Next. An exception
                    // during the scan is swallowed, and Result keeps whatever value it had.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        try
                        {
                            for (int i = 0; i < ProceedureDialog.ProceedureDialogObject.CurrentFirstUserListsNamesList.Count; i++)
                            {
                                if (ProceedureDialog.ProceedureDialogObject.CurrentFirstUserListsNamesList[i].Title ==
                                    NewListNameTB.Text)
                                {
                                    ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                                    Result = false;
                                }
                            }
                        }
                        catch { }
                    }));
                    if (!Result)
                    {
                        return false;
                    }
                }
                // Commits TargetListName on the UI thread, because it reads the controls.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    NextButtonClicked_Handler();
                }));
                return true;
        }
        /// <summary>
        /// RestrictedListName is cleared before loading, and SetTargetListOfLists rebuilds the
        /// items from the real titles, so any restricted entry added earlier disappears.
        /// </summary>
        public void Component_Initialize()
        {
            ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
            RestrictedListName = null;
            Component_LoadSettings();
            CheckIfReadyForContinue();
        }
        public string KeyText
        {
            get { return "Choose Destination"; }
        }
        public string SummaryText
        {
            get { return "Specify destination list or document library."; }
        }
        public bool isShouldBeHidedWhileCriticalReport
        {
            get { return false; }
        }



        /// <summary>
        /// In existing-list mode this needs a selected item; CheckIfReadyForContinue keeps Next
        /// disabled while there is none.
        /// </summary>
        public bool NextButtonClicked_Handler()
        {
            var info = ProceedureDialog.ProceedureDialogObject.CurrentInfo;
            info.TargetListName = info.IsNewDestinationListShouldBeCreated
                                    ? NewListNameTB.Text
                                    : ExistingListNameCB.SelectedItem.ToString();
            return true;
        }

        /// <summary>
        /// Checks run in order: restricted selection, then a missing name or selection, then a
        /// duplicate new name. Comparison is exact string equality, so "Tasks" blocks "Tasks" but
        /// not "tasks".
        /// </summary>
        public void CheckIfReadyForContinue()
        {
            if (this.Parent != null)
            {
                // In existing-list mode this assumes a selection exists whenever RestrictedListName
                // is set. CheckIfLoadedCorrectly selects that very name when it sets it.
                if (RestrictedListName != null && !ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated && ExistingListNameCB.SelectedItem.ToString() == RestrictedListName)
                {
                    ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                }
                else if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated &&
                    string.IsNullOrEmpty(NewListNameTB.Text)
                    ||
                    !ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated && ExistingListNameCB.SelectedItem == null)
                {
                    ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                }
                else
                {
                    if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsNewDestinationListShouldBeCreated)
                    {
                        // An exception while scanning titles is swallowed, and control falls
                        // through to enabling Next.
                        try
                        {
                            for (int i = 0; i < ProceedureDialog.ProceedureDialogObject.CurrentFirstUserListsNamesList.Count; i++)
                            {
                                if (ProceedureDialog.ProceedureDialogObject.CurrentFirstUserListsNamesList[i].Title == NewListNameTB.Text)
                                {
                                    ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                                    return;
                                }
                            }
                        }
                        catch { }
                    }

                    ProceedureDialog.ProceedureDialogObject.MakeNextButEnabled();   
                }
            }
        }
    }
}
