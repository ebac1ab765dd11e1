/*
 * Shows the wizard's introduction page: it loads an animated image for a loading indicator, reads
 * license state from the registry, and uses that state to set the license message and to enable or
 * disable the dialog's Next and Load buttons. Component_Initialize must run before
 * UpdateLicenseInfo or CheckIfReadyForContinue, because both read licenseInfo, which stays null
 * until then. The activate button opens a license window on the same LicenseInfo object and then
 * re-runs both steps against it.
 */
using System;
using System.IO;
using System.Windows.Controls;
using FenmeBex.Licensing;
using Utility;

namespace JaldaFen.ProceedureDialog
{
    /// <summary>
    /// Interaction logic for DefaultIntroduction.xaml
    /// </summary>
    public partial class DefaultIntroduction : UserControl, IProceedureInitializableComponent
    {
        /// <summary>
        /// Built in Component_Initialize and null before that call, so every license method below
        /// depends on it having run first.
        /// </summary>
        private LicenseInfo licenseInfo;

        public DefaultIntroduction()
        {
            InitializeComponent();
            // A failure to load the image is shown in a message box and written to the log, but it
            // is not rethrown. The control still constructs, and the status text keeps its prior
            // value.
            try
            {
                // The gif is read as an application resource and drawn by a Windows Forms picture
                // box, which stretches it to fit.
                System.Uri resourceLocater = new Uri("icons\\loading.gif", System.UriKind.RelativeOrAbsolute);
                Stream stream = System.Windows.Application.GetResourceStream(resourceLocater).Stream;
                pictureBoxLoading.Image = new System.Drawing.Bitmap(stream);
                pictureBoxLoading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
                StatusTB.Text = "Loading";
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error loading image 'loading.gif'. See log file for details.", "Error",
                                               System.Windows.MessageBoxButton.OK,
                                               System.Windows.MessageBoxImage.Error);
                // Each log line is the short date, a tab, the long time, a tab, and then the
                // message with the exception text.
                LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" +
                                                          DateTime.Now.ToLongTimeString() +
                                                          "\tLoading image 'loading.gif' failed with exception: '" +
                                                          ex.Message + "'");
            }
        }

        public void StartLoadingAnimation()
        {
            LoadingGrid.Visibility = System.Windows.Visibility.Visible;
        }

        public void StopLoadingAnimation()
        {
            // Collapsed takes the grid out of layout as well as hiding it.
            LoadingGrid.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Sets the label text and the activate button's visibility from the license type. Any type
        /// not listed leaves both as they were. For example, a trial with TrialDaysLeft of 12 reads
        /// "... 12 of the 30 day(s) left."
        /// </summary>
        private void UpdateLicenseInfo()
        {
            switch (licenseInfo.Type)
            {
                case LicenseType.User:
                    LicenseInfo_Lab.Content = "This is registered version of the product.";
                    Activate_But.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case LicenseType.Trial:
                    LicenseInfo_Lab.Content = "This is trial version of the product. " + licenseInfo.TrialDaysLeft +
                                              " of the 30 day(s) left.";
                    Activate_But.Visibility = System.Windows.Visibility.Visible;
                    break;
                case LicenseType.None:
                    LicenseInfo_Lab.Content = "A trial version of the product has expired.";
                    Activate_But.Visibility = System.Windows.Visibility.Visible;
                    break;
            }
        }

        private void Activate_But_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            JaldaFen.ProceedureDialog.Licensing.EnterLicenseWindow licenseWindow = new JaldaFen.ProceedureDialog.Licensing.EnterLicenseWindow(licenseInfo, ProceedureDialog.ProceedureDialogObject);
            // ShowDialog blocks until the license window closes, so the refresh below runs only
            // after it is dismissed.
            licenseWindow.ShowDialog();
            UpdateLicenseInfo();
            CheckIfReadyForContinue();
        }

        #region IProceedureInitializableComponent Members

        public void Component_Initialize()
        {
            // Reads values under a registry path built from the program name. The active key and
            // the used-key list fall back to empty strings when they read back as null.
            MyReg registry = new MyReg(@"FenmeBex\" + ProgrammInfo.ProgrammName);
            string keyActive = (string)registry[@"LicenseInfo\ActiveKey"] ?? "";
            // Used keys are stored as one semicolon-separated string, and empty entries are
            // dropped. For example, "A;;B;" gives two keys, A and B.
            string[] keysUsed = ((string)registry[@"LicenseInfo\UsedKeys"] ?? "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            DateTime installationTime;
            // A missing or unparsable installation time is taken as the current time, which counts
            // the install as having just happened.
            if (!DateTime.TryParse((string)registry[@"LicenseInfo\InstallationTime"], out installationTime))
            {
                installationTime = DateTime.Now;
            }
            licenseInfo = new LicenseInfo(keyActive, installationTime, keysUsed);

            UpdateLicenseInfo();

            CheckIfReadyForContinue();
        }

        #endregion

        #region IProceedureViewable Members

        public string KeyText
        {
            get
            {
                return "Introduction";
            }
        }

        public string SummaryText
        {
            get
            {
                return "This wizard helps you to migrate data between SharePoint lists, document libraries and the file system.";
            }
        }

        #endregion

        #region IProceedureComponent Members

        public bool NextButtonClicked_Handler()
        {
            // The introduction page has nothing to validate, so Next always proceeds.
            return true;
        }

        public void CheckIfReadyForContinue()
        {
            // Mirrors UpdateLicenseInfo. A user license enables both buttons, a trial enables them
            // unless TrialIsExpired, and no license disables them. Any other type leaves the
            // buttons unchanged.
            switch (licenseInfo.Type)
            {
                case LicenseType.User:
                    ProceedureDialog.ProceedureDialogObject.MakeNextButEnabled();
                    ProceedureDialog.ProceedureDialogObject.MakeLoadButEnabled();
                    break;
                case LicenseType.Trial:
                    if (licenseInfo.TrialIsExpired)
                    {
                        ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                        ProceedureDialog.ProceedureDialogObject.MakeLoadButDisabled();
                    }
                    else
                    {
                        ProceedureDialog.ProceedureDialogObject.MakeNextButEnabled();
                        ProceedureDialog.ProceedureDialogObject.MakeLoadButEnabled();
                    }
                    break;
                case LicenseType.None:
                    ProceedureDialog.ProceedureDialogObject.MakeNextButDisabled();
                    ProceedureDialog.ProceedureDialogObject.MakeLoadButDisabled();
                    break;
            }
        }

        #endregion
    }
}
