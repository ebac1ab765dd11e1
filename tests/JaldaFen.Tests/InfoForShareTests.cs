/*
 * Checks that the wizard's settings survive a restart through the registry. One test writes
 * settings through an InfoForShare whose registry flag is on and reads them back with
 * GetFromRegistry. The other shows that, without the flag, nothing is stored.
 */
using JaldaFen.ProceedureDialog;
using Microsoft.Win32;
using Utility;
using Xunit;

namespace JaldaFen.Tests
{
    /// <summary>
    /// The wizard's shared settings: the last-used settings kept in the registry.
    /// </summary>
    [Collection("Registry")]
    public class InfoForShareTests : System.IDisposable
    {
        private static readonly string ProgramKeyPath = @"Software\FenmeBex\" + ProgrammInfo.ProgrammName;

        private readonly ProgramKeySnapshot programKey = new ProgramKeySnapshot();

        /// <summary>
        /// The snapshot field is initialised before this body runs, so both deletions are undone at
        /// Dispose. Removing the two subkeys makes each test start with no stored settings or saved
        /// addresses.
        /// </summary>
        public InfoForShareTests()
        {
            Registry.CurrentUser.DeleteSubKeyTree(ProgramKeyPath + @"\LastSettings", false);
            Registry.CurrentUser.DeleteSubKeyTree(ProgramKeyPath + @"\SavedUrls", false);
        }

        public void Dispose()
        {
            programKey.Dispose();
        }

        [Fact]
        public void SettingsChangedInTheWizard_ComeBackAtTheNextStart()
        {
            MyReg reg = new MyReg(@"FenmeBex\" + ProgrammInfo.ProgrammName);
            // A count of 1 makes index 0 the saved address that is read. No password is set on
            // info, so the expected FirstUserPass can only come from this entry.
            reg["SavedUrls\\Count"] = 1;
            UrlsRegestryHelper.AddUrlToReg(reg, 0, "http://portal/sites/team", false, @"CONTOSO\jdoe", "pw;1");
            InfoForShare info = new InfoForShare();
            // Set before the other properties so that the setters below write through to the
            // registry.
            info.IsHaveAccessToChangeRegisry = true;
            info.FirstSiteUrl = "http://portal/sites/team";
            info.FirstUserLogin = @"CONTOSO\jdoe";
            info.TargetOperationType = OperationTypes.DocumentLibrary;
            info.FieldSeparator = ";";
            info.IsCSVFileContainsHeadings = true;

            InfoForShare restored = InfoForShare.GetFromRegistry();

            Assert.Equal("http://portal/sites/team", restored.FirstSiteUrl);
            Assert.Equal("pw;1", restored.FirstUserPass);
            Assert.Equal(OperationTypes.DocumentLibrary, restored.TargetOperationType);
            Assert.Equal(";", restored.FieldSeparator);
            Assert.True(restored.IsCSVFileContainsHeadings);
        }

        [Fact]
        public void SettingsSetWhileLoadingAFile_AreNotStored()
        {
            InfoForShare info = new InfoForShare();
            info.FirstSiteUrl = "http://other";

            // The access flag is never set, so nothing is stored and the missing value reads back
            // as an empty string, not null.
            Assert.Equal("", InfoForShare.GetFromRegistry().FirstSiteUrl);
        }
    }
}
