using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace JaldaFen.ProceedureDialog {
    /// <summary>
    /// Interaction logic for AuthorizationInfoConfiguration.xaml
    /// </summary>
    public partial class AuthorizationInfoConfiguration : UserControl, IProceedureInitializableComponent, IConfigurationComponent {
        public AuthorizationInfoConfiguration() {
            InitializeComponent();

            // Field initializers run before this body, so Urls already exists when it is passed by
            // reference to be filled with the saved addresses.
            UrlsRegestryHelper.ReadUrlsFromReg(ref Urls);

            SiteUrlCB.ItemsSource = Urls.Keys;
            // The combo box's inner text box comes from its template, so it can only be found and
            // hooked once the control has loaded.
            SiteUrlCB.Loaded += delegate(object param0, RoutedEventArgs param1)
            {
                TextBox editableTextBox = SiteUrlCB.Template.FindName("PART_EditableTextBox", SiteUrlCB) as TextBox;
                if (editableTextBox != null)
                {
                    // The rename makes the switch in AuthorizeInfoTB_TextChanged route this text
                    // box's events to its "SiteUrlCB" case.
                    editableTextBox.Name = "SiteUrlCB";
                    try
                    {
                        // Removing the handler first means a repeated Loaded event does not attach
                        // it twice.
                        editableTextBox.TextChanged -= this.AuthorizeInfoTB_TextChanged;
                    }
                    catch
                    { }
                    // Clearing and then restoring the selection after subscribing changes the text
                    // again, so the handler runs once for the current selection.
                    int selectedIndex = SiteUrlCB.SelectedIndex;
                    SiteUrlCB.SelectedIndex = -1;
                    editableTextBox.TextChanged += this.AuthorizeInfoTB_TextChanged;
                    SiteUrlCB.SelectedIndex = selectedIndex;
                }
            };
        }

        /// <summary>
        /// The null checks cover Checked firing while the page or dialog is still being built.
        /// </summary>
        private void CurrentUserRB_Checked(object sender, RoutedEventArgs e) {
            if (CustomUserStackPanel != null) {
                CustomUserStackPanel.IsEnabled = false;
            }
            if (ProceedureDialog.ProceedureDialogObject != null) {
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsFirstCurrentUserSelected = true;
                this.ReportCriticalChanges();
                ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
            }
            CheckIfReadyForContinue();
        }

        /// <summary>
        /// Whatever is already typed into the boxes becomes the custom credentials as soon as this
        /// mode is chosen.
        /// </summary>
        private void CustomUserRB_Checked(object sender, RoutedEventArgs e) {
            if (CustomUserStackPanel != null) {
                CustomUserStackPanel.IsEnabled = true;
            }
            if (ProceedureDialog.ProceedureDialogObject != null) {
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsFirstCurrentUserSelected = false;
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstUserLogin = LoginTB.Text;
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstUserPass = PassPB.Password;
                this.ReportCriticalChanges();
                ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
            }
            CheckIfReadyForContinue();
        }

        /// <summary>
        /// Runs only when the address text exactly matches a saved key and no load is being
        /// replayed. It then copies that entry's login, password and mode into CurrentInfo and the
        /// controls. Controls are written only when their value differs, which avoids raising extra
        /// change events.
        /// </summary>
        private void SetLoadedCredentials() {
            if (!this.isLoading && Urls.Keys.ToList().IndexOf(SiteUrlCB.Text) >= 0) {
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstUserLogin = Urls[SiteUrlCB.Text].Login;
                if (LoginTB.Text != ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstUserLogin) {
                    LoginTB.Text = ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstUserLogin;
                }
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstUserPass = Urls[SiteUrlCB.Text].Password;
                if (PassPB.Password != ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstUserPass) {
                    PassPB.Password = ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstUserPass;
                }
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsFirstCurrentUserSelected = Urls[SiteUrlCB.Text].IsCurrentUserSelected;
                if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsFirstCurrentUserSelected) {
                    if (!CurrentUserRB.IsChecked.GetValueOrDefault() && CurrentUserRB.IsChecked.HasValue) {
                        CurrentUserRB.IsChecked = true;
                        this.CurrentUserRB_Checked(this.CurrentUserRB, null);
                    }
                }
                else {
                    if (!CustomUserRB.IsChecked.GetValueOrDefault() && CustomUserRB.IsChecked.HasValue) {
                        CustomUserRB.IsChecked = true;
                        this.CustomUserRB_Checked(this.CustomUserRB, null);
                    }
                }
                this.SiteUrlCB.Focus();
            }
        }
        /// <summary>
        /// Set by CheckIfLoadedCorrectly for the length of a replay, so that saved registry
        /// credentials and the default selection do not replace the values being loaded.
        /// </summary>
        private bool isLoading = false;

        private void AuthorizeInfoTB_TextChanged(object sender, TextChangedEventArgs e) {
            // Dispatches on the sender's Name: the renamed combo text box or LoginTB. Any other
            // sender still reaches the readiness check below.
            switch ((sender as TextBox).Name) {
                case ("SiteUrlCB"):
                    // The comparison stops repeated work when the text is reset to the same
                    // address, as when Component_LoadSettings sets the same value.
                    if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl != SiteUrlCB.Text) {
                        ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl = SiteUrlCB.Text;
                        SetLoadedCredentials();
                        this.ReportCriticalChanges();
                        ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
                    }
                    // The warning is only hidden here. It is shown by CheckIfLoadedCorrectly when
                    // no address was loaded.
                    if (SiteUrlCB.Text != "") {
                        SiteUrlWarningImage.Visibility = Visibility.Collapsed;
                    }
                    break;
                case ("LoginTB"):
                    ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstUserLogin = LoginTB.Text;
                    this.ReportCriticalChanges();
                    ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
                    break;
                default:
                    break;
            }
            CheckIfReadyForContinue();
        }

        private void PassPB_PasswordChanged(object sender, RoutedEventArgs e) {
            ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstUserPass = PassPB.Password;
            this.ReportCriticalChanges();
            ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
            CheckIfReadyForContinue();
        }


        /// <summary>
        /// Called on every change of address, mode, login or password, and again after Next is
        /// handled.
        /// </summary>
        private void ReportCriticalChanges() {
            ProceedureDialog.ProceedureDialogObject.MakeCollapsedComponent(typeof(ProceedureSourceFileInfoConfiguration));
            ProceedureDialog.ProceedureDialogObject.MakeCollapsedComponent(typeof(ProceedureDestinationFileInfoConfiguration));

            ProceedureDialog.ProceedureDialogObject.MakeCollapsedComponent(typeof(ListAssociatesConfiguration));
            ProceedureDialog.ProceedureDialogObject.MakeCollapsedComponent(typeof(ProceedureSecondListConfiguration));
        }

        private List<ResultDelegate> resultDelegates = new List<ResultDelegate>();
        /// <summary>
        /// Maps each saved address to its stored mode, login and password. It is reloaded from the
        /// registry before and after each save.
        /// </summary>
        private Dictionary<string, UrlsRegestryHelper.Credentials> Urls = new Dictionary<string, UrlsRegestryHelper.Credentials>();

        #region IProceedureComponent 成员

        /// <summary>
        /// Restores the page from CurrentInfo. A stored address is typed into the combo box;
        /// without one, the first saved address is selected unless a load is being replayed.
        /// </summary>
        public void Component_LoadSettings() {
            SiteUrlWarningImage.Visibility = Visibility.Collapsed;

            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl != null && ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl != "") {
                if ((string)SiteUrlCB.SelectedItem != ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl) {
                    SiteUrlCB.Text = ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl;
                }
            }
            else {
                if (Urls.Count > 0 && !this.isLoading) {
                    SiteUrlCB.SelectedIndex = 0;
                }
            }

            // A matching saved entry may override the mode here. The radio buttons are then
            // brought in line with the final value in CurrentInfo.
            SetLoadedCredentials();

            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsFirstCurrentUserSelected) {
                if (!CurrentUserRB.IsChecked.GetValueOrDefault() && CurrentUserRB.IsChecked.HasValue) {
                    CurrentUserRB.IsChecked = true;
                    this.CurrentUserRB_Checked(this.CurrentUserRB, null);
                }
            }
            else {
                if (!CustomUserRB.IsChecked.GetValueOrDefault() && CustomUserRB.IsChecked.HasValue) {
                    CustomUserRB.IsChecked = true;
                    this.CustomUserRB_Checked(this.CustomUserRB, null);
                }
            }
        }


        public void Component_SaveLoadedSettings() { }

        public Type GetNextPageType() {
            return typeof(ProceedureTypeConfiguration);
        }





        #endregion

        #region IProceedureInitializableComponent 成员

        /// <summary>
        /// Dispatcher.Invoke runs the block synchronously on the UI thread, so this can be called
        /// from another thread. It replays the stored settings, saves them as if Next were clicked,
        /// and reports failure when no address is present.
        /// </summary>
        public bool CheckIfLoadedCorrectly() {
            isLoading = true;
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() => {
                // The loaded login and password go into the boxes first, because checking
                // "Custom user" in Component_LoadSettings copies the boxes into CurrentInfo.
                if (LoginTB.Text != ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstUserLogin) {
                    LoginTB.Text = ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstUserLogin;
                }
                if (PassPB.Password != ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstUserPass) {
                    PassPB.Password = ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstUserPass;
                }
                Component_LoadSettings();
                NextButtonClicked_Handler();
            }));
            // For example, an empty FirstSiteUrl shows the warning icon and returns false.
            // isLoading is cleared on both paths.
            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl == null || ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl == "") {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() => {
                    SiteUrlWarningImage.Visibility = Visibility.Visible;
                }));
                isLoading = false;
                return false;
            }
            isLoading = false;
            return true;
        }

        #endregion

        public string KeyText {
            get {
                return "Authorization Info";
            }
        }

        public string SummaryText {
            get {
                return "Specify SfenmeBex site address and login information.";
            }
        }

        /// <summary>
        /// False keeps this page visible when critical changes are reported.
        /// </summary>
        public bool isShouldBeHidedWhileCriticalReport {
            get {
                return false;
            }
        }

        #region IProceedureInitializableComponent 成员

        public void Component_Initialize() {
            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl.Length <= "http://".Length || (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl.Substring(0, "http://".Length) != "http://" &&
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl.Substring(0, "https://".Length) != "https://"))
            {
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl = "http://" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstSiteUrl;
            }
            // Next starts disabled. The text and radio updates in Component_LoadSettings re-enable
            // it through CheckIfReadyForContinue once the required fields are filled.
            ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
            this.Component_LoadSettings();
        }

        #endregion



        /// <summary>
        /// Applies the same scheme prefix rule as Component_Initialize, then rewrites the saved
        /// address list in the registry with the current address first.
        /// </summary>
        public bool NextButtonClicked_Handler() {
            if (SiteUrlCB.Text.Length <= "http://".Length || (SiteUrlCB.Text.Substring(0, "http://".Length) != "http://" &&
                SiteUrlCB.Text.Substring(0, "https://".Length) != "https://"))
            {
                SiteUrlCB.Text = "http://" + SiteUrlCB.Text;
            }

            // The list is re-read so it matches the registry, and the current address is dropped
            // so it is not stored twice.
            UrlsRegestryHelper.ReadUrlsFromReg(ref Urls);
            if (Urls.Keys.ToList().IndexOf(SiteUrlCB.Text) >= 0) {
                Urls.Remove(SiteUrlCB.Text);
            }

            var key = new Utility.MyReg(@"FenmeBex\" + ProgrammInfo.ProgrammName);
            // Example: with 12 other saved addresses, Count becomes Math.Min(10, 13) = 10. Slot 0
            // holds the current address and slots 1 to 9 hold the first nine remaining keys in
            // dictionary order.
            key["SavedUrls\\Count"] = (int)(Math.Min(10, Urls.Count + 1));
            UrlsRegestryHelper.AddUrlToReg(key, 0, SiteUrlCB.Text, ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsFirstCurrentUserSelected,
                ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstUserLogin, ProceedureDialog.ProceedureDialogObject.CurrentInfo.FirstUserPass);
            for (int i = 1; i < Math.Min(10, Urls.Count + 1); ++i) {
                UrlsRegestryHelper.AddUrlToReg(key, i, Urls.Keys.ToList()[i - 1], Urls[Urls.Keys.ToList()[i - 1]].IsCurrentUserSelected,
                    Urls[Urls.Keys.ToList()[i - 1]].Login, Urls[Urls.Keys.ToList()[i - 1]].Password);
            }

            UrlsRegestryHelper.ReadUrlsFromReg(ref Urls);

            // Setting the source to null first makes the combo box rebuild its items from the
            // refreshed Keys collection.
            SiteUrlCB.ItemsSource = null;
            SiteUrlCB.ItemsSource = Urls.Keys;
            SiteUrlCB.SelectedIndex = 0;

            this.ReportCriticalChanges();
            return true;
        }




        /// <summary>
        /// Does nothing while the page has no parent. An empty address always disables Next. In
        /// custom-user mode an empty login or password also disables it; otherwise Next is enabled.
        /// </summary>
        public void CheckIfReadyForContinue() {
            if (this.Parent != null) {
                if (SiteUrlCB.Text == null || SiteUrlCB.Text == "") {
                    ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                    return;
                }
                if (!CurrentUserRB.IsChecked.Value) {
                    if (LoginTB.Text == "") {
                        ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                        return;
                    }
                    if (PassPB.Password == "") {
                        ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                        return;
                    }
                }
                ProceedureDialog.ProceedureDialogObject.MakeNextButEnabled();
            }
        }


    }
}
