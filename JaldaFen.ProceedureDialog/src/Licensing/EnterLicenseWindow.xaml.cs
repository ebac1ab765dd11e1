/*
 * Lets the user type a license key, checks it through the LicenseInfo passed in, and only when the
 * result is Active stores the key, calls UpdateLicense and reports which license type was
 * activated. Expired and other results show an error and leave the window open for another try.
 * Escape and Return go through the same handlers as the Cancel and Activate buttons.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using FenmeBex.Licensing;

namespace JaldaFen.ProceedureDialog.Licensing {
    /// <summary>
    /// Логика взаимодействия для EnterLicenseWindow.xaml
    /// </summary>
    public partial class EnterLicenseWindow : Window {
        //	Common license information for current product
        private LicenseInfo licenseInfo;

        /// <summary>
        /// The caller's LicenseInfo is kept and changed in place, so the caller sees the new key
        /// after the window closes.
        /// </summary>
        public EnterLicenseWindow(LicenseInfo _licenseInfo, System.Windows.Window parent)
        {
            InitializeComponent();
            //	Set Window icon
            Uri iconUri = new Uri("icons\\icons_import.ico", UriKind.RelativeOrAbsolute);
            var iconStream = Application.GetResourceStream(iconUri).Stream;
            var iconDecoder = new IconBitmapDecoder(iconStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            this.Icon = iconDecoder.Frames[0];
            //	Save license info
            licenseInfo = _licenseInfo;
          
			// Centers on the parent. For example, a parent at Left 100 with ActualWidth 800 and a
			// window Width of 400 gives 100 + 400 - 200 = 300.
			this.Left = parent.Left + (parent.ActualWidth/2) - (this.Width/2);
            this.Top = parent.Top + (parent.ActualHeight / 2) - (this.Height / 2);
        }
        //	License info system is initialized, so we may activate entered key
        private void Activate_But_Click(object sender, RoutedEventArgs e) {
            KeyValidationTypes res = licenseInfo.ValidateKey(LicenseKey_TB.Text);
            if(res == KeyValidationTypes.Active) {
                //	Key is valid
                licenseInfo.Key = LicenseKey_TB.Text;
                licenseInfo.UpdateLicense();
                string messg = "";
                // For any type other than User or Trial, messg stays empty and the box shows no
                // text.
                switch(licenseInfo.Type) {
                    case LicenseType.User:
                        messg = "You successfully activated the program.";
                        break;
                    case LicenseType.Trial:
                        messg = "You successfully activated trial version of the program.";
                        break;
                }
                if(MessageBox.Show(messg, "", MessageBoxButton.OK,MessageBoxImage.Information)==MessageBoxResult.OK) {
                    Close();
                }
            } else {
                // Every result other than Active or Expired gets the generic wrong-key message.
                if(res == KeyValidationTypes.Expired) {
                    MessageBox.Show("You have entered expired license key. Please type another key", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                } else {
                    MessageBox.Show("You have entered wrong license key. Please check typed key", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void Cancel_But_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            LicenseKey_TB.Focus();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e) {
            if(e.Key == Key.Escape) {
                // Null is passed as the event args because neither handler reads them.
                Cancel_But_Click(this, null);
            } else
                if(e.Key == Key.Return) {
                    Activate_But_Click(this, null);
                }
        }
    }
}
