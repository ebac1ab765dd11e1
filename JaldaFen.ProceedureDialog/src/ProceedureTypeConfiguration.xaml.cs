/*
 * This is the first dialog page: it checks server access on a background thread and then lets the
 * user choose import or export, which decides which later pages are visible. Component_Initialize
 * resets the two check flags, hides the choice panel, disables Next and starts CheckSPSiteAccess.
 * That method shows a loading state, calls CheckAccessToServer and marshals SuccessCase or
 * FailureCase back to the UI thread. Those handlers set isCheckingSPSiteAccessGranted, clear
 * isCheckingSPSiteAccess and update the picture box and status text. CheckIfReadyForContinue
 * enables Next only once the check is over, access was granted and a direction is checked.
 * CheckIfLoadedCorrectly repeats the access check on the calling thread and returns whether it
 * passed.
 */
using JaldaFen.ProceedureDialog.Config_Pages;
using System;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Security.Principal;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Documents;

namespace JaldaFen.ProceedureDialog
{
    public partial class ProceedureTypeConfiguration : UserControl, IProceedureInitializableComponent, IConfigurationComponent
    {
        /// <summary>
        /// Holds the access-check thread started by Component_Initialize, so that
        /// OnVisualParentChanged can abort it.
        /// </summary>
        Thread t;
        Process p = new System.Diagnostics.Process();
        /// <summary>
        /// True from Component_Initialize until SuccessCase or FailureCase finishes. While it is
        /// true, CheckIfReadyForContinue leaves the Next button untouched.
        /// </summary>
        bool isCheckingSPSiteAccess = false;
        /// <summary>
        /// Set by SuccessCase and a successful Load. Next is enabled only when this is true and a direction is
        /// chosen.
        /// </summary>
        bool isCheckingSPSiteAccessGranted = false;
        public ProceedureTypeConfiguration()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Choosing import records it in CurrentInfo, shows the two import pages and collapses the
        /// two export pages. It then collapses the deeper pages, reports the change to the dialog
        /// and re-evaluates Next. Component_LoadSettings also calls this directly, with null event
        /// args.
        /// </summary>
        private void BulkInRB_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation = true;
            // Change pages that should be updated after value change
            ProceedureDialog.ProceedureDialogObject.MakeVisibleComponent(typeof(ImportDestinationListConfiguration));
            ProceedureDialog.ProceedureDialogObject.MakeVisibleComponent(typeof(ImportSourceTypeConfiguration));
            ProceedureDialog.ProceedureDialogObject.MakeCollapsedComponent(typeof(ExportDestinationTypeConfiguration));
            ProceedureDialog.ProceedureDialogObject.MakeCollapsedComponent(typeof(ExportSourceListConfiguration));
            ReportCriticalChanges();

            // Both calls are needed. The private ReportCriticalChanges only collapses the deep
            // pages, while this call tells the dialog which page made the change.
            ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
            CheckIfReadyForContinue();
        }

        /// <summary>
        /// This is the mirror of BulkInRB_Checked: it records export, shows the export pages,
        /// collapses the import pages, reports the change and re-evaluates Next.
        /// </summary>
        private void BulkOutRB_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation = false;
            // Change pages that should be updated after value change
            ProceedureDialog.ProceedureDialogObject.MakeVisibleComponent(typeof(ExportDestinationTypeConfiguration));
            ProceedureDialog.ProceedureDialogObject.MakeVisibleComponent(typeof(ExportSourceListConfiguration));
            ProceedureDialog.ProceedureDialogObject.MakeCollapsedComponent(typeof(ImportDestinationListConfiguration));
            ProceedureDialog.ProceedureDialogObject.MakeCollapsedComponent(typeof(ImportSourceTypeConfiguration));
            ReportCriticalChanges();

            ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
            CheckIfReadyForContinue();
        }
        // Changing settings at first configuration page (choosing of proceedyre's type)
        // can change the pages in configuration queue. So we need to report this change
        private void ReportCriticalChanges()
        {
            // The later pages depend on the direction chosen here, so pages configured for the
            // previous direction are collapsed.
            ProceedureDialog.ProceedureDialogObject.CollapseDeepConfigPages();
        }

        protected override void OnVisualParentChanged(System.Windows.DependencyObject oldParent)
        {
            // The access-check thread is aborted whenever the visual parent changes. Any exception
            // from Abort is swallowed so the base call still runs.
            try
            {
                t.Abort();
            }
            catch { }
            base.OnVisualParentChanged(oldParent);
        }


        #region InterfaceImplementation
        public void Component_LoadSettings()
        {
            // Setting IsChecked raises Checked only when the value actually changes, so the
            // handler is also called directly. When the value does change, the handler therefore
            // runs twice.
            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation)
            {
                BulkInRB.IsChecked = true;
                BulkInRB_Checked(BulkInRB, null);
            }
            else
            {
                BulkOutRB.IsChecked = true;
                BulkOutRB_Checked(BulkOutRB, null);
            }
        }

        public void Component_SaveLoadedSettings()
        {
            return;
        }

        public Type GetNextPageType()
        {
            // Import leads to the destination list page, and export leads to the destination type
            // page.
            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation)
            {
                return typeof(ImportDestinationListConfiguration);
            }
            else if (!ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation)
            {
                return typeof(ExportDestinationTypeConfiguration);
            }
            return null;
        }

        public bool CheckIfLoadedCorrectly()
        {
            // Dispatcher.Invoke blocks until the delegate has run on the UI thread. This makes
            // settings load before the loading state is drawn, and the loading state appear before
            // the server call starts.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal
                , (Action)(() =>
                {
                    Component_LoadSettings();
                    NextButtonClicked_Handler();
                }));
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal
                , (Action)(() =>
                {

                    ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();

                    // The picture box is a Windows Forms PictureBox, filled from an application
                    // resource stream through a relative URI. If loading fails, the user sees a
                    // message box, a log line is written, and the status text below is still set.
                    try //loading picture in pictureBox
                    {
                        Uri uri = new Uri("icons\\loading.gif", UriKind.RelativeOrAbsolute);
                        System.IO.Stream imageStreamSource = System.Windows.Application.GetResourceStream(uri).Stream;

                        this.pictureBoxLoading.Image = (System.Drawing.Image)new System.Drawing.Bitmap(imageStreamSource);
                        this.pictureBoxLoading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show("Error loading image 'loading.gif'. See log file for details.", "Error",
                                                                            System.Windows.MessageBoxButton.OK,
                                                                            System.Windows.MessageBoxImage.Error);
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() +
                                                        "\tLoading image 'loading.gif' failed with exception: '" + ex.Message + "'");
                    }

                    FlowDocument flow = new FlowDocument();
                    this.StatusTB.Document = flow;
                    Paragraph run = new Paragraph();

                    run.Inlines.Add("Connecting to '" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl + "'");
                    this.StatusTB.Document.Blocks.Add(run);

                    return;
                    
                }));
            // This call runs on the calling thread, which stays blocked until it returns. An empty
            // string means access succeeded; any other text is an error message, and FailureCase
            // matches it against known messages.
            string error = ProceedureDialog.ProceedureDialogObject.CheckAccessToServer(true, false);
            if (error == "")
            {
                // As in SuccessCase, the granted flag is set, so a later visit can enable Next;
                // this path does not enable Next itself.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle
                , (Action)(() =>
                {
                    isCheckingSPSiteAccessGranted = true;
                    this.TypeChoosingStackPanel.Visibility = System.Windows.Visibility.Visible;
                    try //loading picture in pictureBox
                    {
                        Uri uri = new Uri("icons\\Succeeded.png", UriKind.RelativeOrAbsolute);
                        System.IO.Stream imageStreamSource = System.Windows.Application.GetResourceStream(uri).Stream;

                        this.pictureBoxLoading.Image = (System.Drawing.Image)new System.Drawing.Bitmap(imageStreamSource);
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show("Error loading image 'Succeeded.png'. See log file for details.", "Error",
                                                                            System.Windows.MessageBoxButton.OK,
                                                                            System.Windows.MessageBoxImage.Error);
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() +
                                                        "\tLoading image 'Succeeded.png' failed with exception: '" + ex.Message + "'");
                    }

                    FlowDocument flow = new FlowDocument();
                    this.StatusTB.Document = flow;
                    Paragraph run = new Paragraph();

                    run.Inlines.Add("Successfully connected to '" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl + "'");
                    this.StatusTB.Document.Blocks.Add(run);

                }));

            }
            else
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle
                , (Action)(() =>
                {
                    FailureCase(error);
                }));
                // FailureCase has already disabled Next and cleared isCheckingSPSiteAccess by the
                // time false is returned, because Invoke waits for it.
                return false;
            }
            return true;
        }

        public void Component_Initialize()
        {
            // The flags are set before the thread starts, so the CheckIfReadyForContinue reached
            // through Component_LoadSettings below sees a check in progress and cannot enable Next
            // early.
            isCheckingSPSiteAccess = true;
            isCheckingSPSiteAccessGranted = false;
            ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
            // The import/export choice stays hidden until SuccessCase, or a successful
            // CheckIfLoadedCorrectly, shows it.
            this.TypeChoosingStackPanel.Visibility = System.Windows.Visibility.Hidden;

            // The access check runs off the UI thread, so the page stays responsive while the
            // server is contacted.
            t = new System.Threading.Thread(CheckSPSiteAccess);
            t.Name = "Access To Server Checking Thread";
            t.Start();

            Component_LoadSettings();
        }

        public string KeyText
        {
            get { return "Operation Type"; }
        }

        public string SummaryText
        {
            get { return "Specify whether you want to import or export data."; }
        }

        public bool isShouldBeHidedWhileCriticalReport
        {
            get { return false; }
        }
        #endregion

        public bool NextButtonClicked_Handler()
        {
            return true;
        }

        public void CheckIfReadyForContinue()
        {
            if (this.Parent != null
                && (!this.isCheckingSPSiteAccess))
            {
                // For example, if the check is over, access was granted and BulkOutRB is checked,
                // Next is enabled. If access was granted but neither button is checked, or access
                // was refused, Next is disabled.
                if ((isCheckingSPSiteAccessGranted) && (this.BulkInRB.IsChecked.Value || this.BulkOutRB.IsChecked.Value))
                {
                    ProceedureDialog.ProceedureDialogObject.MakeNextButEnabled();
                }
                else
                {
                    ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                }
            }
        }

        /// <summary>
        /// Used to marshal SuccessCase to the dispatcher; FailureCase needs an argument, so it goes
        /// through an Action lambda instead.
        /// </summary>
        private delegate void SimpleDelegate();

        /// <summary>
        /// Checking ablitily to connect to SharePoint server 
        /// </summary>
        private void CheckSPSiteAccess()
        {
            // Invoke from this background thread waits until the loading image and "Connecting to"
            // text are in place before the server is contacted.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal
                , (Action)(() =>
                {

                    ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();

                    try //loading picture in pictureBox
                    {
                        Uri uri = new Uri("icons\\loading.gif", UriKind.RelativeOrAbsolute);
                        System.IO.Stream imageStreamSource = System.Windows.Application.GetResourceStream(uri).Stream;

                        this.pictureBoxLoading.Image = (System.Drawing.Image)new System.Drawing.Bitmap(imageStreamSource);
                        this.pictureBoxLoading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show("Error loading image 'loading.gif'. See log file for details.", "Error",
                                                                            System.Windows.MessageBoxButton.OK,
                                                                            System.Windows.MessageBoxImage.Error);
                        LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() +
                                                        "\tLoading image 'loading.gif' failed with exception: '" + ex.Message + "'");
                    }

                    FlowDocument flow = new FlowDocument();
                    this.StatusTB.Document = flow;
                    Paragraph run = new Paragraph();

                    run.Inlines.Add("Connecting to '" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl + "'");
                    this.StatusTB.Document.Blocks.Add(run);

                    return;
                    
                }));
            // Same success rule as in CheckIfLoadedCorrectly: only an empty string counts as
            // access granted.
            string error = ProceedureDialog.ProceedureDialogObject.CheckAccessToServer(true, false);
            if (error == "")
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal
                    , new SimpleDelegate(SuccessCase));
            }
            else
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal
                , (Action)(() =>
                {
                    FailureCase(error);
                }));
            }
            // The thread ends by aborting itself. Because Invoke waits, this happens only after
            // SuccessCase or FailureCase has returned.
            System.Threading.Thread.CurrentThread.Abort();
        }
        /// <summary>
        /// Runs on the UI thread. It marks access as granted, enables Back, shows the direction
        /// choice and shows a success image and message. It enables Next directly, and clears
        /// isCheckingSPSiteAccess last, so later CheckIfReadyForContinue calls take effect again.
        /// </summary>
        private void SuccessCase()
        {
            isCheckingSPSiteAccessGranted = true;
            ProceedureDialog.ProceedureDialogObject.MakeBackButEnabled();
            this.TypeChoosingStackPanel.Visibility = System.Windows.Visibility.Visible;

            try //loading picture in pictureBox
            {
                Uri uri = new Uri("icons\\Succeeded.png", UriKind.RelativeOrAbsolute);
                System.IO.Stream imageStreamSource = System.Windows.Application.GetResourceStream(uri).Stream;

                this.pictureBoxLoading.Image = (System.Drawing.Image)new System.Drawing.Bitmap(imageStreamSource);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error loading image 'Succeeded.png'. See log file for details.", "Error",
                                                                    System.Windows.MessageBoxButton.OK,
                                                                    System.Windows.MessageBoxImage.Error);
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() +
                                                "\tLoading image 'Succeeded.png' failed with exception: '" + ex.Message + "'");
            }

            FlowDocument flow = new FlowDocument();
            this.StatusTB.Document = flow;
            Paragraph run = new Paragraph();

            run.Inlines.Add("Successfully connected to '" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl + "'");
            this.StatusTB.Document.Blocks.Add(run);
            ProceedureDialog.ProceedureDialogObject.MakeNextButEnabled();
            isCheckingSPSiteAccess = false;
        }
        /// <summary>
        /// Runs on the UI thread. It marks access as refused, disables Next and shows the failed
        /// image, then picks the status text from the error. Clearing isCheckingSPSiteAccess at the
        /// end lets later CheckIfReadyForContinue calls act, and they keep Next disabled.
        /// </summary>
        private void FailureCase(string error)
        {
            isCheckingSPSiteAccessGranted = false;
            ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();

            try //loading picture in pictureBox
            {
                Uri uri = new Uri("icons\\Failed.png", UriKind.RelativeOrAbsolute);
                System.IO.Stream imageStreamSource = System.Windows.Application.GetResourceStream(uri).Stream;

                this.pictureBoxLoading.Image = (System.Drawing.Image)new System.Drawing.Bitmap(imageStreamSource);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error loading image 'Failed.png'. See log file for details.", "Error",
                                                                    System.Windows.MessageBoxButton.OK,
                                                                    System.Windows.MessageBoxImage.Error);
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() +
                                                "\tLoading image 'Failed.png' failed with exception: '" + ex.Message + "'");
            }

            // The first two messages must match exactly, while the 401 text below is matched as a
            // substring of a longer message. For example, an error containing "(401)
            // Unauthorized." shows the combined username-or-password message.
            if (error == "User cannot be found.")
            {
                FlowDocument flow = new FlowDocument();
                this.StatusTB.Document = flow;
                Paragraph run = new Paragraph();

                run.Inlines.Add("Invalid username specified. Please check username and password and try again.");
                this.StatusTB.Document.Blocks.Add(run);
            }
            else if (error == "Invalid Password")
            {
                FlowDocument flow = new FlowDocument();
                this.StatusTB.Document = flow;
                Paragraph run = new Paragraph();

                run.Inlines.Add("Invalid password specified. Please check username and password and try again.");
                this.StatusTB.Document.Blocks.Add(run);
            }
            else if (error.Contains("The remote server returned an error: (401) Unauthorized."))
            {
                FlowDocument flow = new FlowDocument();
                this.StatusTB.Document = flow;
                Paragraph run = new Paragraph();

                run.Inlines.Add("Invalid username or password specified. Please try again.");
                this.StatusTB.Document.Blocks.Add(run);
            }
            else
            {
                // Any other error gets a generic message naming FirstSiteUrl, plus a link for
                // viewing the log.
                FlowDocument flow = new FlowDocument();
                this.StatusTB.Document = flow;
                Paragraph run = new Paragraph();

                run.Inlines.Add("Error connecting to '"
                    + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl
                    + "'. See log file for details.");

                System.Windows.Documents.Hyperlink h = new System.Windows.Documents.Hyperlink();
                h.Inlines.Add("View log File");
                h.NavigateUri = new Uri("http://www.google.com");
                // Clicking the link opens Notepad on the log file at
                // ApplicationData\ProgrammName\ProgrammName.log, built from
                // ProgrammInfo.ProgrammName. It does not go to the link's NavigateUri.
                h.RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(delegate(object sender
                                            , System.Windows.Navigation.RequestNavigateEventArgs e)
                {
                    Process.Start("notepad.exe", Environment.GetFolderPath(
                        Environment.SpecialFolder.ApplicationData) + "\\"
                            + ProgrammInfo.ProgrammName + "\\" + ProgrammInfo.ProgrammName + ".log");
                });
                run.Inlines.Add(h);
                this.StatusTB.Document.Blocks.Add(run);
            }
            isCheckingSPSiteAccess = false;
        }
    }
}
