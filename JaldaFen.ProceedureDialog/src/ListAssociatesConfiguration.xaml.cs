/*
 * Hosts three child association editors, for XML, CSV and list sources, and shows one of them,
 * chosen from the dialog's current data container type and file container type.
 * Component_Initialize hides each child's contents and then calls SetData. SetData disables Next,
 * starts the chosen child's SetData on a new thread and makes that child visible.
 * CheckIfLoadedCorrectly and CheckIfReadyForContinue forward to the same chosen child, while
 * Component_SaveLoadedSettings goes to all three. After this page, GetNextPageType always returns
 * DefaultConfirmation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace JaldaFen.ProceedureDialog
{
    /// <summary>
    /// Interaction logic for ListAssociatesConfiguration.xaml
    /// </summary>
    public partial class ListAssociatesConfiguration : System.Windows.Controls.UserControl
        , IProceedureInitializableComponent, IConfigurationComponent
    {
        /// <summary>
        /// Each child gets this control as its ParentControl, and all three start Hidden, so
        /// nothing is shown until SetData picks one.
        /// </summary>
        public ListAssociatesConfiguration()
        {
            InitializeComponent();
            this.XMLAssocConfig.ParentControl = this;
            this.CSVAssocConfig.ParentControl = this;
            this.ListAssocConfig.ParentControl = this;

            this.XMLAssocConfig.Visibility = Visibility.Hidden;
            this.CSVAssocConfig.Visibility = Visibility.Hidden;
            this.ListAssocConfig.Visibility = Visibility.Hidden;
        }

        protected override void OnVisualParentChanged(System.Windows.DependencyObject oldParent)
        {
            // The CSV editor's column widths are recalculated at SystemIdle priority, which runs
            // after pending layout and render work once the control has a new visual parent. Any
            // exception from the resize is swallowed so it does not escape the dispatcher
            // callback.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.SystemIdle
                , (Action)(() =>
                {
                    try
                    {
                        CSVAssocConfig.AutomaticallySetWidthOfColumns();
                    }
                    catch { }
                }));
            base.OnVisualParentChanged(oldParent);
        }

        /// <summary>
        /// Set data to SourceList. Calls corresponding function
        /// of files and list configurations
        /// </summary>
        private void SetData()
        {
            // Next stays disabled while the chosen child loads on its own thread; nothing in this
            // method enables it again.
            ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
            switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType)
            {
                case DataTypes.File:
                    // A file type other than XML or CSV starts no thread and leaves every child
                    // hidden, with Next still disabled.
                    switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType)
                    {
                        case FileDataContainerTypes.XML:
                            // The child's SetData runs off the UI thread, so the visibility switch
                            // below happens at once, without waiting for loading to finish. Under
                            // WPF rules, any control access inside it must be marshalled to the
                            // dispatcher.
                            Thread t = new Thread(XMLAssocConfig.SetData);
                            t.Name = "List Association Initialization Thread";
                            t.Start();
                            SetXMLAssocConfigVisibile();
                            break;
                        case FileDataContainerTypes.CSV:
                            Thread t2 = new Thread(CSVAssocConfig.SetData);
                            t2.Name = "List Association Initialization Thread";
                            t2.Start();
                            SetCSVAssocConfigVisibile();
                            break;
                    }
                    break;
                case DataTypes.List:
                    Thread t3 = new Thread(ListAssocConfig.SetData);
                    t3.Name = "List Association Initialization Thread";
                    t3.Start();
                    SetListAssocConfigVisibile();
                    break;
            }
        }
        /// <summary>
        /// Each of these helpers shows one child and hides the other two. Hidden keeps the
        /// children's layout space reserved, unlike Collapsed.
        /// </summary>
        public void SetXMLAssocConfigVisibile()
        {
            this.XMLAssocConfig.Visibility = Visibility.Visible;
            this.CSVAssocConfig.Visibility = Visibility.Hidden;
            this.ListAssocConfig.Visibility = Visibility.Hidden;
        }
        public void SetCSVAssocConfigVisibile()
        {
            this.XMLAssocConfig.Visibility = Visibility.Hidden;
            this.CSVAssocConfig.Visibility = Visibility.Visible;
            this.ListAssocConfig.Visibility = Visibility.Hidden;
        }
        public void SetListAssocConfigVisibile()
        {
            this.XMLAssocConfig.Visibility = Visibility.Hidden;
            this.CSVAssocConfig.Visibility = Visibility.Hidden;
            this.ListAssocConfig.Visibility = Visibility.Visible;
        }
        public void Component_LoadSettings()
        {
            return;
        }

        public void Component_SaveLoadedSettings()
        {
            // Saving is forwarded to all three children, not just the visible one.
            this.CSVAssocConfig.Component_SaveLoadedSettings();
            this.XMLAssocConfig.Component_SaveLoadedSettings();
            this.ListAssocConfig.Component_SaveLoadedSettings();
        }

        public Type GetNextPageType()
        {
            return typeof(DefaultConfirmation);
        }

        /// <summary>
        /// Calls corresponding function
        /// of files and list associates configurations
        /// </summary>
        /// <returns></returns>
        public bool CheckIfLoadedCorrectly()
        {
            // Returns the result of the same child that SetData chose. A file type other than XML
            // or CSV breaks out, and an unmatched data type falls through; both end in false.
            switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType)
            {
                case DataTypes.File:
                    switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType)
                    {
                        case FileDataContainerTypes.XML:
                            return XMLAssocConfig.CheckIfLoadedCorrectly();
                        case FileDataContainerTypes.CSV:
                            return CSVAssocConfig.CheckIfLoadedCorrectly();
                    }
                    break;
                case DataTypes.List:
                    return ListAssocConfig.CheckIfLoadedCorrectly();
            }
            return false;
        }

        public void Component_Initialize()
        {
            // HideAll runs on every child before SetData, so content from an earlier visit is
            // hidden before the newly chosen child starts loading.
            this.CSVAssocConfig.HideAll();
            this.XMLAssocConfig.HideAll();
            this.ListAssocConfig.HideAll();

            SetData();
        }

        public string KeyText
        {
            get { return "List Associations"; }
        }

        public string SummaryText
        {
            get { return "Map source and target fields."; }
        }

        public bool isShouldBeHidedWhileCriticalReport
        {
            // Returns true, whereas the operation-type page returns false for the same property.
            get { return true; }
        }

        public bool NextButtonClicked_Handler()
        {
            // This page puts no condition on leaving it through Next.
            return true;
        }

        public void CheckIfReadyForContinue()
        {
            // Nothing is checked while the control has no logical parent. For a file type other
            // than XML or CSV, Next is disabled. For an unmatched data type, the Next button is
            // left unchanged.
            if(this.Parent != null)
            switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType)
            {
                case DataTypes.File:
                    switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType)
                    {
                        case FileDataContainerTypes.XML:
                            XMLAssocConfig.CheckIfReadyForContinue();
                            break;
                        case FileDataContainerTypes.CSV:
                            CSVAssocConfig.CheckIfReadyForContinue();
                            break;
                        default:
                            ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                            break;
                    }
                    break;
                case DataTypes.List:
                    ListAssocConfig.CheckIfReadyForContinue();
                    break;
                default:
                    break;
            }
        }
    }
}
