/*
 * Runs a multi-step wizard window that takes the user from an introduction page through a chain of
 * configuration pages, a confirmation page, a progress page and a results page. Each page is a
 * component object shown alone in contentGrid. getNext follows each configuration page's
 * GetNextPageType, getBack walks WizardProgressList (the ordered record of pages reached so far),
 * and every move ends in updateButtons, which also recolours and rebinds the side-bar step labels.
 * Pages call back into the window through the static ProceedureDialogObject, and per-site
 * connection state sits behind individual locks. Server access is probed with the server object
 * model first and, when the web application cannot be found, with the client object model; saved
 * settings can be replayed from an XML file on a worker thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

using System.Windows.Media.Imaging;
using System.Net;
using System.DirectoryServices.AccountManagement;
using Microsoft.SharePoint.Client;
using JaldaFen.ProceedureDialog.MsOnlineClaims;
using Microsoft.SharePoint.Utilities;

namespace JaldaFen.ProceedureDialog {
    /// <summary>
    /// Wizard-like dialog for use within HarePoint products
    /// </summary>
    public partial class ProceedureDialog : Window {
        #region constructors
        /// <summary>
        /// Static reference to the dialog; the constructor assigns it before anything else.
        /// CollapseDeepConfigPages and GetListType reach the window through this, and so can pages
        /// that hold no direct reference. Only the getter takes the lock; the constructor writes
        /// the field directly.
        /// </summary>
        private static ProceedureDialog proceedureDialogObject;
        public static ProceedureDialog ProceedureDialogObject {
            get { lock (ProceedureDialogObject_Locker) { return proceedureDialogObject; } }
        }
        private static object ProceedureDialogObject_Locker = new object();

        /// <summary>
        /// Creates a new ProceedureDialog object with a configurable window title and components
        /// to be used as the dialog pages.
        /// </summary>
        /// <param name="title">Window title</param>
        /// <param name="introductionComponent">Page to introduce the operation</param>
        /// <param name="configurationComponents">Page to introduce configuration list</param>
        /// <param name="confirmationComponent">Page to confirm the configuration</param>
        /// <param name="progressComponent">Page to display progress</param>
        /// <param name="resultsComponent">Page to display results</param>
        public ProceedureDialog(string title,
            IProceedureComponent introductionComponent,
            List<IProceedureComponent> configurationComponents,
            IConfirmationComponent confirmationComponent,
            IProceedureProcessComponent progressComponent,
            IProceedureResultComponent resultsComponent) {
            // Assigned before InitializeComponent and before the argument check below, so the
            // static reference points at this window even when that check ends construction early.
            proceedureDialogObject = this;
            InitializeComponent();
            // LogSystem has to be ready before the validation branch and the icon loading, because
            // both write to LogSystem.LogSystemObject.
            LogSystem.Initialize();
            this.Title = title;

            // Created up front so that cancelButton_Click and Window_Closing can show it modally
            // while waitForCancel runs on another thread.
            cancelDialog = new TryCancelDialog(title);

            // A null page or an empty configuration list stops setup here. getNext returns
            // configurationComponents[0] for the introduction page, so the list must hold at least
            // one page. The error is logged, a message box is shown, and the constructor returns
            // before any page field is assigned.
            if (introductionComponent == null || confirmationComponent == null || progressComponent == null ||
                    resultsComponent == null || configurationComponents == null || configurationComponents.Count == 0) {
                // Log lines throughout this class use the same shape: short date, tab, long time,
                // tab, message text.
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString()
                    + "\t" + DateTime.Now.ToLongTimeString()
                    + "\tNULL IProceedureComponent or empty configuration components lists passed to initialization of ProceedureDialog");
                MessageBox.Show("Critical error occured. Please contact system administrator for more information",
                               "Process error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            this.HeaderTitle = introductionComponent.KeyText;
            this.HeaderSummaryTitle = introductionComponent.SummaryText;

            // Icons are read as application resources. If either resource is missing, the
            // exception is caught, logged and shown as a warning, and construction goes on without
            // the icons. If the first lookup throws, the window icon is not attempted.
            try {
                Uri resourceLocater = new Uri(@"icons\HarePoint-Bulk-Import.png", UriKind.RelativeOrAbsolute);
                System.IO.Stream stream = Application.GetResourceStream(resourceLocater).Stream;
                PngBitmapDecoder pngDecoder = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                // The first decoded frame of the PNG becomes the header image.
                this.imageIcon.Source = pngDecoder.Frames[0];

                resourceLocater = new Uri(@"icons\icons_import.ico", UriKind.RelativeOrAbsolute);
                stream = Application.GetResourceStream(resourceLocater).Stream;
                IconBitmapDecoder icoDecoder = new IconBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                // The first frame of the .ico resource becomes the window icon.
                this.Icon = icoDecoder.Frames[0];
            } catch (Exception) {
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString()
                    + "\t" + DateTime.Now.ToLongTimeString()
                    + "\tHarePoint-Bulk-Import.png not found, please place in application directory and restart application to apply icon.");
                MessageBox.Show(this, "HarePoint-Bulk-Import.png not found, please place in application directory and restart application to apply icon.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            this.introductionComponent = introductionComponent;
            this.confirmationComponent = confirmationComponent;
            this.progressComponent = progressComponent;
            this.resultsComponent = resultsComponent;
            // The caller's list is copied into a new list, so later adds or removes on the
            // caller's list do not change the wizard's page chain. The page objects themselves are
            // shared.
            this.configurationComponents = new List<IProceedureComponent>();
            for (int i = 0; i < configurationComponents.Count; i++) {
                this.configurationComponents.Add(configurationComponents[i]);
            }
            // History starts with only the introduction page. A page becomes clickable in the side
            // bar, and a target for getBack, only after it enters this list.
            WizardProgressList.Add(introductionComponent);


            // Settings are read from the registry here because the label loop below checks
            // IsImportTypeOfOperation to decide which labels to hide.
            this.CurrentInfo = InfoForShare.GetFromRegistry();
            ((TextBlock)this.introductionLabel.Content).Text = introductionComponent.KeyText;
            ((TextBlock)this.confirmationLabel.Content).Text = confirmationComponent.KeyText;
            ((TextBlock)this.progressLabel.Content).Text = progressComponent.KeyText;
            ((TextBlock)this.resultsLabel.Content).Text = resultsComponent.KeyText;

            // Adds one side-bar label per configuration page, in list order.
            // MarkCurrentComponentLabel, updateKeyLinks, MakeVisibleComponent and
            // MakeCollapsedComponent all treat child i of ConfigurationStackPanel as the label of
            // configurationComponents[i], so this order must not change.
            for (int i = 0; i < configurationComponents.Count; i++) {
                Label stepLabel = new Label();
                TextBlock textblock = new TextBlock();

                // Each label gets exactly one underline decoration, drawn with a zero-width black
                // pen so it is invisible. The hover handlers swap TextDecorations[0].Pen to show
                // or hide the underline, so this decoration must stay at index 0.
                TextDecoration textDecoration = new TextDecoration();
                Pen pen = new Pen();
                textDecoration.Pen = new Pen(Brushes.Black, 0);
                textDecoration.PenThicknessUnit = TextDecorationUnit.FontRecommended;
                TextDecorationCollection textDecorationCollection = new TextDecorationCollection();
                textDecorationCollection.Add(textDecoration);
                textblock.TextDecorations = textDecorationCollection;

                textblock.Text = configurationComponents[i].KeyText;
                stepLabel.Content = textblock;
                stepLabel.Margin = new Thickness(16, 0, 0, 0);
                stepLabel.Height = 18;
                stepLabel.Padding = new Thickness(0);
                // The label's Tag holds the page object itself, which lets
                // configurationLabel_MouseUp find the page a click refers to without an index
                // lookup.
                stepLabel.Tag = configurationComponents[i];
                stepLabel.MouseUp += new MouseButtonEventHandler(configurationLabel_MouseUp);

                this.ConfigurationStackPanel.Children.Add(stepLabel);

                // Export-side pages are hidden in import mode. For example, with
                // IsImportTypeOfOperation true, an ExportSourceListConfiguration label is
                // collapsed.
                if (configurationComponents[i] is ExportDestinationTypeConfiguration || configurationComponents[i] is ExportSourceListConfiguration) {
                    if (CurrentInfo.IsImportTypeOfOperation) {
                        stepLabel.Visibility = System.Windows.Visibility.Collapsed;

                    }
                }
                // Import-side pages are hidden in export mode, mirroring the check above.
                if (configurationComponents[i] is ImportDestinationListConfiguration || configurationComponents[i] is ImportSourceTypeConfiguration) {
                    if (!CurrentInfo.IsImportTypeOfOperation) {
                        stepLabel.Visibility = System.Windows.Visibility.Collapsed;

                    }
                }
                // These pages start collapsed whatever the mode. MakeVisibleComponent can show
                // them later when another page asks for it.
                if (configurationComponents[i] is ListAssociatesConfiguration
                     || configurationComponents[i] is ProceedureSourceFileInfoConfiguration
                     || configurationComponents[i] is ProceedureDestinationFileInfoConfiguration 
                     || configurationComponents[i] is ProceedureSecondListConfiguration
                     || configurationComponents[i] is SecondListAuthorizationInfoConfiguration) {
                    stepLabel.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

            // The introduction page is shown first. Every page is cast to UserControl when it is
            // placed in contentGrid, so each component must also be a UserControl.
            this.contentGrid.Children.Add((UserControl)introductionComponent);
            this.currentComponent = introductionComponent;

            // The progress page reports back through these delegates: finishProcess when the run
            // ends, and changeResultText to pass result text and errors on to the results page.
            this.progressComponent.ProceedureCompleteDelegates.Add(new ProceedureCompleteDelegate(finishProcess));
            this.progressComponent.ProceedureResultDelegates.Add(new ProceedureResultDelegate(changeResultText));

            // Settings are reloaded and the change flag on the new object is turned on. Every page
            // that implements IConfigurationComponent then gets Component_SaveLoadedSettings so it
            // can take up the values. LoadButton_Click repeats the same sequence after reading a
            // file.
            this.CurrentInfo = InfoForShare.GetFromRegistry();
            this.CurrentInfo.IsHaveAccessToChangeRegisry = true;
            for (int i = 0; i < configurationComponents.Count; i++) {
                if (configurationComponents[i] is IConfigurationComponent) {
                    (configurationComponents[i] as IConfigurationComponent).Component_SaveLoadedSettings();
                }
            }

            // Buttons and labels are set before the introduction page initializes. The cast on the
            // next line requires the introduction component to implement
            // IProceedureInitializableComponent.
            updateButtons();
            (currentComponent as IProceedureInitializableComponent).Component_Initialize();
        }
        #endregion

        #region Global Parameters
        private object CurrentInfo_locker = new object();
        /// <summary>
        /// Shared settings object read by the access checks and GetListType; both get and set go
        /// through CurrentInfo_locker.
        /// </summary>
        public InfoForShare CurrentInfo {
            get { lock (CurrentInfo_locker) { return сurrentInfo; } }
            set { lock (CurrentInfo_locker) { сurrentInfo = value; } }
        }
        private InfoForShare сurrentInfo;


        private object SP_CurrentFirstUserToken_locker = new object();
        /// <summary>
        /// User token for the first site. SPCheckAccess stores it after a successful
        /// server-object-model check, either from the named account or from the current web user.
        /// </summary>
        public Microsoft.SharePoint.SPUserToken CurrentFirstUserToken {
            get { lock (SP_CurrentFirstUserToken_locker) { return _SP_CurrentFirstUserToken; } }
            set { lock (SP_CurrentFirstUserToken_locker) { _SP_CurrentFirstUserToken = value; } }
        }
        private Microsoft.SharePoint.SPUserToken _SP_CurrentFirstUserToken;
        private object CurrentFirstUserCredentials_locker = new object();
        /// <summary>
        /// Credentials for the first site. ClientContextCheckAccess stores them after its
        /// client-context login succeeds, and GetListType reuses them for later queries.
        /// </summary>
        public NetworkCredential CurrentFirstUserCredentials {
            get { lock (CurrentFirstUserCredentials_locker) { return _CurrentFirstUserCredentials; } }
            set { lock (CurrentFirstUserCredentials_locker) { _CurrentFirstUserCredentials = value; } }
        }
        NetworkCredential _CurrentFirstUserCredentials;
        private object IsFirstSiteHasGenericType_locker = new object();
        /// <summary>
        /// True when plain credentials worked against the first site, false when the claims helper
        /// path was needed. GetListType reads it to decide whether to hook the helper into each
        /// request.
        /// </summary>
        public bool IsFirstSiteHasGenericType {
            get { lock (IsFirstSiteHasGenericType_locker) { return _IsFirstSiteHasGenericType; } }
            set { lock (IsFirstSiteHasGenericType_locker) { _IsFirstSiteHasGenericType = value; } }
        }
        private bool _IsFirstSiteHasGenericType = true;
        private object CurrentFirstUserSPListCollection_locker = new object();
        /// <summary>
        /// Full list collection of the first site, set by GetAllNesessaryInfoFromSPServer.
        /// GetListType looks lists up in it by title when the server object model is in use.
        /// </summary>
        public SPListCollection CurrentFirstUserSPListCollection {
            get { lock (CurrentFirstUserSPListCollection_locker) { return _CurrentFirstUserSPListCollection; } }
            set { lock (CurrentFirstUserSPListCollection_locker) { _CurrentFirstUserSPListCollection = value; } }
        }
        private SPListCollection _CurrentFirstUserSPListCollection;
        private object CurrentFirstUserListsNamesList_locker = new object();
        /// <summary>
        /// Visible generic lists and document libraries of the first site, with their kind and base
        /// template. Either access check can fill it.
        /// </summary>
        public List<SPListCustomClass> CurrentFirstUserListsNamesList {
            get { lock (CurrentFirstUserListsNamesList_locker) { return _CurrentFirstUserListsNamesList; } }
            set { lock (CurrentFirstUserListsNamesList_locker) { _CurrentFirstUserListsNamesList = value; } }
        }
        private List<SPListCustomClass> _CurrentFirstUserListsNamesList;


        /// <summary>
        /// The second-site fields below mirror the first-site ones and are chosen by the
        /// IsFirstSiteShouldBeChecked flag wherever they are used.
        /// </summary>
        private object SP_CurrentSecondUserToken_locker = new object();
        public Microsoft.SharePoint.SPUserToken CurrentSecondUserToken {
            get { lock (SP_CurrentSecondUserToken_locker) { return _SP_CurrentSecondUserToken; } }
            set { lock (SP_CurrentSecondUserToken_locker) { _SP_CurrentSecondUserToken = value; } }
        }
        private Microsoft.SharePoint.SPUserToken _SP_CurrentSecondUserToken;
        private object CurrentSecondUserCredentials_locker = new object();
        public NetworkCredential CurrentSecondUserCredentials {
            get { lock (CurrentSecondUserCredentials_locker) { return _CurrentSecondUserCredentials; } }
            set { lock (CurrentSecondUserCredentials_locker) { _CurrentSecondUserCredentials = value; } }
        }
        NetworkCredential _CurrentSecondUserCredentials;
        private object IsSecondSiteHasGenericType_locker = new object();
        public bool IsSecondSiteHasGenericType {
            get { lock (IsSecondSiteHasGenericType_locker) { return _IsSecondSiteHasGenericType; } }
            set { lock (IsSecondSiteHasGenericType_locker) { _IsSecondSiteHasGenericType = value; } }
        }
        private bool _IsSecondSiteHasGenericType = true;
        private object CurrentSecondUserSPListCollection_locker = new object();
        public SPListCollection CurrentSecondUserSPListCollection {
            get { lock (CurrentSecondUserSPListCollection_locker) { return _CurrentSecondUserSPListCollection; } }
            set { lock (CurrentSecondUserSPListCollection_locker) { _CurrentSecondUserSPListCollection = value; } }
        }
        private SPListCollection _CurrentSecondUserSPListCollection;
        private object CurrentSecondUserListsNamesList_locker = new object();
        public List<SPListCustomClass> CurrentSecondUserListsNamesList {
            get { lock (CurrentSecondUserListsNamesList_locker) { return _CurrentSecondUserListsNamesList; } }
            set { lock (CurrentSecondUserListsNamesList_locker) { _CurrentSecondUserListsNamesList = value; } }
        }
        private List<SPListCustomClass> _CurrentSecondUserListsNamesList;

        private object FirstSiteConnectionType_locker = new object();
        /// <summary>
        /// Set by CheckAccessToServer before it runs the actual check. It selects the branch
        /// GetListType takes for the first site.
        /// </summary>
        public ConnectionTypes FirstSiteConnectionType {
            get { lock (FirstSiteConnectionType_locker) { return _FirstSiteConnectionType; } }
            set { lock (FirstSiteConnectionType_locker) { _FirstSiteConnectionType = value; } }
        }
        ConnectionTypes _FirstSiteConnectionType;

        private object SecondSiteConnectionType_locker = new object();
        public ConnectionTypes SecondSiteConnectionType {
            get { lock (SecondSiteConnectionType_locker) { return _SecondSiteConnectionType; } }
            set { lock (SecondSiteConnectionType_locker) { _SecondSiteConnectionType = value; } }
        }
        ConnectionTypes _SecondSiteConnectionType;
        #endregion


        #region Internal Helping Fields
        /// <summary>
        /// While true, finishButton_Click asks for a yes/no confirmation before it starts the
        /// procedure.
        /// </summary>
        bool showProcessWarning = true;
        /// <summary>
        /// Pages reached, in first-visit order and without duplicates (see AddToWizardProgress).
        /// getBack steps to the previous entry, side-bar labels are clickable only for pages in
        /// here, and ReportCriticalChanges trims it.
        /// </summary>
        List<IProceedureComponent> WizardProgressList = new List<IProceedureComponent>();

        private object isLoading_locker = new object();
        /// <summary>
        /// True while a loaded settings file is being replayed. Load clears it from a worker
        /// thread, hence the lock. While it is set, updateButtons (introduction and configuration
        /// pages), finishProcess and MakeNextButEnabled leave the Next button as it is instead of
        /// enabling it.
        /// </summary>
        private bool isLoading {
            get { lock (isLoading_locker) { return _isLoading; } }
            set { lock (isLoading_locker) { _isLoading = value; } }
        }

        bool _isLoading = false;
        #endregion

        #region CurrentControlChanging
        public event CurrentControlChangedHandler CurrentControlChanged;
        /// <summary>
        /// The setter raises CurrentControlChanged, with no arguments, after every assignment. Each
        /// navigation path in this class therefore notifies subscribers once the new page is
        /// stored.
        /// </summary>
        private IProceedureComponent currentComponent {
            get {
                return _currentComponent;
            } set {
                _currentComponent = value;
                if (CurrentControlChanged != null) CurrentControlChanged();
            }
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// Handles the window's Loaded event
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
        }

        #region Recheck Steps

        /// --=== MOUSE OVER/OUT ===--
        ///
        private void MouseEntersClickableLinkLabel(object sender, MouseEventArgs e) {
            // Only Labels are handled. The label's content must be a TextBlock with at least one
            // text decoration, as the constructor builds for configuration labels. updateKeyLinks
            // also attaches this handler to the fixed step labels, which must hold the same
            // structure.
            Label s = sender as Label;
            if (s == null) return;
            TextBlock tb = (TextBlock)s.Content;
            // A blue pen of thickness 1 makes the hidden underline visible, so together with the
            // hand cursor the label looks like a link.
            tb.TextDecorations[0].Pen = new Pen(Brushes.Blue, 1);

            s.Cursor = System.Windows.Input.Cursors.Hand;
        }
        private void MouseLeavesClickableLinkLabel(object sender, MouseEventArgs e) {
            Label s = sender as Label;
            if (s == null) return;
            TextBlock tb = (TextBlock)s.Content;
            // Puts back the zero-width black pen from the constructor, which hides the underline
            // again.
            tb.TextDecorations[0].Pen = new Pen(Brushes.Black, 0);

            s.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        
        ///--===  IntroductionLabel_MouseUp CLICK  ===--
        ///
        private void introductionLabel_MouseUp(object sender, MouseButtonEventArgs e) {
            // Side-bar jump to the introduction page. It is ignored when that page is already
            // shown, while the progress or results page is up, or when the page is not in
            // WizardProgressList. Unlike nextButton_Click, it neither adds to the history nor
            // calls Component_Initialize; it only asks the page to re-check readiness.
            if ((currentComponent != introductionComponent) &&
                (currentComponent != progressComponent) && (currentComponent != resultsComponent) 
                && WizardProgressList.IndexOf(introductionComponent) >= 0) // Check if component is availible or not
            {
                this.currentComponent = introductionComponent;
                // All children are cleared, so exactly one page sits in contentGrid after the
                // switch.
                contentGrid.Children.RemoveRange(0, contentGrid.Children.Count);
                contentGrid.Children.Add((UserControl)currentComponent);
                this.updateButtons();
                currentComponent.CheckIfReadyForContinue();
                this.HeaderTitle = currentComponent.KeyText;
                this.HeaderSummaryTitle = currentComponent.SummaryText;
            }
        }
        ///--===  ConfigurationLabel_MouseUp CLICK  ===--
        ///
        private void configurationLabel_MouseUp(object sender, MouseButtonEventArgs e) {
            // The target page comes from the clicked label's Tag. The same guards apply as for the
            // introduction label, so a configuration page opens only if it was reached before.
            if ((currentComponent != (IProceedureComponent)(((Label)sender).Tag)) 
                && (currentComponent != progressComponent) && (currentComponent != resultsComponent)
                && WizardProgressList.IndexOf((IProceedureComponent)(((Label)sender).Tag)) >= 0) // Check if component is availible or not
            {
                this.currentComponent = (IProceedureComponent)(((Label)sender).Tag);
                contentGrid.Children.RemoveRange(0, contentGrid.Children.Count);
                contentGrid.Children.Add((UserControl)currentComponent);
                this.updateButtons();
                currentComponent.CheckIfReadyForContinue();
                this.HeaderTitle = currentComponent.KeyText;
                this.HeaderSummaryTitle = currentComponent.SummaryText;
            }
        }
        ///--===  ConfirmationLabel_MouseUp CLICK  ===--
        ///
        private void confirmationLabel_MouseUp(object sender, MouseButtonEventArgs e) {
            // Because && binds tighter than ||, this reads as (all the usual checks) || e == null.
            // Calling the handler with null event args therefore shows the confirmation page
            // unconditionally, even if it was never reached or the progress page is up.
            if ((currentComponent != confirmationComponent) &&
                (currentComponent != progressComponent) && (currentComponent != resultsComponent) 
                && WizardProgressList.IndexOf((IProceedureComponent)confirmationComponent) >= 0 ||  e == null)  // Third part to force Confirmation comp on browse
            {
                this.currentComponent = confirmationComponent;
                contentGrid.Children.RemoveRange(0, contentGrid.Children.Count);
                contentGrid.Children.Add((UserControl)currentComponent);
                // The summary is rebuilt before the page is shown, so it reflects any settings
                // changed since the last visit.
                confirmationComponent.UpdateConfirmationText();
                this.updateButtons();
                currentComponent.CheckIfReadyForContinue();
                this.HeaderTitle = currentComponent.KeyText;
                this.HeaderSummaryTitle = currentComponent.SummaryText;
            }
        }
        ///--===  ProgressLabel_MouseUp CLICK  ===--
        ///
        private void progressLabel_MouseUp(object sender, MouseButtonEventArgs e) {
        }
        ///--===  ResultsLabel_MouseUp CLICK  ===--
        ///
        private void resultsLabel_MouseUp(object sender, MouseButtonEventArgs e) {
            // The results page opens only after the procedure has completed, and only from the
            // progress page.
            if (proceedureComplete && (currentComponent == progressComponent)) {
                this.currentComponent = resultsComponent;
                contentGrid.Children.RemoveRange(0, contentGrid.Children.Count);
                contentGrid.Children.Add((UserControl)currentComponent);
                this.updateButtons();
                currentComponent.CheckIfReadyForContinue();
                this.HeaderTitle = currentComponent.KeyText;
                this.HeaderSummaryTitle = currentComponent.SummaryText;
            }
        }
        #endregion

        
        ///--===  BackButton_Click CLICK  ===--
        ///
        private void backButton_Click(object sender, RoutedEventArgs e) {
            // getBack returns the entry before the current one in WizardProgressList. With history
            // [Intro, A, C] and C showing, Back shows A. The history is not trimmed, so C stays
            // reachable from the side bar. RemoveAt(0) relies on contentGrid holding a single
            // page.
            currentComponent = getBack(currentComponent);
            contentGrid.Children.RemoveAt(0);
            contentGrid.Children.Add((UserControl)currentComponent);
            this.updateButtons();
            currentComponent.CheckIfReadyForContinue();
            this.HeaderTitle = currentComponent.KeyText;
            this.HeaderSummaryTitle = currentComponent.SummaryText;
        }

        ///--===  NextButton_Click CLICK  ===--
        ///
        private void nextButton_Click(object sender, RoutedEventArgs e) {
            // The current page's NextButtonClicked_Handler can veto the move by returning false,
            // which keeps the user on the page. Otherwise the next page is shown, recorded in the
            // history and initialized. Initialization runs after updateButtons, so a page can
            // still change button states from Component_Initialize.
            if (currentComponent.NextButtonClicked_Handler()) {
                currentComponent = getNext(currentComponent);
                contentGrid.Children.RemoveRange(0, contentGrid.Children.Count);
                contentGrid.Children.Add((UserControl)currentComponent);
                // The confirmation summary is refreshed each time Next lands on it.
                if (currentComponent == confirmationComponent) {
                    confirmationComponent.UpdateConfirmationText();
                }
                AddToWizardProgress(currentComponent);
                this.updateButtons();
                if (currentComponent is IProceedureInitializableComponent) {
                    (currentComponent as IProceedureInitializableComponent).Component_Initialize();
                }
                this.HeaderTitle = currentComponent.KeyText;
                this.HeaderSummaryTitle = currentComponent.SummaryText;
            }
        }

        ///--===  FinishButton_Click CLICK  ===--
        ///
        private void finishButton_Click(object sender, RoutedEventArgs e) {
            // On the confirmation page, Finish starts the run: optional warning, switch to the
            // progress page, record it in the history, then start. processing is set before
            // startProceedure, so cancel and close requests made from then on go through the
            // cancellation path.
            if (currentComponent == confirmationComponent) {
                if (showProcessWarning) {
                    if (MessageBox.Show(this, "Are you sure you wish to continue?\r\n\r\nPerforming this operation may not be reversable or cancellable, and may take considerable time.",
                    Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) {
                        return;
                    }
                }
                currentComponent = getNext(currentComponent);
                contentGrid.Children.RemoveAt(0);
                contentGrid.Children.Add((UserControl)currentComponent);

                AddToWizardProgress(currentComponent);
                this.updateButtons();
                processing = true;
                // Completion comes back later through the finishProcess delegate registered in the
                // constructor.
                progressComponent.startProceedure();
            }
            else if (currentComponent == resultsComponent && !isCanceling) {
                proceedureComplete = true;
                Close();
            }
            else if (currentComponent == resultsComponent) {
                proceedureComplete = true;
                isCanceling = false;
            }
            // The header is rewritten in every branch, including when the click changed nothing.
            this.HeaderTitle = currentComponent.KeyText;
            this.HeaderSummaryTitle = currentComponent.SummaryText;
        }

        /// <summary>
        /// Appends only if absent, so the history keeps first-visit order. With [Intro, A], adding
        /// A again leaves [Intro, A], and adding B gives [Intro, A, B].
        /// </summary>
        private void AddToWizardProgress(IProceedureComponent currentComponent) {
            if (WizardProgressList.IndexOf(currentComponent) < 0)
                WizardProgressList.Add(currentComponent);
        }

        /// <summary>
        /// Sets Back, Next, Finish and Load for the kind of page shown, then refreshes the side
        /// bar. The introduction and configuration branches enable Next only when not loading;
        /// otherwise they leave Next in whatever state it already has.
        /// </summary>
        private void updateButtons() {
            if (currentComponent == confirmationComponent) {
                backButton.IsEnabled = true;
                nextButton.IsEnabled = false;
                finishButton.IsEnabled = true;

                // The Load button is visible only while the introduction page is shown. Settings
                // can therefore only be loaded from the start of the wizard.
                LoadButton.Visibility = System.Windows.Visibility.Collapsed;

            }
            else if (currentComponent == introductionComponent) {
                backButton.IsEnabled = false;
                if (!isLoading) nextButton.IsEnabled = true;
                finishButton.IsEnabled = false;

                LoadButton.IsEnabled = true;
                LoadButton.Visibility = System.Windows.Visibility.Visible;

            }
            else if (currentComponent == progressComponent) {
                backButton.IsEnabled = false;
                // On the progress page, Next becomes usable once the run completes; it leads to
                // the results page through getNext.
                nextButton.IsEnabled = proceedureComplete;
                finishButton.IsEnabled = false;

                LoadButton.Visibility = System.Windows.Visibility.Collapsed;

            }
            else if (currentComponent == resultsComponent) {
                backButton.IsEnabled = false;
                nextButton.IsEnabled = false;
                finishButton.IsEnabled = true;
                // The Finish button keeps the "Finish" caption on the results page; finishProcess
                // sets the same caption when the run ends.
                finishButton.Content = "Finish";

                LoadButton.Visibility = System.Windows.Visibility.Collapsed;

            }
            else {  //standard configuration component
                backButton.IsEnabled = true;
                if (!isLoading) nextButton.IsEnabled = true;
                finishButton.IsEnabled = false;

                LoadButton.Visibility = System.Windows.Visibility.Collapsed;

            }
            updateKeyLinks();
        }

        /// <summary>
        /// Resets every step label to normal weight, then bolds the one for the current page. The
        /// configuration loop matches pages by stack-panel index, which relies on labels and
        /// configurationComponents being in the same order.
        /// </summary>
        private void MarkCurrentComponentLabel() {
            introductionLabel.FontWeight = FontWeights.Normal;
            configurationLabel.FontWeight = FontWeights.Normal;
            UIElementCollection col = ConfigurationStackPanel.Children;
            for (int i = 0; i < col.Count; i++) {
                ((Label)col[i]).FontWeight = FontWeights.Normal;
            }
            confirmationLabel.FontWeight = FontWeights.Normal;
            progressLabel.FontWeight = FontWeights.Normal;
            resultsLabel.FontWeight = FontWeights.Normal;

            if (currentComponent == introductionComponent) {
                introductionLabel.FontWeight = FontWeights.Bold;
            }
            else if (currentComponent == confirmationComponent) {
                confirmationLabel.FontWeight = FontWeights.Bold;
            }
            else if (currentComponent == progressComponent) {
                progressLabel.FontWeight = FontWeights.Bold;
            }
            else if (currentComponent == resultsComponent) {
                resultsLabel.FontWeight = FontWeights.Bold;
            }
            else {
                for (int i = 0; i < col.Count; i++) {
                    if (currentComponent == configurationComponents[i]) {
                        ((Label)col[i]).FontWeight = FontWeights.Bold;
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites each step label's text from its page's KeyText. Pages in WizardProgressList
        /// turn blue and get hover handlers; the others turn black and lose them. It runs at the
        /// end of every updateButtons call and after the run completes.
        /// </summary>
        private void updateKeyLinks() {
            /// Bold label text of current page 
            MarkCurrentComponentLabel();
            /// 1st case - change 'Introduction' text label with links!
            ((TextBlock)introductionLabel.Content).Text = introductionComponent.KeyText;
            if (WizardProgressList.IndexOf(introductionComponent) >= 0) {  // Check if component availible
                ((TextBlock)introductionLabel.Content).Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("Blue"));
                try {
                    // Removing before adding keeps each handler attached at most once, however
                    // often this runs. Delegate equality matches on target and method, so a new
                    // delegate instance still removes an earlier one, and removing a handler that
                    // was never attached does nothing.
                    this.introductionLabel.MouseEnter -= new MouseEventHandler(MouseEntersClickableLinkLabel);
                }
                catch { }
                ;
                this.introductionLabel.MouseEnter += new MouseEventHandler(MouseEntersClickableLinkLabel);
                try {
                    this.introductionLabel.MouseLeave -= new MouseEventHandler(MouseLeavesClickableLinkLabel);
                }
                catch { }
                ;
                this.introductionLabel.MouseLeave += new MouseEventHandler(MouseLeavesClickableLinkLabel);
            }
            else {
                ((TextBlock)introductionLabel.Content).Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("Black"));
                try {
                    this.introductionLabel.MouseEnter -= new MouseEventHandler(MouseEntersClickableLinkLabel);
                }
                catch { }
                ;
                try {
                    this.introductionLabel.MouseLeave -= new MouseEventHandler(MouseLeavesClickableLinkLabel);
                }
                catch { }
                ;
            }

            // 2nd case - change 'Configuration' text label with links!
            UIElementCollection col = ConfigurationStackPanel.Children;
            // Set when at least one configuration page is in the history. It decides the colour of
            // the parent "configuration" label, which itself never gets hover handlers.
            bool isOneAnyConfigurationComponentWhichNavigable = false;
            for (int i = 0; i < col.Count; i++) {
                ((TextBlock)((Label)col[i]).Content).Text = configurationComponents[i].KeyText;
                if (WizardProgressList.IndexOf(configurationComponents[i]) >= 0) {  /// Check if component availible
                    ((TextBlock)((Label)col[i]).Content).Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("Blue"));
                    try {
                        ((Label)col[i]).MouseEnter -= new MouseEventHandler(MouseEntersClickableLinkLabel);
                    }
                    catch { }
                    ;
                    ((Label)col[i]).MouseEnter += new MouseEventHandler(MouseEntersClickableLinkLabel);
                    try {
                        ((Label)col[i]).MouseLeave -= new MouseEventHandler(MouseLeavesClickableLinkLabel);
                    }
                    catch { }
                    ;
                    ((Label)col[i]).MouseLeave += new MouseEventHandler(MouseLeavesClickableLinkLabel);
                    isOneAnyConfigurationComponentWhichNavigable = true;
                }
                else {
                    ((TextBlock)((Label)col[i]).Content).Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("Black"));
                    try {
                        ((Label)col[i]).MouseEnter -= new MouseEventHandler(MouseEntersClickableLinkLabel);
                    }
                    catch { }
                    ;
                    try {
                        ((Label)col[i]).MouseLeave -= new MouseEventHandler(MouseLeavesClickableLinkLabel);
                    }
                    catch { }
                    ;
                }
            }
            if (isOneAnyConfigurationComponentWhichNavigable) // Check if THERES any configuration component which could be reached (only for high-level text, not sub-items)
                ((TextBlock)configurationLabel.Content).Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("Blue"));
            else
                ((TextBlock)configurationLabel.Content).Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("Black"));

            // 3rd case - change 'Confirmation' text label with links!
            ((TextBlock)confirmationLabel.Content).Text = confirmationComponent.KeyText;
            if (WizardProgressList.IndexOf(confirmationComponent) >= 0) { // Check if component is availible
                ((TextBlock)confirmationLabel.Content).Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("Blue"));
                try {
                    this.confirmationLabel.MouseEnter -= new MouseEventHandler(MouseEntersClickableLinkLabel);
                }
                catch { }
                ;
                this.confirmationLabel.MouseEnter += new MouseEventHandler(MouseEntersClickableLinkLabel);
                try {
                    this.confirmationLabel.MouseLeave -= new MouseEventHandler(MouseLeavesClickableLinkLabel);
                }
                catch { }
                ;
                this.confirmationLabel.MouseLeave += new MouseEventHandler(MouseLeavesClickableLinkLabel);
            }
            else {
                ((TextBlock)confirmationLabel.Content).Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("Black"));
                try {
                    this.confirmationLabel.MouseEnter -= new MouseEventHandler(MouseEntersClickableLinkLabel);
                }
                catch { }
                ;
                try {
                    this.confirmationLabel.MouseLeave -= new MouseEventHandler(MouseLeavesClickableLinkLabel);
                }
                catch { }
                ;
            }

            // 4th case - change 'Progress' text label with links!
            ((TextBlock)progressLabel.Content).Text = progressComponent.KeyText;
            // The progress label becomes blue and hover-underlined once the run has started and
            // the progress page has been recorded in the history.
            if (WizardProgressList.IndexOf(progressComponent) >= 0) { // Check if component is availible
                ((TextBlock)progressLabel.Content).Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("Blue"));
                try {
                    this.progressLabel.MouseEnter -= new MouseEventHandler(MouseEntersClickableLinkLabel);
                }
                catch { }
                ;
                this.progressLabel.MouseEnter += new MouseEventHandler(MouseEntersClickableLinkLabel);
                try {
                    this.progressLabel.MouseLeave -= new MouseEventHandler(MouseLeavesClickableLinkLabel);
                }
                catch { }
                ;
                this.progressLabel.MouseLeave += new MouseEventHandler(MouseLeavesClickableLinkLabel);
            }
            else {
                ((TextBlock)progressLabel.Content).Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("Black"));
                try {
                    this.progressLabel.MouseEnter -= new MouseEventHandler(MouseEntersClickableLinkLabel);
                }
                catch { }
                ;
                try {
                    this.progressLabel.MouseLeave -= new MouseEventHandler(MouseLeavesClickableLinkLabel);
                }
                catch { }
                ;
            }

            // 5th case - change 'Results' text label with links!
            ((TextBlock)resultsLabel.Content).Text = resultsComponent.KeyText;
            // The results page enters the history when Next is pressed on the completed progress
            // page, which turns this label into a link.
            if (WizardProgressList.IndexOf(resultsComponent) >= 0) { // Check if component is availible
                ((TextBlock)resultsLabel.Content).Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("Blue"));
                try {
                    this.resultsLabel.MouseEnter -= new MouseEventHandler(MouseEntersClickableLinkLabel);
                }
                catch { }
                ;
                this.resultsLabel.MouseEnter += new MouseEventHandler(MouseEntersClickableLinkLabel);
                try {
                    this.resultsLabel.MouseLeave -= new MouseEventHandler(MouseLeavesClickableLinkLabel);
                }
                catch { }
                ;
                this.resultsLabel.MouseLeave += new MouseEventHandler(MouseLeavesClickableLinkLabel);
            }
            else {
                ((TextBlock)resultsLabel.Content).Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("Black"));
                try {
                    this.resultsLabel.MouseEnter -= new MouseEventHandler(MouseEntersClickableLinkLabel);
                }
                catch { }
                ;
                try {
                    this.resultsLabel.MouseLeave -= new MouseEventHandler(MouseLeavesClickableLinkLabel);
                }
                catch { }
                ;
            }
        }


        /// <summary>
        /// Fixed pages follow a fixed order; configuration pages chain through GetNextPageType. A
        /// result of typeof(DefaultConfirmation) means the confirmation page, whatever its actual
        /// type. Otherwise the first configuration page whose exact runtime type equals the
        /// returned type is chosen, so subclasses do not match. For example, page A returning
        /// typeof(B) yields the B instance. With no match the result is null.
        /// </summary>
        private IProceedureComponent getNext(IProceedureComponent current) {
            if (current == introductionComponent) {
                return configurationComponents[0];
            }
            if (current == confirmationComponent) {
                return progressComponent;
            }
            if (current == progressComponent) {
                return resultsComponent;
            }
            if (current == resultsComponent) {
                return null;
            }
            // Any page that is not one of the four fixed pages is cast to IConfigurationComponent
            // here, so every configuration page must implement it.
            if (((IConfigurationComponent)current).GetNextPageType() == typeof(DefaultConfirmation)) {
                return confirmationComponent;
            }
            for (int i = 0; i < configurationComponents.Count; i++) {
                if (configurationComponents[i].GetType() == ((IConfigurationComponent)current).GetNextPageType()) {
                    return configurationComponents[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the history entry before the current one. For a page at index 0, or a page not
        /// in the history, it returns null.
        /// </summary>
        private IProceedureComponent getBack(IProceedureComponent current) {
            int currentIndex = WizardProgressList.IndexOf(current);
            if (currentIndex > 0)
                return WizardProgressList[currentIndex - 1];
            else
                return null;
        }


        ///--===  CancelButton_Click CLICK  ===--
        ///
        private void cancelButton_Click(object sender, RoutedEventArgs e) {
            // While processing, a confirmed cancel sets isCanceling, starts waitForCancel on a
            // below-normal-priority thread, and then blocks in the modal cancel dialog. ShowDialog
            // keeps dispatching, so the thread's Dispatcher.Invoke calls can hide the dialog and
            // end the wait.
            if (processing) {
                if (MessageBox.Show(this, "Are you sure you want to cancel processing?",
                    Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes) {
                    isCanceling = true;
                    Thread t = new Thread(waitForCancel);
                    t.Name = "Wait for cancel thread";
                    t.Priority = ThreadPriority.BelowNormal;
                    t.Start();
                    cancelDialog.ShowDialog();
                }
            }
            else {
                // When nothing is running, a completed wizard closes at once; otherwise the user
                // is asked first. closeConfirmed is set before Close so Window_Closing does not
                // ask a second time.
                if (proceedureComplete) {
                    closeConfirmed = true;
                    Close();
                }
                else if (MessageBox.Show(this, "Are you sure you want to quit?",
                    Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes) {
                    closeConfirmed = true;
                    Close();
                }
            }
        }

        ///--===  Window_Closing EVENT  ===--
        ///
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // Checks run in a fixed order: an already-confirmed close, then a running procedure,
            // then completion, and otherwise a quit prompt.
            if (closeConfirmed) {
                e.Cancel = false;
            }
            else if (processing) {
                // During processing the close is cancelled whatever the answer. On "Yes" it starts
                // the same cancellation as the Cancel button, and the window stays open while that
                // runs.
                if (MessageBox.Show(this, "Are you sure you want to cancel processing?",
                    Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) {
                    e.Cancel = true;
                }
                else {
                    e.Cancel = true;
                    Thread t = new Thread(waitForCancel);
                    t.Name = "Wait for cancel thread";
                    t.Priority = ThreadPriority.BelowNormal;
                    t.Start();
                    cancelDialog.ShowDialog();
                }
            }
            else if (proceedureComplete) {
                e.Cancel = false;
            }
            else {
                if (MessageBox.Show(this, "Are you sure you want to quit?",
                    Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) {
                    e.Cancel = true;
                }
                else {
                    e.Cancel = false;
                }
            }
        }
        /// <summary>
        /// Runs on the cancel thread. cancelProceedure blocks until the progress page reports
        /// whether it could stop. The cancel dialog is then hidden on the UI thread, which releases
        /// the waiting ShowDialog. Only after that is the failure message shown, so it does not
        /// appear behind the modal dialog.
        /// </summary>
        private void waitForCancel() {
            bool success = progressComponent.cancelProceedure();
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new RefreshDelegate(cancelDialog.Hide));
            if (!success) {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new RefreshDelegate(waitForCancelFail));
            }
        }
        private void waitForCancelFail() {
            MessageBox.Show(this, "Error cancelling proceedure...\r\n\r\nEither the operation cannot be cancelled or the process cannot be terminated at this time; check the user documentation for more information.",
                Title, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
        }

        
        /// <summary>
        /// Runs on the worker thread started by LoadButton_Click, and marshals every UI change
        /// through synchronous Dispatcher.Invoke calls. It walks forward from the current page,
        /// which is the introduction page because the Load button is visible only there. The
        /// introduction component must be a DefaultIntroduction for the animation calls.
        /// </summary>
        private void Load() {
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString()
                    + "\t" + DateTime.Now.ToLongTimeString()
                    + "\tStarting to load all settings from config file");

            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                        new Action(() => {
                                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString()
                                                + "\t" + DateTime.Now.ToLongTimeString()
                                                + "\tStarting to Imitate Passing through Configuration Pages");

                                            ((DefaultIntroduction)this.introductionComponent).StartLoadingAnimation();
                                        })
                                  );

            bool isErrorOcured = false;
            IProceedureComponent curPage = currentComponent;
            // Each page passed is recorded in the history, which makes it reachable. A
            // configuration page that reports CheckIfLoadedCorrectly false ends the walk on that
            // page. So does any other page that is not the confirmation page, including a null
            // from getNext. Example: Intro → A ok → B fails leaves history [Intro, A, B] with B
            // shown.
            while (!isErrorOcured && (curPage != confirmationComponent)) {
                curPage = getNext(curPage);
                AddToWizardProgress(curPage);
                if (curPage is IConfigurationComponent) {
                    isErrorOcured = !((IConfigurationComponent)curPage).CheckIfLoadedCorrectly();
                }
                else if (curPage != confirmationComponent) {
                    isErrorOcured = true;
                }
            }
            // Loading is cleared before the UI update, so updateButtons there may enable Next
            // again. The error and confirmation cases then disable it explicitly.
            isLoading = false;

            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                        new Action(() => {
                                            currentComponent = curPage;
                                            contentGrid.Children.RemoveRange(0, contentGrid.Children.Count);
                                            contentGrid.Children.Add((UserControl)currentComponent);
                                            if (currentComponent == confirmationComponent) {
                                                confirmationComponent.UpdateConfirmationText();
                                            }
                                            AddToWizardProgress(currentComponent);
                                            this.updateButtons();

                                            // Next stays disabled on a failed page, so the user
                                            // has to correct the settings there; on the
                                            // confirmation page Next has no target.
                                            if (isErrorOcured || (currentComponent == confirmationComponent)) {
                                                MakeNextButDisabled();
                                            }
                                            this.HeaderTitle = currentComponent.KeyText;
                                            this.HeaderSummaryTitle = currentComponent.SummaryText;

                                            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString()
                                                + "\t" + DateTime.Now.ToLongTimeString()
                                                + "\tImitation of Passing through Configuration Pages is finished");
                                            ((DefaultIntroduction)this.introductionComponent).StopLoadingAnimation();
                                        })
                                  );
        }
        ///--===  LoadButton_Click CLICK  ===--
        ///
        private void LoadButton_Click(object sender, RoutedEventArgs e) {
            // Loading sequence: pick an XML file, replace CurrentInfo with its contents, let every
            // configuration page take the new settings, hide the deep pages, trim the history back
            // to the introduction page, and then replay the pages on a worker thread through Load.
            // Any exception in these steps lands in the catch below, which logs its message and
            // shows a generic error.
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString()
                + "\t" + DateTime.Now.ToLongTimeString()
                + "\tLoad button has been clicked");
            try {
                System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
                dialog.Multiselect = false;
                dialog.CheckPathExists = true;
                dialog.CheckFileExists = true;
                dialog.Filter = "XML files (*.xml)|*.xml";
                dialog.InitialDirectory = System.IO.Directory.GetCurrentDirectory();
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString()
                        + "\t" + DateTime.Now.ToLongTimeString()
                        + "\tStarting to load settings from File");

                    // The change flag is turned off on the outgoing settings object and turned on
                    // for the one read from the file.
                    this.CurrentInfo.IsHaveAccessToChangeRegisry = false;
                    this.CurrentInfo = InfoForShareSerializator.DeSerializeObject(dialog.FileName);
                    this.CurrentInfo.IsHaveAccessToChangeRegisry = true;
                    for (int i = 0; i < configurationComponents.Count; i++) {
                        if (configurationComponents[i] is IConfigurationComponent) {
                            (configurationComponents[i] as IConfigurationComponent).Component_SaveLoadedSettings();
                        }
                    }
                    this.LoadButton.IsEnabled = false;

                    // Set before the collapse calls and the history trim, because each of those
                    // runs updateButtons. With isLoading true those calls cannot re-enable Next
                    // while the replay is pending.
                    isLoading = true;
                    this.MakeCollapsedComponent(typeof(ProceedureSourceFileInfoConfiguration));
                    this.MakeCollapsedComponent(typeof(ProceedureDestinationFileInfoConfiguration));
                    this.MakeCollapsedComponent(typeof(ListAssociatesConfiguration));
                    this.MakeCollapsedComponent(typeof(ProceedureSecondListConfiguration));
                    // Trims the history to the introduction page, so Load rebuilds it from
                    // scratch. ReportCriticalChanges restores Next to its earlier state, hence the
                    // explicit disable right after.
                    ReportCriticalChanges(introductionComponent);

                    this.MakeNextButDisabled();

                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString()
                        + "\t" + DateTime.Now.ToLongTimeString()
                        + "\tXSettings from File were loaded successfully");

                    // The replay runs off the UI thread, so the loading animation can run while
                    // pages check their loaded settings.
                    Thread t = new Thread(Load);
                    t.Name = "Loading XSettings From File Thread";
                    t.Start();

                    this.LoadButton.IsEnabled = false;
                }
            }
            catch(Exception ex) {
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString()
                    + "\t" + DateTime.Now.ToLongTimeString()
                    + "\tThere is an error occured while loading File '" + ex.Message + "'");
                MessageBox.Show("There is some error occured while loading File. Please contact system administrator for more information",
                                "Process error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        ///--===  Window_KeyDown CLICK  ===--
        /// 
        private void Window_KeyDown(object sender, KeyEventArgs e) {
            // The current page re-checks readiness on every key before the key is interpreted.
            // Backspace acts as Back. Key.Next, the same key as PageDown, or Enter acts as Next,
            // falling back to Finish when Next is disabled. Cancel or Escape acts as Cancel. Each
            // action runs only if its button is enabled, and the handlers receive null event args.
            currentComponent.CheckIfReadyForContinue();
            if (e.Key == Key.Back) {
                if (backButton.IsEnabled) {
                    backButton_Click(this, null);
                }
            }
            else if (e.Key == Key.Next || e.Key == Key.Return) {
                if (nextButton.IsEnabled) {
                    nextButton_Click(this, null);
                }
                else if (finishButton.IsEnabled) {
                    finishButton_Click(this, null);
                }
            }
            else if (e.Key == Key.Cancel || e.Key == Key.Escape) {
                if (cancelButton.IsEnabled) {
                    cancelButton_Click(this, null);
                }
            }
        }
        #endregion

        #region Completion Handling
        /// <summary>
        /// Internal delegate for changing the content of the dialog for logging and processing dialogs
        /// </summary>
        private delegate void RefreshDelegate();

        /// <summary>
        /// Invoked through ProceedureCompleteDelegates when the run ends. Clearing processing and
        /// setting proceedureComplete switches Cancel and window closing back to the plain quit
        /// logic, and lets resultsLabel_MouseUp open the results page. The side-bar refresh goes
        /// through the Dispatcher.
        /// </summary>
        private void finishProcess() {
            finishButton.Content = "Finish";
            if (!isLoading) nextButton.IsEnabled = true;
            proceedureComplete = true;
            processing = false;
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new RefreshDelegate(updateKeyLinks));
        }
        /// <summary>
        /// Forwards result text and per-item errors from the progress page to the results page.
        /// </summary>
        private void changeResultText(string Text, List<ShareErrorsResult> ShareErrors) {
            resultsComponent.ResultTextChange(Text, ShareErrors);
        }
        #endregion

        #region Some changes which influents on configuration components, user can access
        /// <summary>
        /// Make component label configuration visible, if user has access
        /// </summary>
        /// <param name="type">Type of object, containg on page</param>
        public void MakeVisibleComponent(Type type) {
            // Matches on the full type name, so every configuration page of that type is affected.
            // The label is found by the same index in the stack panel.
            UIElementCollection col = ConfigurationStackPanel.Children;
            for (int i = 0; i < configurationComponents.Count; i++) {
                if (configurationComponents[i].GetType().FullName == type.FullName) {
                    ((Label)col[i]).Visibility = System.Windows.Visibility.Visible;
                }
            }
            this.updateButtons();
        }

        /// <summary>
        /// Make component label configuration collapsed
        /// </summary>
        /// <param name="type">Type of object, containg on page</param>
        public void MakeCollapsedComponent(Type type) {
            // Collapsing only hides the side-bar label. The page stays in configurationComponents
            // and getNext can still lead to it.
            UIElementCollection col = ConfigurationStackPanel.Children;
            for (int i = 0; i < configurationComponents.Count; i++) {
                if (configurationComponents[i].GetType().FullName == type.FullName) {
                    ((Label)col[i]).Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            this.updateButtons();
        }
        /// <summary>
        /// Goes through the static ProceedureDialogObject, so it acts on the dialog most recently
        /// constructed rather than on this instance.
        /// </summary>
        public void CollapseDeepConfigPages() {
            ProceedureDialogObject.MakeCollapsedComponent(typeof(ProceedureDestinationFileInfoConfiguration));
            ProceedureDialogObject.MakeCollapsedComponent(typeof(ProceedureSourceFileInfoConfiguration));
            ProceedureDialogObject.MakeCollapsedComponent(typeof(SecondListAuthorizationInfoConfiguration));
            ProceedureDialogObject.MakeCollapsedComponent(typeof(ProceedureSecondListConfiguration));
            ProceedureDialogObject.MakeCollapsedComponent(typeof(ListAssociatesConfiguration));
        }

        /// <summary>
        /// Make Next Button Enable
        /// </summary>
        public void MakeNextButEnabled() {
            // Ignored while a settings file is being replayed, so pages cannot enable Next during
            // loading.
            if (!isLoading) nextButton.IsEnabled = true;
        }

        /// <summary>
        /// Make Next Button Disable
        /// </summary>
        public void MakeNextButDisabled() {
            nextButton.IsEnabled = false;
        }

        /// <summary>
        /// Make Back Button Enable
        /// </summary>
        public void MakeBackButEnabled() {
            backButton.IsEnabled = true;
        }

        /// <summary>
        /// Make Back Button Disable
        /// </summary>
        public void MakeBackButDisabled() {
            backButton.IsEnabled = false;
        }

        /// <summary>
        /// Make Load Button Enable
        /// </summary>
        public void MakeLoadButEnabled() {
            LoadButton.IsEnabled = true;
        }

        /// <summary>
        /// Make Load Button Disable
        /// </summary>
        public void MakeLoadButDisabled() {
            LoadButton.IsEnabled = false;
        }

        /// <summary>
        /// Drops the wizard progress recorded after the given component
        /// </summary>
        /// <param name="sender">source component</param>
        public void ReportCriticalChanges(IProceedureComponent sender) {
            // The Next state is captured first because updateButtons may change it. For the
            // progress or results page, the history is reset to just that page. Otherwise
            // everything after the sender is dropped: [Intro, A, B, Confirm] with sender A becomes
            // RemoveRange(2, 2), giving [Intro, A]. A sender not in the history changes nothing.
            bool isNextClickable = nextButton.IsEnabled;
            if (sender == progressComponent || sender == resultsComponent) {
                WizardProgressList.Clear();
                WizardProgressList.Add(sender);
                updateButtons();
            }
            else {
                int componentIndex = WizardProgressList.IndexOf(sender);
                if (componentIndex >= 0) {
                    WizardProgressList.RemoveRange(componentIndex + 1, WizardProgressList.Count - componentIndex - 1);
                    updateButtons();
                }
            }
            // Restores the captured Next state. Restoring goes through MakeNextButEnabled, so Next
            // stays off while loading.
            if (isNextClickable) MakeNextButEnabled();
            else MakeNextButDisabled();
        }
        #endregion

        #region Some Processes, such as Connection to Site
        /// <summary>
        /// Get a List type for import operaion
        /// </summary>
        /// <param name="ListTitle">List or Library Ttitle</param>
        /// <returns></returns>
        public OperationTypes GetListType(string ListTitle, bool IsFirstSiteShouldBeChecked) {
            #region Serrverr connection part

            // Picks the connection type, authentication kind, credentials and URL of the first or
            // second site, as found by the earlier access check.
            ConnectionTypes connectionType = IsFirstSiteShouldBeChecked ? ProceedureDialogObject.FirstSiteConnectionType : ProceedureDialogObject.SecondSiteConnectionType;
            bool isGenericAuthentication = IsFirstSiteShouldBeChecked ? IsFirstSiteHasGenericType : IsSecondSiteHasGenericType;
            NetworkCredential currentUserCredentials = IsFirstSiteShouldBeChecked ? CurrentFirstUserCredentials : CurrentSecondUserCredentials;
            string siteUrl = IsFirstSiteShouldBeChecked ? CurrentInfo.FirstSiteUrl : CurrentInfo.SecondSiteUrl;
            // In client-context mode every call opens a new context and loads Site to
            // authenticate. Generic sites use the stored credentials directly; the others also
            // hook the claims helper into each outgoing request.
            if (connectionType == ConnectionTypes.ClientContext) {
                using (ClientContext clientContext = new ClientContext(siteUrl)) {
                    if (isGenericAuthentication) {
                        clientContext.Credentials = currentUserCredentials;

                        Site site = clientContext.Site;
                        clientContext.Load(site);
                        clientContext.ExecuteQuery();
                    }
                    else {
                        MsOnlineClaimsHelper helper = new MsOnlineClaimsHelper(siteUrl,
                            currentUserCredentials.UserName, currentUserCredentials.Password);
                        clientContext.ExecutingWebRequest += new EventHandler<WebRequestEventArgs>(helper.clientContext_ExecutingWebRequest);
                        clientContext.Credentials = currentUserCredentials;

                        Site site = clientContext.Site;
                        clientContext.Load(site);
                        clientContext.ExecuteQuery();
                    }
                    // Loads Title, BaseType and Hidden for all lists of the web. The first list
                    // whose title equals ListTitle exactly decides the result; if its type is
                    // neither a document library nor a generic list, the loop stops and the method
                    // returns Null.
                    ListCollection lists = clientContext.Web.Lists;
                    IEnumerable<Microsoft.SharePoint.Client.List> listCollection =
                        clientContext.LoadQuery(lists.Include(list => list.Title, lt => lt.BaseType, lt => lt.Hidden));
                    clientContext.ExecuteQuery();
                    List<String> listNames = new List<string>();
                    foreach (Microsoft.SharePoint.Client.List l in listCollection) {
                        if (l.Title == ListTitle) {
                            if (l.BaseType == BaseType.DocumentLibrary) {
                                return OperationTypes.DocumentLibrary;
                            }
                            if (l.BaseType == BaseType.GenericList) {
                                return OperationTypes.List;
                            }
                            break;
                        }
                    }
                }
            }
            else {
                // In server-object-model mode the list is looked up by title in the collection
                // cached by GetAllNesessaryInfoFromSPServer during SPCheckAccess; the server is
                // not queried again here.
                if (IsFirstSiteShouldBeChecked) {
                    if (CurrentFirstUserSPListCollection[ListTitle].BaseType == SPBaseType.DocumentLibrary) {
                        return OperationTypes.DocumentLibrary;
                    }
                    else if (CurrentFirstUserSPListCollection[ListTitle].BaseType == SPBaseType.GenericList) {
                        return OperationTypes.List;
                    }
                }
                else {
                    if (CurrentSecondUserSPListCollection[ListTitle].BaseType == SPBaseType.DocumentLibrary) {
                        return OperationTypes.DocumentLibrary;
                    }
                    else if (CurrentSecondUserSPListCollection[ListTitle].BaseType == SPBaseType.GenericList) {
                        return OperationTypes.List;
                    }
                }
            }

            // Reached when no matching list is found or the matching list is of another base type.
            return OperationTypes.Null;
            #endregion
        }

        /// <summary>
        /// Get current site info (such as list name and base template etc.)
        /// </summary>
        /// <param name="site"></param>
        /// <param name="spWeb"></param>
        /// <param name="IsFirstSiteShouldBeChecked"></param>
        private void GetAllNesessaryInfoFromSPServer(SPSite site, SPWeb spWeb, bool IsFirstSiteShouldBeChecked) {
            // Keeps only visible generic lists and document libraries for the name list, each with
            // its kind and base template. The full SPListCollection, including hidden and other
            // list types, is stored as well for GetListType.
            List<SPListCustomClass> listNames = new List<SPListCustomClass>(); // Processing Lists
            foreach (SPList SPlist in spWeb.Lists) {
                if ((SPlist.BaseType == SPBaseType.GenericList || SPlist.BaseType == SPBaseType.DocumentLibrary)) {
                    if (!SPlist.Hidden) { // skip hidden lists
                        listNames.Add(new SPListCustomClass(SPlist.Title, SPlist.BaseType == SPBaseType.GenericList ? OperationTypes.List : OperationTypes.DocumentLibrary, SPlist.BaseTemplate));
                    }
                }
            }
            if (IsFirstSiteShouldBeChecked) {
                CurrentFirstUserListsNamesList = listNames;
                CurrentFirstUserSPListCollection = spWeb.Lists;
            }
            else {
                CurrentSecondUserListsNamesList = listNames;
                CurrentSecondUserSPListCollection = spWeb.Lists;
            }
            /// SP server version checking (2010 or 2013)
            /// 
            try {
                // Reading the farm build version doubles as a final probe. A failure is logged,
                // shown to the user and rethrown, so CheckAccessToServer ends up returning its
                // message.
                SPFarm farm = site.WebApplication.Farm;
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString()
                        + "\t" + DateTime.Now.ToLongTimeString()
                        + "\tSharePoint version - " + farm.BuildVersion.ToString());
            }
            catch (Exception ex) {
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString()
                        + "\t" + DateTime.Now.ToLongTimeString()
                        + "\tCan't get a SP server version: '" + ex.Message + "'");
                MessageBox.Show("Error retrieving SharePoint version. See log file for details.", "Error",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                throw ex;
            }
        }

        /// <summary>
        /// MAIN MODULE TO CHECK USER AUTHORIZATION
        /// WITH STANDARD SHAREPOINT LIBRARY
        /// </summary>
        /// <param name="IsFirstSiteShouldBeChecked"></param>
        /// <returns>error message</returns>
        private string SPCheckAccess(bool IsFirstSiteShouldBeChecked) {
            // Server-object-model check for one site; any failure leaves as an exception, which
            // CheckAccessToServer turns into message text.
            string p_siteURL = IsFirstSiteShouldBeChecked ? CurrentInfo.FirstSiteUrl : CurrentInfo.SecondSiteUrl;
            bool isCurrentUserSelected = IsFirstSiteShouldBeChecked ? CurrentInfo.IsFirstCurrentUserSelected : CurrentInfo.IsSecondCurrentUserSelected;

            if (!isCurrentUserSelected) {
                #region Current User isn't Selected
                // user name is divided into login and domain
                string p_login = IsFirstSiteShouldBeChecked ? CurrentInfo.FirstUserLogin : CurrentInfo.SecondUserLogin;
                string p_pass = IsFirstSiteShouldBeChecked ? CurrentInfo.FirstUserPass : CurrentInfo.SecondUserPass;

                string p_domain = "";
                // A login such as "ABC\worker" splits at the first backslash: IndexOf gives 3, the
                // domain becomes Substring(0, 3) = "ABC", and the login becomes Substring(4, 10 -
                // 3 - 1 = 6) = "worker".
                if (p_login.IndexOf('\\') >= 0) {
                    p_domain = p_login.Substring(0, p_login.IndexOf('\\'));
                    p_login = p_login.Substring(p_login.IndexOf('\\') + 1, p_login.Length - p_login.IndexOf('\\') - 1);
                }
                else {
                    // Without a backslash, the domain is that of the account running the
                    // process.
                    p_domain = Environment.UserDomainName;
                }



                SPUserToken currentUserToken = null;
                // The site is first opened as the process account to get the system account token,
                // then reopened with that token. This lets the named user be found in web.AllUsers
                // and their token taken. The password is then checked against the domain with
                // PrincipalContext, and a mismatch throws "Invalid Password".
                using (SPSite site = new SPSite(p_siteURL)) {
                    SPUserToken currentUserELevateToken = site.SystemAccount.UserToken;
                    using (SPSite siteELevated = new SPSite(p_siteURL, currentUserELevateToken)) {
                        // OpenWeb receives the part of the configured URL beyond the site
                        // collection URL. Remove cuts by length only, so this relies on the
                        // configured URL starting with the text of siteELevated.Url.
                        using (SPWeb web = siteELevated.OpenWeb(p_siteURL.Remove(0, siteELevated.Url.Length))) {
                            currentUserToken = web.AllUsers[p_domain + "\\" + p_login].UserToken;

                            PrincipalContext pContext = new PrincipalContext(ContextType.Domain, p_domain);
                            if (!pContext.ValidateCredentials(p_login, p_pass)) {
                                throw new Exception("Invalid Password");
                            }
                        }
                    }
                }
                // The site is opened with the user's own token, so the lists collected in
                // GetAllNesessaryInfoFromSPServer are those that user can see. The token is stored
                // for later use.
                using (SPSite siteWithUserToken = new SPSite(p_siteURL, currentUserToken)) {
                    using (SPWeb web = siteWithUserToken.OpenWeb(p_siteURL.Remove(0, siteWithUserToken.Url.Length))) {

                        GetAllNesessaryInfoFromSPServer(siteWithUserToken, web, IsFirstSiteShouldBeChecked);
                    }
                    if (IsFirstSiteShouldBeChecked) {
                        CurrentFirstUserToken = currentUserToken;
                    }
                    else {
                        CurrentSecondUserToken = currentUserToken;
                    }
                }
                #endregion
            }
            else {
                // With the current user selected, the site is opened as the process identity and
                // the token comes from web.CurrentUser.
                using (SPSite site = new SPSite(p_siteURL)) {
                    using (SPWeb web = site.OpenWeb(p_siteURL.Remove(0, site.Url.Length))) {
                        GetAllNesessaryInfoFromSPServer(site, web, IsFirstSiteShouldBeChecked);
                        if (IsFirstSiteShouldBeChecked) {
                            CurrentFirstUserToken = web.CurrentUser.UserToken;
                        }
                        else {
                            CurrentSecondUserToken = web.CurrentUser.UserToken;
                        }
                    }
                }
            }
            // The single return carries an empty message; every failure in this method surfaces as
            // an exception instead.
            return ""; ;
        }



        /// <summary>
        /// MAIN MODULE TO CHECK USER ACCESS (if there's NO SP server library)
        /// </summary>
        /// <param name="IsFirstSiteShouldBeChecked"></param>
        /// <returns>error message</returns>
        public string ClientContextCheckAccess(bool IsFirstSiteShouldBeChecked) {
            // Client-object-model check for one site. It tries plain credentials first and falls
            // back to the claims helper on a 403. It then loads the visible lists and returns a
            // message only when the version probe fails; connection failures are thrown.
            string siteUrl = IsFirstSiteShouldBeChecked ? CurrentInfo.FirstSiteUrl : CurrentInfo.SecondSiteUrl;
            string login = "";
            string pass = "";
            bool isCurrentUserSelected = IsFirstSiteShouldBeChecked ? CurrentInfo.IsFirstCurrentUserSelected : CurrentInfo.IsSecondCurrentUserSelected;
            if (IsFirstSiteShouldBeChecked) {
                login = CurrentInfo.FirstUserLogin;
                pass = CurrentInfo.FirstUserPass;
            }
            else {
                login = CurrentInfo.SecondUserLogin;
                pass = CurrentInfo.SecondUserPass;
            }
            Site site = null;

            using (ClientContext clientContext = new ClientContext(siteUrl)) {

                NetworkCredential currentUserCredentials = null;
                // With the current user selected, the default credentials for the site's Basic
                // scheme are used; otherwise a NetworkCredential is built from the split login.
                if (isCurrentUserSelected) {
                    currentUserCredentials = CredentialCache.DefaultCredentials.GetCredential(
                                    new Uri(siteUrl), "Basic");
                }
                else {
                    string domain = "";
                    string userLogin = login;
                    if (userLogin.IndexOf('\\') >= 0) {
                        domain = userLogin.Substring(0, userLogin.IndexOf('\\'));
                        userLogin = userLogin.Substring(userLogin.IndexOf('\\') + 1, userLogin.Length - userLogin.IndexOf('\\') - 1);
                    }
                    else {
                        // Without a backslash in the login, the domain is taken from the default
                        // credentials for the site.
                        domain = System.Net.CredentialCache.DefaultCredentials.GetCredential(
                                       new Uri(siteUrl), "Basic").Domain;
                    }
                    currentUserCredentials = new NetworkCredential(userLogin, pass, domain);
                }
                
                // Loading Site tests the credentials. On success the site is marked as
                // generic-authentication and the credentials are stored for GetListType.
                try {
                    clientContext.Credentials = currentUserCredentials;

                    site = clientContext.Site;
                    clientContext.Load(site);
                    clientContext.ExecuteQuery();
                    if (IsFirstSiteShouldBeChecked) {
                        IsFirstSiteHasGenericType = true;
                        CurrentFirstUserCredentials = currentUserCredentials;
                    }
                    else {
                        IsSecondSiteHasGenericType = true;
                        CurrentSecondUserCredentials = currentUserCredentials;
                    }
                }
                catch (Exception ex) {
                    // Only a failure whose message equals this exact 403 text triggers the claims
                    // path; every other failure is rethrown. In that path the full, unsplit login
                    // string is passed with the password, and the helper is attached to each
                    // request of this context.
                    if (ex.Message == "The remote server returned an error: (403) Forbidden.") {
                        if (isCurrentUserSelected) {
                            currentUserCredentials = CredentialCache.DefaultCredentials.GetCredential(
                                new Uri(siteUrl), "Basic");
                        }
                        else {
                            currentUserCredentials = new NetworkCredential(login, pass);
                        }

                        MsOnlineClaimsHelper helper = new MsOnlineClaimsHelper(siteUrl,
                            currentUserCredentials.UserName, currentUserCredentials.Password);
                        clientContext.ExecutingWebRequest += new EventHandler<WebRequestEventArgs>(helper.clientContext_ExecutingWebRequest);
                        clientContext.Credentials = currentUserCredentials;

                        
                        site = clientContext.Site;
                        clientContext.Load(site);
                        
                        try {
                            clientContext.ExecuteQuery();
                        } catch (Exception client_ex) {
                            // A null-reference message from the claims attempt is reported as a
                            // 401 message instead; any other failure is rethrown unchanged.
                            if (client_ex.Message == "Object reference not set to an instance of an object.") {
                                throw new Exception("The remote server returned an error: (401) Unauthorized.");
                            } else {
                                throw client_ex;
                            }
                        }
                        
                        // Success through the helper marks the site as non-generic, so GetListType
                        // hooks the helper again on later calls.
                        if (IsFirstSiteShouldBeChecked) {
                            IsFirstSiteHasGenericType = false;
                            CurrentFirstUserCredentials = currentUserCredentials;
                        }
                        else {
                            IsSecondSiteHasGenericType = false;
                            CurrentSecondUserCredentials = currentUserCredentials;
                        }
                    }
                    else {
                        throw ex;
                    }
                }

                // BaseTemplate is loaded too, so each name entry carries its template. The numeric
                // template goes through the client enum's name and is then converted to the server
                // enum type.
                ListCollection clientLists = clientContext.Web.Lists;
                IEnumerable<Microsoft.SharePoint.Client.List> clientListsCollection =
                    clientContext.LoadQuery(clientLists.Include(list => list.Title, lt => lt.BaseType, lt => lt.Hidden, Listt => Listt.BaseTemplate));
                clientContext.ExecuteQuery();
                List<SPListCustomClass> listNames = new List<SPListCustomClass>(); // Processing Lists
                foreach (Microsoft.SharePoint.Client.List l in clientListsCollection) {
                    if ((l.BaseType == Microsoft.SharePoint.Client.BaseType.GenericList || l.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary)) {
                        if (!l.Hidden) { // skip hidden lists
                            listNames.Add(new SPListCustomClass(l.Title, l.BaseType == Microsoft.SharePoint.Client.BaseType.GenericList ? OperationTypes.List : OperationTypes.DocumentLibrary, (SPListTemplateType)Enum.Parse(typeof(Microsoft.SharePoint.Client.ListTemplateType), ((Microsoft.SharePoint.Client.ListTemplateType)l.BaseTemplate).ToString())));
                        }
                    }
                }

                // Only the name list is stored in this mode; the SPListCollection properties stay
                // as they were, and GetListType queries the server again instead.
                if (IsFirstSiteShouldBeChecked) {
                    CurrentFirstUserListsNamesList = listNames;
                }
                else {
                    CurrentSecondUserListsNamesList = listNames;
                }

                /// SP server version checking (2010 or 2013)
                ///
                try {
                    // The server version is only logged. If it cannot be read, the method returns
                    // the error message rather than throwing.
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString()
                            + "\t" + DateTime.Now.ToLongTimeString()
                            + "\tSharePoint version - " + clientContext.ServerVersion.Major.ToString());
                }
                catch (Exception ex) {
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString()
                            + "\t" + DateTime.Now.ToLongTimeString()
                            + "\tCan't get a SP server version: '" + ex.Message + "'");
                    MessageBox.Show("Error retrieving SharePoint version. See log file for details.", "Error",
                                MessageBoxButton.OK, MessageBoxImage.Error);
                    return ex.Message;
                }
            }
            return "";
        }

        /// <summary>
        /// Checker for 'SPChechAccess' and 'ClientContextCheckAccess' methods
        /// </summary>
        /// <param name="IsFirstSiteShouldBeChecked"></param>
        /// <returns></returns>
        public string CheckAccessToServer(bool IsFirstSiteShouldBeChecked, bool isDiscussionMode = false) {
            // The site is probed with the server object model first; when that works, the
            // connection type is set and SPCheckAccess runs. Any exception in that inner block
            // whose message contains "The Web application at <url> could not be found", including
            // one from SPCheckAccess, switches the site to client-context mode. Other exceptions
            // are rethrown, then logged by the outer catch and returned as message text.
            string siteUrl = IsFirstSiteShouldBeChecked ? CurrentInfo.FirstSiteUrl : CurrentInfo.SecondSiteUrl;
            #region Provide conversion here
            string sharingResult = "";
            try {
                try {
                    // SP connection check
                    if(isDiscussionMode) {
                        // Discussion mode forces the client-context path by throwing the exact
                        // message the fallback looks for.
                        throw new Exception("The Web application at " + siteUrl + " could not be found");
                    }
                    // Constructing and disposing SPSite is only a probe: it throws when the URL is
                    // not served by a reachable web application.
                    using (SPSite site = new SPSite(siteUrl)) {
                    }
                    
                    // The connection type is recorded before the check runs, so it stays set even
                    // if the check then fails.
                    if (IsFirstSiteShouldBeChecked) {
                        FirstSiteConnectionType = ConnectionTypes.SPSiteConnection;
                    }
                    else {
                        SecondSiteConnectionType = ConnectionTypes.SPSiteConnection;
                    }
                    sharingResult = SPCheckAccess(IsFirstSiteShouldBeChecked);
                }
                catch (Exception ex) {
                    if (ex.Message.Contains("The Web application at " + siteUrl + " could not be found")) {
                        // No SP site here
                        if (IsFirstSiteShouldBeChecked) {
                            FirstSiteConnectionType = ConnectionTypes.ClientContext;
                        }
                        else {
                            SecondSiteConnectionType = ConnectionTypes.ClientContext;
                        }

                        // Exceptions from the client-context check escape the inner catch and are
                        // logged and returned by the outer one.
                        sharingResult = ClientContextCheckAccess(IsFirstSiteShouldBeChecked);
                    }
                    else {
                        throw ex;
                    }
                }
            }
            catch (Exception ex) {
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString()
                        + "\t" + DateTime.Now.ToLongTimeString()
                        + "\tConnection to server failed with exception: '" + ex.Message + "'");
                return ex.Message;
            }
            return sharingResult;
            #endregion
        }
        #endregion

        #region public interface
        /// <summary>
        /// Main Information Introductive components object
        /// </summary>
        public IProceedureComponent IntroductionComponent {
            get {
                return introductionComponent;
            }
        }

        /// <summary>
        /// List of all existing configuration components
        /// </summary>
        public List<IProceedureComponent> ConfigurationComponents {
            get {
                // Returns a new list each time, so callers cannot add or remove wizard pages
                // through it.
                List<IProceedureComponent> compList = new List<IProceedureComponent>();
                for (int i = 0; i < configurationComponents.Count; i++) {
                    compList.Add(configurationComponents[i]);
                }
                return compList;
            }
        }
        /// <summary>
        /// Confirmation component object
        /// </summary>
        public IProceedureComponent ConfirmationComponent {
            get {
                return confirmationComponent;
            }
        }

        /// <summary>
        /// Process information component object
        /// </summary>
        public IProceedureProcessComponent ProgressComponent {
            get {
                return progressComponent;
            }
        }

        /// <summary>
        /// Result component object
        /// </summary>
        public IProceedureComponent ResultsComponent {
            get {
                return resultsComponent;
            }
        }

        /// <summary>
        /// Header Summary Title text
        /// </summary>
        public string HeaderSummaryTitle {
            get {
                // The header texts are stored as label content; the getters return that content's
                // string form.
                return HeadingSummaryLabel.Content.ToString();
            } set {
                HeadingSummaryLabel.Content = value;
            }
        }

        /// <summary>
        /// Header Title text
        /// </summary>
        public string HeaderTitle {
            get {
                return headingLabel.Content.ToString();
            } set {
                headingLabel.Content = value;
            }
        }
        #endregion
        #region Private Variables
        /// <summary>
        /// Page references are assigned once in the constructor, and navigation compares them by
        /// reference.
        /// </summary>
        IProceedureComponent introductionComponent;
        List<IProceedureComponent> configurationComponents;
        IConfirmationComponent confirmationComponent;
        IProceedureProcessComponent progressComponent;
        IProceedureResultComponent resultsComponent;
        IProceedureComponent _currentComponent;
        /// <summary>
        /// Set by finishProcess, and by Finish on the results page. It permits closing without a
        /// prompt and gates the results label.
        /// </summary>
        bool proceedureComplete = false;
        /// <summary>
        /// True from the Finish click that starts the run until finishProcess. While it is set,
        /// Cancel and window closing go through the cancellation path.
        /// </summary>
        bool processing = false;
        /// <summary>
        /// Set by cancelButton_Click just before Close, so Window_Closing lets the window go
        /// without asking again.
        /// </summary>
        bool closeConfirmed = false;
        /// <summary>
        /// Set when the user confirms a cancel with the Cancel button. It turns the next Finish on
        /// the results page into a no-close click and is cleared there.
        /// </summary>
        bool isCanceling = false;
        /// <summary>
        /// Modal wait dialog shown during cancellation and hidden by waitForCancel through the
        /// Dispatcher.
        /// </summary>
        TryCancelDialog cancelDialog;
        #endregion
    }
}
