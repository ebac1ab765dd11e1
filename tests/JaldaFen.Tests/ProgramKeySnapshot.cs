using System;
using System.Collections.Generic;
using JaldaFen.ProceedureDialog;
using Microsoft.Win32;

namespace JaldaFen.Tests
{
    /// <summary>
    /// Leaves the program's registry key (HKCU\Software\FenmeBex\&lt;program&gt;: licence, last
    /// settings, saved addresses) as a test found it. The key's values and subkeys are saved when
    /// the test starts and written back over whatever the test left when it ends; a vendor key that
    /// was not there is removed again.
    /// </summary>
    internal sealed class ProgramKeySnapshot : IDisposable
    {
        private const string VendorKeyPath = @"Software\FenmeBex";
        private static readonly string KeyPath = VendorKeyPath + @"\" + ProgrammInfo.ProgrammName;

        private readonly bool vendorKeyExisted;
        private readonly List<KeyValuePair<string, Dictionary<string, object>>> keys = new List<KeyValuePair<string, Dictionary<string, object>>>();

        public ProgramKeySnapshot()
        {
            using (RegistryKey vendorKey = Registry.CurrentUser.OpenSubKey(VendorKeyPath))
            {
                vendorKeyExisted = vendorKey != null;
            }
            Save(KeyPath);
        }

        private void Save(string path)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
            {
                if (key == null)
                {
                    return;
                }
                Dictionary<string, object> values = new Dictionary<string, object>();
                foreach (string name in key.GetValueNames())
                {
                    values[name] = key.GetValue(name);
                }
                keys.Add(new KeyValuePair<string, Dictionary<string, object>>(path, values));
                foreach (string subKeyName in key.GetSubKeyNames())
                {
                    Save(path + @"\" + subKeyName);
                }
            }
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(vendorKeyExisted ? KeyPath : VendorKeyPath, false);
            foreach (KeyValuePair<string, Dictionary<string, object>> key in keys)
            {
                using (RegistryKey restored = Registry.CurrentUser.CreateSubKey(key.Key))
                {
                    foreach (KeyValuePair<string, object> value in key.Value)
                    {
                        restored.SetValue(value.Key, value.Value);
                    }
                }
            }
        }
    }
}
