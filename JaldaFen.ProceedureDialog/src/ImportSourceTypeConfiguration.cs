/*
 * Lets the user pick an import source kind (file, list or ODBC) and keeps that choice on the
 * shared ProceedureDialog.ProceedureDialogObject.CurrentInfo. Checking a radio button writes
 * DataContainerType and reports a critical change. It then re-evaluates which later pages are
 * visible and whether Next is enabled. Loading reads DataContainerType back into the radio
 * buttons, and next-page routing and the loaded-correctly check both depend on that same shared
 * field.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace JaldaFen.ProceedureDialog
{
    /// <summary>
    /// Interaction logic for ImportSourceTypeConfiguration.xaml
    /// </summary>
    public partial class ImportSourceTypeConfiguration : UserControl, IProceedureInitializableComponent, IConfigurationComponent
    {
        public ImportSourceTypeConfiguration()
        {
            InitializeComponent();
        }



        private void SourseTypeRB_Checked(object sender, RoutedEventArgs e)
        {
            // The sender is cast to RadioButton and matched by its Name; a name outside the three
            // cases leaves DataContainerType unchanged but still re-runs the readiness check.
            switch (((RadioButton)sender).Name)
            {
                case "FileRB":
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType = DataTypes.File;
                    ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
                    break;
                case "ListRB":
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType = DataTypes.List;
                    ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
                    break;
                case "ODBCRB":
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType = DataTypes.ODBC;
                    ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
                    break;
            }
            CheckIfReadyForContinue();
        }

        void UpdateNextPagesVisibility()
        {
            // All deep pages are collapsed first so that pages shown for an earlier choice don't
            // stay visible. Only the pages for the current type are then shown again.
            ProceedureDialog.ProceedureDialogObject.CollapseDeepConfigPages();

            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType == DataTypes.File)
            {
                ProceedureDialog.ProceedureDialogObject.MakeVisibleComponent(typeof(ProceedureSourceFileInfoConfiguration));
                // For example, File with a Folder container shows only the file info page, while
                // File with any other container kind also shows ListAssociatesConfiguration.
                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType != FileDataContainerTypes.Folder)
                    ProceedureDialog.ProceedureDialogObject.MakeVisibleComponent(typeof(ListAssociatesConfiguration));
            }
            else
            {
                // List and ODBC both reach this branch, so ODBC shows the list pages too.
                ProceedureDialog.ProceedureDialogObject.MakeVisibleComponent(typeof(SecondListAuthorizationInfoConfiguration));
                ProceedureDialog.ProceedureDialogObject.MakeVisibleComponent(typeof(ProceedureSecondListConfiguration));
                ProceedureDialog.ProceedureDialogObject.MakeVisibleComponent(typeof(ListAssociatesConfiguration));
                
            }
        }

      public void Component_LoadSettings()
        {
            // A DataContainerType outside these three cases leaves every radio button as it was.
            switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType)
            {                
                case DataTypes.File:
                    FileRB.IsChecked = true;
                    break;
                case DataTypes.List:
                    ListRB.IsChecked = true;
                    break;
                case DataTypes.ODBC:
                    ODBCRB.IsChecked = true;
                    break;
            }
        }

      public void Component_SaveLoadedSettings()
      {
          
      }

      public Type GetNextPageType()
      {
          // File routes to the file info page and List routes to the second-list authorization
          // page. ODBC, or any other value, yields null.
          if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType == DataTypes.File)
          {
              return typeof(ProceedureSourceFileInfoConfiguration);
          }
          else if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType == DataTypes.List)
          {
              return typeof(SecondListAuthorizationInfoConfiguration);
          }
          return null;
      }

      public bool CheckIfLoadedCorrectly()
      {
          
          // Runs synchronously on the control's dispatcher thread because it touches UI elements.
          // The bool returned by NextButtonClicked_Handler is discarded.
          Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
          {
              Component_LoadSettings();
              UpdateNextPagesVisibility();
              NextButtonClicked_Handler();
          }));
          // The page counts as loaded correctly for every type except ODBC.
          if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType == DataTypes.ODBC)
              return false;
          else
              return true;                
      }

      public void Component_Initialize()
      {
          // Next starts disabled here, and CheckIfReadyForContinue enables it again if the loaded
          // selection allows.
          ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
          Component_LoadSettings();
          CheckIfReadyForContinue();
      }

      public string KeyText
      {
          get { return "Choose Source Type"; }
      }

      public string SummaryText
      {
          get { return "Specify data source."; }
      }

      public bool isShouldBeHidedWhileCriticalReport
      {
          get { return false; }
      }

      public bool NextButtonClicked_Handler()
      {                
            // Always true, so leaving this page never runs any validation.
            return true; 
      }

      public void CheckIfReadyForContinue()
      {
          // With no Parent the control is not yet in the dialog, so neither page visibility nor
          // the Next button is touched.
          if(Parent != null)
          {
              UpdateNextPagesVisibility();
              // Choosing ODBC shows an error box and keeps Next disabled. Any other state enables
              // Next, including no button checked.
              if (ODBCRB.IsChecked.Value)
              {
                  MessageBox.Show("This function have no realization yet", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                  ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
              }
              else
                  ProceedureDialog.ProceedureDialogObject.MakeNextButEnabled();
          }          
      }
    }
}
