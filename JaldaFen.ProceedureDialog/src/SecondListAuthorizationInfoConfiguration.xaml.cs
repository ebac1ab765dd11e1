using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using System.Security;
using Microsoft.SharePoint.Administration;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Net;

namespace JaldaFen.ProceedureDialog
{
	/// <summary>
	/// Interaction logic for SecondListAuthorizationInfoConfiguration.xaml
	/// </summary>
	public partial class SecondListAuthorizationInfoConfiguration : UserControl, IProceedureInitializableComponent, IConfigurationComponent
	{
		private List<ResultDelegate> resultDelegates = new List<ResultDelegate>();
		
		private Dictionary<string, UrlsRegestryHelper.Credentials> Urls = new Dictionary<string, UrlsRegestryHelper.Credentials>();

		/// <summary>
		/// Keeps each saved site's address linked to its sign-in data. The key order becomes the
		/// order of the drop-down list and of the saved slots.
		/// </summary>
		public SecondListAuthorizationInfoConfiguration()
		{
			InitializeComponent();
			// Read old urls and logins from registry
			UrlsRegestryHelper.ReadUrlsFromReg(ref Urls);
			SiteUrlCB.ItemsSource = Urls.Keys;	// Add urls to drop down list

			SiteUrlCB.Loaded += new RoutedEventHandler(delegate { 
				// The ComboBox has no TextChanged event of its own, so the handler is attached to
				// the edit box inside its template. That box exists only after the template is
				// applied, which is why this runs on Loaded.
				TextBox EditableTextBox = SiteUrlCB.Template.FindName("PART_EditableTextBox", SiteUrlCB) as TextBox;
				if (EditableTextBox != null) 
				{
					// Renaming the edit box lets AuthorizeInfoTB_TextChanged route its events to
					// the "SiteUrlCB" case by Name.
					EditableTextBox.Name = "SiteUrlCB";
					try
					{
						// Detaching first stops the handler from being attached twice if Loaded
						// fires again. Removing a handler that was never attached does nothing.
						EditableTextBox.TextChanged -= AuthorizeInfoTB_TextChanged;		// I don't need this event to be emmited when SelectedIndex is changed by hands
					}
					catch {}					
					// Clearing and then restoring the selection makes the edit box text change
					// once the handler is attached. That pushes the initially selected address
					// into CurrentInfo.
					int tmp = SiteUrlCB.SelectedIndex;
					SiteUrlCB.SelectedIndex = -1;
					EditableTextBox.TextChanged += AuthorizeInfoTB_TextChanged;
					SiteUrlCB.SelectedIndex = tmp;
				}
			});			
		}

		#region event Handlers
		// If current user is selected - custom username stack panel should be disabled
		private void CurrentUserRB_Checked(object sender, RoutedEventArgs e)
		{
			if (CustomUserStackPanel != null)
			{
				CustomUserStackPanel.IsEnabled = false;
			}
			if (ProceedureDialog.ProceedureDialogObject != null)
			{
				ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsSecondCurrentUserSelected = true;
				ReportCriticalChanges();
				ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
			}
			CheckIfReadyForContinue();
		}

		// same but oppsite
		private void CustomUserRB_Checked(object sender, RoutedEventArgs e)
		{
			if (CustomUserStackPanel != null)
			{
				CustomUserStackPanel.IsEnabled = true;
			}
			if (ProceedureDialog.ProceedureDialogObject != null)
			{
				ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsSecondCurrentUserSelected = false;
				ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondUserLogin = LoginTB.Text;
				ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondUserPass = PassPB.Password;
				ReportCriticalChanges();
				ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
			}
			CheckIfReadyForContinue();
		}
		#endregion

		// While loading this dialog we don't change CurretnInfo.SecondUserLogin and CurretnInfo.UserPass
		// but just loads them from Config pages above this
		private bool isLoading = false;

		/// <summary>
		/// Copies the saved login, password and user mode into CurrentInfo and the UI, but only
		/// when the typed address matches a saved one exactly and isLoading is false.
		/// </summary>
		private void SetLoadedCredentials()
		{
			if (!isLoading && ((List<string>)Urls.Keys.ToList()).IndexOf(SiteUrlCB.Text) >= 0)
			{
				ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondUserLogin = Urls[SiteUrlCB.Text].Login;
				// Each value is assigned only when it differs, so unchanged fields do not raise
				// their change events again.
				if (LoginTB.Text != ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondUserLogin)
					LoginTB.Text = ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondUserLogin;
				ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondUserPass = Urls[SiteUrlCB.Text].Password;
				if (PassPB.Password != ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondUserPass)
					PassPB.Password = ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondUserPass;
				ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsSecondCurrentUserSelected = Urls[SiteUrlCB.Text].IsCurrentUserSelected;
				if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsSecondCurrentUserSelected)
				{
					if (CurrentUserRB.IsChecked == false)
					{
						CurrentUserRB.IsChecked = true;
						// The Checked handler is called directly with null event args, so it must
						// not use the args.
						CurrentUserRB_Checked(CurrentUserRB, null);
					}
				}
				else
				{
					if (CustomUserRB.IsChecked == false)
					{
						CustomUserRB.IsChecked = true;
						CustomUserRB_Checked(CustomUserRB, null);
					}
				}
				SiteUrlCB.Focus();
			}
		}

		// If any textbos with login/password/site address are changed
		private void AuthorizeInfoTB_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Only the site URL edit box and LoginTB reach this handler. They are told apart by
			// Name.
			switch (((TextBox)sender).Name)
			{
				case "SiteUrlCB":		// ComboBox has no TextChanged event that reacts on _EditableTextBox_ TextChanged
				{
					if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl != SiteUrlCB.Text)
					{
						ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl = SiteUrlCB.Text;
						SetLoadedCredentials();
						ReportCriticalChanges();
						ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
					}
					// if url text is present - hide warning image
					if (SiteUrlCB.Text != "")
						SiteUrlWarningImage.Visibility = Visibility.Collapsed;
					break;
				}
				case "LoginTB":
				{
					ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondUserLogin = LoginTB.Text;
					ReportCriticalChanges();
					ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
					break;
				}
			}
			CheckIfReadyForContinue();
		}

		private void PassPB_PasswordChanged(object sender, RoutedEventArgs e)
		{
			ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondUserPass = PassPB.Password;
			ReportCriticalChanges();
			ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
			CheckIfReadyForContinue();
		}

		// This information should be known on any NextButtonPressed so we cannot just return new ProceedureSecondListConfiguration() we should fill all fields of
		// ProceedureDialog.ProceedureDialogObject.CurrentInfo before. This function does just this.
		private void ReportCriticalChanges()
		{
			ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
		}

		// This function is released IProceedureInitializableComponent interface
		// it is called to set control's UI to the state defined in ProceedureDialog.ProceedureDialogObject.CurrentInfo
		public void Component_LoadSettings()
		{
			SiteUrlWarningImage.Visibility = Visibility.Collapsed;
			// An address already in CurrentInfo takes priority. Without one, the first saved
			// address is selected, and this does not happen while isLoading is set.
			if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl != null && ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl != "")
			{
				if ((string)SiteUrlCB.SelectedItem != ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl)
				{
					SiteUrlCB.Text = ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl;
				}				
			}
			// We have many urls in our registry and must choose the first from the list
			else if (Urls.Count > 0 && !isLoading)
				SiteUrlCB.SelectedIndex = 0;
			SetLoadedCredentials();
			if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsSecondCurrentUserSelected)
			{
				if (CurrentUserRB.IsChecked == false)
				{
					CurrentUserRB.IsChecked = true;
					CurrentUserRB_Checked(CurrentUserRB, null);
				}
			}
			else
			{
				if (CustomUserRB.IsChecked == false)
				{
					CustomUserRB.IsChecked = true;
					CustomUserRB_Checked(CustomUserRB, null);
				}
			}
		}

		// When we go to other (previous or next) dialog configuration page this function is called So control loaded his state from Proceedure.Dialog object, user changed something
		// and now component should save his state to Proceedure.Dialog object. In this function we should save state of the controls not to ProceedureDialog.ProceedureDialogObject.CurrentInfo
		// but to something that must be saved between starts pofr the variant this componetn is used. If it is used once - just left this method blank
		public void Component_SaveLoadedSettings()
		{

		}
		#region IProceedureInitializableComponent Members

		// This function define which type is next to this type
		public Type GetNextPageType()
		{
			return typeof(ProceedureSecondListConfiguration);
		}

		// If true, Dialog can download from sharepoint site main parameters (i.e. ListName, MaxResults, UseCustomQuery ...)
		public bool CheckIfLoadedCorrectly()
		{
			// While isLoading is true, SetLoadedCredentials does nothing. The second site's login
			// and password from the loaded settings are copied into the boxes instead of the saved
			// ones, before Component_LoadSettings, whose "Custom user" check copies the boxes back.
			isLoading = true;		// We want to load only info whether username is current or not and user's username and password from our registry
			
			// Let's just kick fill our fields with ProceedureDialog.ProceedureDialogObject.CurrentUserInfo.FirstAuthorizeInfo.SiteUrl like but isLoading = true so
			// this fields are possibly setted by something getted from our registry				
			this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate 
			{
				if (LoginTB.Text != ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondUserLogin) 
					LoginTB.Text = ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondUserLogin;
				if (PassPB.Password != ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondUserPass) 
					PassPB.Password = ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondUserPass;
				Component_LoadSettings();
				NextButtonClicked_Handler();
			}));
				

				// An empty second address fails the check and shows the warning image.
				if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl == null || ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl == "")
				{
					this.Dispatcher.Invoke(DispatcherPriority.Normal,new Action(delegate { SiteUrlWarningImage.Visibility = Visibility.Visible; }));
					isLoading = false;
					return false;
				}

			isLoading = false;
			return true;
		}

		// Called when user pressed "Finish" button and is going to start sitefilescopy of sendreport
		public void Component_Initialize()
		{
			// A settings file for a job without a second site loads this address as null.
			if ((ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl ?? "").Length <= "http://".Length || 
				ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl.Substring(0, "http://".Length) != "http://" 
				&& ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl.Substring(0, "https://".Length) != "https://")
				ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl = "http://" + ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondSiteUrl;
			// Next is disabled first. Component_LoadSettings then triggers the change handlers,
			// which call CheckIfReadyForContinue to re-enable it when the input is complete.
			ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
			Component_LoadSettings();
		}

		/// <summary>
		/// Represents text for HTML summary of this dialog
		/// </summary>
		public string KeyText
		{
			get { return "Second List Authorization Info"; }
		}

		public string SummaryText
		{
			get { return "Specify SharePoint site address and login information."; }
		}

		// Should this step be hided in critical report dialog
		public bool isShouldBeHidedWhileCriticalReport
		{
			get { return false; }
		}

		// "next" button clicked on this dialog
		public bool NextButtonClicked_Handler()
		{
			// udate config
			if ((SiteUrlCB.Text.Length <= "http://".Length) || (((SiteUrlCB.Text.Substring(0, "http://".Length) != "http://") 
				&& (((SiteUrlCB.Text.Substring(0, "https://".Length) != "https://"))))))
				SiteUrlCB.Text = "http://" + SiteUrlCB.Text;
			UrlsRegestryHelper.ReadUrlsFromReg(ref Urls);	// the first site's page may have saved to the list since this page was built
			// Removing an existing entry lets it be written again in slot 0, so the most recent
			// address always comes first and never appears twice.
			if (((List<string>)Urls.Keys.ToList()).IndexOf(SiteUrlCB.Text) >= 0)
			{
				Urls.Remove(SiteUrlCB.Text);
			}
			Utility.MyReg reg = new Utility.MyReg("FenmeBex\\" + ProgrammInfo.ProgrammName);
			// The saved list holds at most 10 entries. For example, with 12 other saved addresses
			// the count is min(10, 13) = 10, so slot 0 gets the current address and slots 1 to 9
			// get the first nine others.
			reg["SavedUrls\\Count"] = (Math.Min(10, Urls.Count + 1));
			UrlsRegestryHelper.AddUrlToReg(reg, 0, SiteUrlCB.Text, ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsSecondCurrentUserSelected,
				ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondUserLogin, ProceedureDialog.ProceedureDialogObject.CurrentInfo.SecondUserPass);
			// Slot i takes the (i-1)th remaining key. Entries past the cap are not written.
			for (int i = 1; i < Math.Min(10, Urls.Count + 1); i ++)
				UrlsRegestryHelper.AddUrlToReg(reg, i, Urls.Keys.ToList()[i - 1], Urls[Urls.Keys.ToList()[i - 1]].IsCurrentUserSelected,
					Urls[Urls.Keys.ToList()[i - 1]].Login, Urls[Urls.Keys.ToList()[i - 1]].Password);
			// Reading the registry again makes the drop-down match what was saved.
			UrlsRegestryHelper.ReadUrlsFromReg(ref Urls);
			// Setting ItemsSource to null first makes the ComboBox rebuild its items even if the
			// same Keys collection is assigned again.
			SiteUrlCB.ItemsSource = null;
			SiteUrlCB.ItemsSource = Urls.Keys;
			SiteUrlCB.SelectedIndex = 0;

			// Now we have this data in our ProceedureDialog.CurrentInfo object and we can report critical changes this way
			ReportCriticalChanges();
			return true;
		}
		

		// Should "next" button be clickable or not
		public void CheckIfReadyForContinue()
		{
			// With no Parent the page is not shown, and the Next button is left alone.
			if (this.Parent != null)
			{
				if (SiteUrlCB.Text == null || SiteUrlCB.Text == "")
				{
					ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
					return;
				}
				// Custom sign-in needs both a login and a password. Current-user sign-in needs
				// only the address.
				if (CurrentUserRB.IsChecked.Value == false)
				{
					if (LoginTB.Text == "")
					{
						ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
						return;
					}
					if (PassPB.Password == "")
					{
						ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
						return;
					}
				}
				ProceedureDialog.ProceedureDialogObject.MakeNextButEnabled();
			}
		}

		#endregion
	}
}
