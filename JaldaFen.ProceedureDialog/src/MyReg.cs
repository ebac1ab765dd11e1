using Microsoft.Win32;

namespace Utility
{
    /// <summary>
    /// A key of the program under HKEY_CURRENT_USER\Software. Its values are reached by
    /// "SubKey\\ValueName" paths; everything before the last '\' is a subkey of this key.
    /// </summary>
    public class MyReg
    {
        private string keyPath;

        /// <summary>
        /// Takes the key's path under HKEY_CURRENT_USER\Software, e.g. "FenmeBex\\" + ProgrammName.
        /// </summary>
        public MyReg(string subKey)
        {
            keyPath = @"Software\" + subKey;
        }

        #region Indexer

        /// <summary>
        /// The stored value (int for a DWORD, string otherwise), or null when the subkey or the
        /// value is missing. Setting it creates the subkeys; an int is stored as a DWORD, any
        /// other value as its string (a DateTime through ToString), and null removes the value.
        /// </summary>
        public object this[string name]
        {
            get
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(GetSubKeyPath(name)))
                {
                    if (key == null)
                    {
                        return null;
                    }
                    return key.GetValue(GetValueName(name));
                }
            }
            set
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(GetSubKeyPath(name)))
                {
                    if (value == null)
                    {
                        key.DeleteValue(GetValueName(name), false);
                    }
                    else
                    {
                        key.SetValue(GetValueName(name), value);
                    }
                }
            }
        }

        #endregion

        #region Path parts

        private string GetSubKeyPath(string name)
        {
            int separatorIndex = name.LastIndexOf('\\');
            return separatorIndex < 0 ? keyPath : keyPath + @"\" + name.Substring(0, separatorIndex);
        }

        private static string GetValueName(string name)
        {
            return name.Substring(name.LastIndexOf('\\') + 1);
        }

        #endregion
    }
}
