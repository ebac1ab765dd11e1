/*
 * Tests the licence rules through LicenseInfo. A helper builds a keyless licence whose trial began
 * a given number of days ago, and the day-count tests read TrialDaysLeft and TrialIsExpired from
 * it. The remaining tests read the registry back to check what the constructor stored or left out.
 */
using System;
using FenmeBex.Licensing;
using JaldaFen.ProceedureDialog;
using Microsoft.Win32;
using Utility;
using Xunit;

namespace JaldaFen.Tests
{
    /// <summary>
    /// The licence rules: the 30-day trial counted from the start date kept in the registry, and
    /// the refusal of keys that are in no licence bin.
    /// </summary>
    [Collection("Registry")]
    public class LicensingTests : IDisposable
    {
        private static readonly string LicenseKeyPath = @"Software\FenmeBex\" + ProgrammInfo.ProgrammName + @"\LicenseInfo";

        private readonly ProgramKeySnapshot programKey = new ProgramKeySnapshot();

        /// <summary>
        /// The snapshot field is created before this body, so the deleted LicenseInfo key comes
        /// back at Dispose. Deleting it means no start date or key is left over from an earlier
        /// run.
        /// </summary>
        public LicensingTests()
        {
            Registry.CurrentUser.DeleteSubKeyTree(LicenseKeyPath, false);
        }

        public void Dispose()
        {
            programKey.Dispose();
        }

        /// <summary>
        /// An empty key with no further strings gives a trial licence. A fractional day count moves
        /// the start date back by part of a day.
        /// </summary>
        private static LicenseInfo TrialStartedDaysAgo(double days)
        {
            return new LicenseInfo("", DateTime.Now.AddDays(-days), new string[0]);
        }

        [Fact]
        public void NoKey_RunsAsTrial()
        {
            Assert.Equal(LicenseType.Trial, TrialStartedDaysAgo(0).Type);
        }

        [Fact]
        public void Trial_CountsOnlyWholeDays()
        {
            // Starting 29.5 days back leaves 1 day, not 0.5: the expected value treats the elapsed
            // time as 29 whole days out of 30.
            LicenseInfo license = TrialStartedDaysAgo(29.5);

            Assert.Equal(1, license.TrialDaysLeft);
            Assert.False(license.TrialIsExpired);
        }

        [Fact]
        public void Trial_ExpiresAfterThirtyDays()
        {
            // Exactly 30 days elapsed gives 0 days left, and that already counts as expired.
            LicenseInfo license = TrialStartedDaysAgo(30);

            Assert.Equal(0, license.TrialDaysLeft);
            Assert.True(license.TrialIsExpired);
        }

        [Fact]
        public void Trial_StartDateIsKeptInRegistry()
        {
            DateTime started = DateTime.Now.AddDays(-12);
            // Drops the fraction of a second so that the start date parsed back from its stored
            // text can equal the original.
            started = started.AddTicks(-(started.Ticks % TimeSpan.TicksPerSecond));
            new LicenseInfo("", started, new string[0]);

            // Read back as the introduction page does at the next start.
            MyReg registry = new MyReg(@"FenmeBex\" + ProgrammInfo.ProgrammName);
            DateTime stored;
            Assert.True(DateTime.TryParse((string)registry[@"LicenseInfo\InstallationTime"], out stored));
            Assert.Equal(started, stored);
            // 12 days elapsed out of 30 leaves 18.
            Assert.Equal(18, new LicenseInfo("", stored, new string[0]).TrialDaysLeft);
        }

        [Fact]
        public void UnknownKey_IsRefused_GivesNoLicenceAndIsNotStored()
        {
            Assert.Equal(KeyValidationTypes.Wrong, new LicenseInfo().ValidateKey("AAAA-BBBB-CCCC-DDDD"));
            LicenseInfo license = new LicenseInfo("AAAA-BBBB-CCCC-DDDD", DateTime.Now, new string[0]);

            Assert.Equal(LicenseType.None, license.Type);
            // Besides being refused, the unknown key must leave no ActiveKey value behind.
            Assert.Null(new MyReg(@"FenmeBex\" + ProgrammInfo.ProgrammName)[@"LicenseInfo\ActiveKey"]);
        }
    }
}
