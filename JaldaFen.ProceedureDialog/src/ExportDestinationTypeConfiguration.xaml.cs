/*
 * Lets the user choose whether exported data goes to a file, a list or ODBC, and keeps the shared
 * dialog state and the later pages in step with that choice. Each radio-button change writes
 * ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType, collapses the deeper
 * configuration pages and reports a critical change to the dialog. CheckIfReadyForContinue then
 * shows the follow-up pages that fit the choice and enables or disables Next. Loading works by
 * checking the radio button for the saved type and replaying its handler, either directly in
 * Component_Initialize or through the Dispatcher in CheckIfLoadedCorrectly.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace JaldaFen.ProceedureDialog
{
    /// <summary>
    /// Interaction logic for ExportDestinationTypeConfiguration.xaml
    /// </summary>
    public partial class ExportDestinationTypeConfiguration : UserControl, IProceedureInitializableComponent, IConfigurationComponent
    {
        public ExportDestinationTypeConfiguration()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shared Checked handler for the three radio buttons; it picks the type from the control's
        /// Name. An unknown name writes nothing, but readiness is still rechecked. The event args
        /// are never read, so Component_LoadSettings can pass null.
        /// </summary>
        private void DataDestinationRB_Checked(object sender, RoutedEventArgs e)
        {
            switch (((RadioButton)sender).Name)
            {
                case "FileRB":
                {
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType = DataTypes.File;
                    ReportCriticalChanges();
                    ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
                    break;
                }
                case "ListRB":
                {
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType = DataTypes.List;
                    ReportCriticalChanges();
                    ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
                    break;
                }
                case "ODBCRB":
                {
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType = DataTypes.ODBC;
                    ReportCriticalChanges();
                    ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
                    break;
                }
            }
            CheckIfReadyForContinue();
        }








        /// <summary>
        /// Local half of a critical change; the dialog's own ReportCriticalChanges(this) is called
        /// right after it by each handler.
        /// </summary>
        void ReportCriticalChanges()
        {
            ProceedureDialog.ProceedureDialogObject.CollapseDeepConfigPages();
        }

        /// <summary>
        /// Collapses first so only the pages for the current type stay shown. Any type other than
        /// File, ODBC included, takes the else branch and shows the three list-related pages.
        /// </summary>
        void UpdateNextPagesVisibility()
        {
            ProceedureDialog.ProceedureDialogObject.CollapseDeepConfigPages();
       
            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType == DataTypes.File)
            {
                ProceedureDialog.ProceedureDialogObject.MakeVisibleComponent(typeof(ProceedureDestinationFileInfoConfiguration));
            }
            else
            {
                ProceedureDialog.ProceedureDialogObject.MakeVisibleComponent(typeof(SecondListAuthorizationInfoConfiguration));
                ProceedureDialog.ProceedureDialogObject.MakeVisibleComponent(typeof(ProceedureSecondListConfiguration));
                ProceedureDialog.ProceedureDialogObject.MakeVisibleComponent(typeof(ListAssociatesConfiguration));
            }
        }

        /// <summary>
        /// Setting IsChecked raises Checked only when the value changes, so the handler is also
        /// called directly to replay it for a button that is already checked. A type outside the
        /// three cases leaves every button as it is.
        /// </summary>
        public void Component_LoadSettings()
        {
            switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType)
            {
                case DataTypes.File:
                    {
                        FileRB.IsChecked = true;
                        DataDestinationRB_Checked(FileRB, null);
                        break;
                    }
                case DataTypes.List:
                    {
                        ListRB.IsChecked = true;
                        DataDestinationRB_Checked(ListRB, null);
                        break;
                    }
                case DataTypes.ODBC:
                    {
                        ODBCRB.IsChecked = true;
                        DataDestinationRB_Checked(ODBCRB, null);
                        break;
                    }
            }
        }

        public void Component_SaveLoadedSettings() {}
        /// <summary>
        /// The next page does not depend on the chosen destination type.
        /// </summary>
        public Type GetNextPageType()
        {
            return typeof (ExportSourceListConfiguration);
        }
        /// <summary>
        /// Dispatcher.Invoke runs the load synchronously on the UI thread, so this can be called
        /// from another thread. The Next handler's result is ignored. Only a saved ODBC type makes
        /// the check fail.
        /// </summary>
        public bool CheckIfLoadedCorrectly()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    Component_LoadSettings();
                    UpdateNextPagesVisibility();
                    NextButtonClicked_Handler();
                }));
                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType == DataTypes.ODBC)
                    return false;
            return true;
        }
        /// <summary>
        /// Next is disabled before loading so that only CheckIfReadyForContinue can enable it
        /// again.
        /// </summary>
        public void Component_Initialize()
        {
            ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
            Component_LoadSettings();
            CheckIfReadyForContinue();
        }
        public string KeyText
        {
            get { return "Choose Destination Type"; }
        }
        public string SummaryText
        {
            get { return "Specify destination type for exported data."; }
        }
        public bool isShouldBeHidedWhileCriticalReport
        {
            get { return false; }
        }


        /// <summary>
        /// The choice is already written to CurrentInfo by the Checked handler, so there is nothing
        /// left to commit here.
        /// </summary>
        public bool NextButtonClicked_Handler()
        {
            return true;
        }
        
        /// <summary>
        /// Does nothing until the control has a Parent. The ODBC choice shows an error box and
        /// keeps Next disabled; this also happens while loading a saved ODBC setting.
        /// </summary>
        public void CheckIfReadyForContinue()
        {
            if (this.Parent != null)
            {
                UpdateNextPagesVisibility();
                if (ODBCRB.IsChecked.Value)
                {
                    MessageBox.Show("This function have no realization yet", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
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
