/*
 * Implements the wizard page where the user picks the source list for an export. The combo is
 * filled with titles from the shared ProceedureDialog's CurrentFirstUserListsNamesList, and the
 * chosen title and its operation type are written into CurrentInfo. Component_SaveLoadedSettings
 * stores the saved name in LoadedListName so Component_LoadSettings can reselect it after the
 * combo is rebuilt. CheckIfLoadedCorrectly checks a saved name against the available titles; an
 * unknown name is added to the combo as RestrictedListName, which shows the warning image and
 * disables Next while it is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace JaldaFen.ProceedureDialog
{
    #region ExportSourceListConfiguration [partial]
    /// <summary>
    /// Interaction logic for ExportSourceListConfiguration.xaml
    /// </summary>
    public partial class ExportSourceListConfiguration : UserControl, IProceedureInitializableComponent, IConfigurationComponent
    {
        #region ExportSourceListConfiguration constructor
        public ExportSourceListConfiguration()
        {
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// Rebuilds the combo from the dialog's list titles and preselects the title equal to
        /// CurrentInfo.SourceListName. For example, titles ["A","B"] with saved name "B" select
        /// index 1. With no match, the first title is selected. With an empty list, the selection
        /// is left unchanged.
        /// </summary>
        public void SetSourceListOfLists()
        {
            ProceedureDialog proceedureDialog = ProceedureDialog.ProceedureDialogObject;

            // A fresh List<string> of titles is bound here; CheckIfLoadedCorrectly relies on
            // ItemsSource being exactly this type when it casts and copies it.
            ListNameCB.ItemsSource = proceedureDialog.CurrentFirstUserListsNamesList.Select(list => list.Title).ToList();
            if (proceedureDialog.CurrentFirstUserListsNamesList.Count > 0)
            {


                for (int i = 0; i < proceedureDialog.CurrentFirstUserListsNamesList.Count; i++)
                {
                    if (proceedureDialog.CurrentFirstUserListsNamesList[i].Title == proceedureDialog.CurrentInfo.SourceListName)
                    {
                        ListNameCB.SelectedIndex = i;
                        // Returning stops at the first matching title, so a duplicate title later
                        // in the list is never selected.
                        return;
                    }
                }

                ListNameCB.SelectedIndex = 0;
            }
        }

        #region ListNameCB_SelectionChanged
        /// <summary>
        /// LoadedListName holds a name saved by Component_SaveLoadedSettings until a load consumes
        /// it. isLoading stops selection changes from overwriting CurrentInfo.SourceListName.
        /// RestrictedListName is a saved name that is missing from the dialog's lists.
        /// </summary>
        string LoadedListName = null;
        bool isLoading = false;
        string RestrictedListName = null;
        /// <summary>
        /// ListNameCB_SelectionChanged handler
        /// </summary>
        private void ListNameCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ListNameCB.SelectedItem != null)
            {
                // Picking any real title clears the warning and records the choice. Picking the
                // restricted placeholder only shows the warning.
                if (RestrictedListName == null || ListNameCB.SelectedItem.ToString() != RestrictedListName)
                {
                    ListNameWarningImage.Visibility = Visibility.Hidden;

                    // During CheckIfLoadedCorrectly's reload, the saved name in CurrentInfo must
                    // survive even though the combo selection changes.
                    if (!isLoading)
                    {
                        ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName = ListNameCB.SelectedItem.ToString();
                    }

                    #region Choosing correct SourceOperationType
                    try
                    {
                        // Only DocumentLibrary and List update SourceOperationType; any other
                        // result leaves the previous value in place. A failure is logged and does
                        // not stop the change report below.
                        switch (ProceedureDialog.ProceedureDialogObject.GetListType(ListNameCB.SelectedItem.ToString(), true))
                        {
                            case OperationTypes.DocumentLibrary:
                                ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceOperationType = OperationTypes.DocumentLibrary;
                                break;

                            case OperationTypes.List:
                                ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceOperationType = OperationTypes.List;
                                break;
                        }
                    }
                    catch (Exception exception)
                    {
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\tThere is an error while choosing SourceTypeType, exception text: '" + exception.Message + "'");
                    }
                    #endregion

                    // Notifies the dialog that the source changed, even when isLoading kept
                    // SourceListName unchanged.
                    ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);

                }
                else
                {
                    ListNameWarningImage.Visibility = Visibility.Visible;
                }
            }

            // Runs for every call, including a null selection, so the Next button always reflects
            // the current combo state.
            CheckIfReadyForContinue();
        }
        #endregion

        #region Component_LoadSettings [from interface]
        /// <summary>
        /// Component_LoadSettings interface implementation [from IProceedureComponent] method
        /// </summary>
        public void Component_LoadSettings()
        {
            ListNameWarningImage.Visibility = Visibility.Hidden;

            // The combo must be rebuilt before LoadedListName can be selected from it.
            SetSourceListOfLists();
            if (LoadedListName != null)
            {
                ListNameCB.SelectedItem = LoadedListName;
                // The handler is invoked directly with null event args, so the saved selection is
                // applied even if setting SelectedItem raised no change. LoadedListName is then
                // cleared so later loads fall back to CurrentInfo.
                ListNameCB_SelectionChanged(ListNameCB, null);
                LoadedListName = null;
            }
        }
        #endregion

        #region Component_SaveLoadedSettings [from interface]
        /// <summary>
        /// Component_SaveLoadedSettings interface implementation [from IProceedureComponent] method
        /// </summary>
        public void Component_SaveLoadedSettings()
        {
            // Only stores the current name; nothing changes on screen until Component_LoadSettings
            // or CheckIfLoadedCorrectly uses it.
            LoadedListName = ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName;
        }
        #endregion

        #region GetNextPageType [from interface]
        /// <summary>
        /// GetNextPageType interface implementation [from IProceedureComponent] method
        /// </summary>
        public Type GetNextPageType()
        {
            // File and list destinations continue to different pages; any other container type
            // returns null.
            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType == DataTypes.File)
            {
                return typeof(ProceedureDestinationFileInfoConfiguration);
            }
            else if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType == DataTypes.List)
            {
                return typeof(SecondListAuthorizationInfoConfiguration);
            }

            return null;
        }
        #endregion

        #region CheckIfLoadedCorrectly [from interface]
        /// <summary>
        /// CheckIfLoadedCorrectly interface implementation [from IProceedureComponent] method
        /// </summary>
        public bool CheckIfLoadedCorrectly()
        {
            // The saved name counts as valid only if some list title equals it exactly.
            bool isCorrect = false;
            for (int i = 0; i < ProceedureDialog.ProceedureDialogObject.CurrentFirstUserListsNamesList.Count; i++)
            {
                if (ProceedureDialog.ProceedureDialogObject.CurrentFirstUserListsNamesList[i].Title == ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName)
                {
                    isCorrect = true;
                }
            }

            if (string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName) || isCorrect == false)
            {
                // Dispatcher.Invoke runs synchronously on the UI thread, so the combo is fully set
                // up before false is returned.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    isLoading = true;

                    // Component_Initialize clears RestrictedListName and reloads the combo;
                    // isLoading is already set so this reload cannot overwrite SourceListName.
                    this.Component_Initialize();
                    if (string.IsNullOrEmpty(ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName))
                    {
                        // An empty saved name leaves nothing selected, so CheckIfReadyForContinue
                        // sees a null selection and disables Next.
                        ListNameCB.SelectedIndex = -1;
                    }
                    else
                    {
                        // The combo is bound to a List<string> of titles; copying it lets the
                        // missing saved name be appended without changing the dialog's own list of
                        // lists.
                        List<string> CurrentSourceListNames = new List<string>((List<string>)ListNameCB.ItemsSource);
                        CurrentSourceListNames.Add(ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName);
                        // For example, titles ["A","B"] with saved name "C" give items
                        // ["A","B","C"]; "C" becomes restricted, so selecting it shows the warning
                        // instead of being accepted.
                        RestrictedListName = ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName;
                        ListNameCB.ItemsSource = CurrentSourceListNames;
                        ListNameCB.SelectedItem = ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName;
                    }

                    // The warning stays visible in both failure cases until the user picks a real
                    // title.
                    ListNameWarningImage.Visibility = Visibility.Visible;

                    // Cleared only after all selection changes above, so later user choices are
                    // saved again.
                    isLoading = false;
                }));
                return false;
            }

            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                // Valid saved name: the combo is rebuilt and the name is reapplied through the
                // selection handler, as in Component_LoadSettings.
                SetSourceListOfLists();
                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName != null)
                {
                    ListNameCB.SelectedItem = LoadedListName;
                    ListNameCB_SelectionChanged(ListNameCB, null);
                }
                LoadedListName = null;

                // NextButtonClicked_Handler always returns true here, and its result is not used.
                NextButtonClicked_Handler();
            }));
            return true;
        }
        #endregion
        #region Component_Initialize [from interface]
        /// <summary>
        /// Component_Initialize interface implementation [from IProceedureComponent] method
        /// </summary>
        public void Component_Initialize()
        {
            #region Setting localy used variables
            // Next starts disabled; CheckIfReadyForContinue at the end enables it if a usable
            // title ends up selected.
            ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();

            #endregion

            // Clearing this first means a placeholder from an earlier failed load no longer blocks
            // selections.
            RestrictedListName = null;

            Component_LoadSettings();

            CheckIfReadyForContinue();
        }
        #endregion

        #region KeyText [from interface]
        /// <summary>
        /// KeyText interface implementation [from IProceedureComponent] property
        /// </summary>
        public string KeyText { get { return "Choose Source"; } }
        #endregion
        #region SummaryText [from interface]
        /// <summary>
        /// SummaryText interface implementation [from IProceedureComponent] property
        /// </summary>
        public string SummaryText { get { return "Specify data source."; } }
        #endregion
        #region isShouldBeHidedWhileCriticalReport [from interface]
        /// <summary>
        /// isShouldBeHidedWhileCriticalReport interface implementation [from IProceedureComponent] property
        /// </summary>
        public bool isShouldBeHidedWhileCriticalReport { get { return false; } }
        #endregion


        #region NextButtonClicked_Handler [from interface]
        /// <summary>
        /// NextButtonClicked_Handler interface implementation [from IConfigurationComponent] method
        /// </summary>
        public bool NextButtonClicked_Handler()
        {
            // The page has no checks of its own on Next; readiness is handled entirely by
            // CheckIfReadyForContinue.
            return true;
        }
        #endregion

        #region CheckIfReadyForContinue
        public void CheckIfReadyForContinue()
        {
            // Does nothing until the control has a parent, so calls made before the page is placed
            // leave the Next button alone.
            if (this.Parent != null)
            {
                // Selecting the unknown saved name, or having no selection, keeps Next disabled;
                // any other selection enables it.
                if (RestrictedListName != null && ListNameCB.SelectedItem != null && ListNameCB.SelectedItem.ToString() == RestrictedListName)
                {
                    ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                }
                else
                {
                    if (ListNameCB.SelectedItem == null)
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
        #endregion

    }
    #endregion
}
