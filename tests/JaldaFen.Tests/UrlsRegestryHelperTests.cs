/*
 * Tests the saved site addresses. Each test writes entries with AddUrlToReg through a MyReg on the
 * program's key and sets SavedUrls\Count. It then reads the list back through ReadUrls, which
 * wraps the ref call of ReadUrlsFromReg.
 */
using System;
using System.Collections.Generic;
using JaldaFen.ProceedureDialog;
using Microsoft.Win32;
using Utility;
using Xunit;

namespace JaldaFen.Tests
{
    /// <summary>
    /// The saved site addresses: written by the authorization pages through AddUrlToReg under the
    /// program's key, read back by ReadUrlsFromReg with their scrambled passwords.
    /// </summary>
    [Collection("Registry")]
    public class UrlsRegestryHelperTests : IDisposable
    {
        private static readonly string SavedUrlsKeyPath = @"Software\FenmeBex\" + ProgrammInfo.ProgrammName + @"\SavedUrls";

        private readonly MyReg reg = new MyReg(@"FenmeBex\" + ProgrammInfo.ProgrammName);

        private readonly ProgramKeySnapshot programKey = new ProgramKeySnapshot();

        /// <summary>
        /// The snapshot field is initialised before this body, so deleting SavedUrls here is undone
        /// at Dispose. Every test therefore starts with no saved addresses.
        /// </summary>
        public UrlsRegestryHelperTests()
        {
            Registry.CurrentUser.DeleteSubKeyTree(SavedUrlsKeyPath, false);
        }

        public void Dispose()
        {
            programKey.Dispose();
        }

        private static Dictionary<string, UrlsRegestryHelper.Credentials> ReadUrls()
        {
            // Passed in as null. The empty-list test expects a dictionary back, not null, so
            // ReadUrlsFromReg supplies it through the ref argument.
            Dictionary<string, UrlsRegestryHelper.Credentials> urls = null;
            UrlsRegestryHelper.ReadUrlsFromReg(ref urls);
            return urls;
        }

        [Fact]
        public void NothingSaved_GivesEmptyList()
        {
            Assert.Empty(ReadUrls());
        }

        [Fact]
        public void SavedUrl_ComesBackWithLoginAndPassword()
        {
            // A count of 1 makes index 0 the only entry read.
            reg["SavedUrls\\Count"] = 1;
            UrlsRegestryHelper.AddUrlToReg(reg, 0, "http://portal", false, @"CONTOSO\jdoe", "Secret pass 1!");

            UrlsRegestryHelper.Credentials credentials = ReadUrls()["http://portal"];

            Assert.False(credentials.IsCurrentUserSelected);
            Assert.Equal(@"CONTOSO\jdoe", credentials.Login);
            Assert.Equal("Secret pass 1!", credentials.Password);
        }

        [Fact]
        public void CurrentUserWithoutPassword_ComesBackWithoutCredentials()
        {
            reg["SavedUrls\\Count"] = 1;
            // With the current user chosen, no login or password is passed, and both are expected
            // back as null.
            UrlsRegestryHelper.AddUrlToReg(reg, 0, "http://portal", true, null, null);

            UrlsRegestryHelper.Credentials credentials = ReadUrls()["http://portal"];

            Assert.True(credentials.IsCurrentUserSelected);
            Assert.Null(credentials.Login);
            Assert.Null(credentials.Password);
        }

        [Fact]
        public void Count_LimitsTheUrlsRead()
        {
            UrlsRegestryHelper.AddUrlToReg(reg, 0, "http://first", false, "a", "1");
            UrlsRegestryHelper.AddUrlToReg(reg, 1, "http://second", false, "b", "2");
            // Set after both entries are written, so the count alone, not the entries present,
            // limits the read to index 0.
            reg["SavedUrls\\Count"] = 1;

            Dictionary<string, UrlsRegestryHelper.Credentials> urls = ReadUrls();

            Assert.Equal(new List<string> { "http://first" }, new List<string>(urls.Keys));
        }
    }
}
