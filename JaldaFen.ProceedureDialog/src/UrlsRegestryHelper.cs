/*
 * Keeps a list of URLs, each with a login, a masked password and a current-user flag, in MyReg
 * under numbered SavedUrls keys. AddUrlToReg writes one entry at a given index, and
 * ReadUrlsFromReg rebuilds the whole dictionary from indexes 0 up to SavedUrls\Count minus one.
 * Both methods mask the password with the same login-derived XOR steps, and because XOR undoes
 * itself, reading reverses writing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Forms;
using Microsoft.SharePoint.Client;
using Microsoft.Win32;
using Utility;
using System.Text;
using System.Windows.Forms.Integration;

namespace JaldaFen.ProceedureDialog
{
    public static class UrlsRegestryHelper
    {
        /// <summary>
        /// Holds one saved entry's login, its unmasked password and whether the current user was
        /// chosen.
        /// </summary>
        public struct Credentials
        {
            public string Login;
            public string Password;
            public bool   IsCurrentUserSelected;

            public Credentials(bool _IsCurrentUserSelected, string _Login, string _Password)
            {
                Login = _Login;
                Password = _Password;
                IsCurrentUserSelected = _IsCurrentUserSelected;
            }
        }

        /// <summary>
        /// Any dictionary passed in is replaced, so the result is empty when no count is stored,
        /// and a repeated URL makes Add throw.
        /// </summary>
        public static void ReadUrlsFromReg(ref Dictionary<string, Credentials> Urls)
        {
            Urls = new Dictionary<string, Credentials>();
            MyReg reg = new MyReg("FenmeBex\\" + ProgrammInfo.ProgrammName);
            if (reg["SavedUrls\\Count"] != null)
            {
                for (int i = 0; i < (int)reg["SavedUrls\\Count"]; i++)
                {
                    string pas = null;
                    // An empty or missing stored password gives a null password rather than an
                    // empty string.
                    if (!string.IsNullOrEmpty((string)reg["SavedUrls\\" + i + "p"]))
                    {
                        char[] pasArr = ((string)reg["SavedUrls\\" + i + "p"]).ToCharArray();
                        char[] pasArr1 = Encoding.Unicode.GetChars(
                            new Base64Decoder(pasArr).GetDecoded());
                        // Two keys come from the login: the login followed by '&', and the
                        // reversed login followed by '|'.
                        StringBuilder loginCheker = new StringBuilder();
                        loginCheker.Append((string)reg["SavedUrls\\" + i + "l"]);
                        loginCheker.Append('&');

                        char[] logRevCheker = ((string)reg["SavedUrls\\" + i + "l"]).ToCharArray();
                        Array.Reverse(logRevCheker);
                        StringBuilder loginRevCheker = new StringBuilder();
                        loginRevCheker.Append(logRevCheker);
                        loginRevCheker.Append('|');

                        // Each char is XORed with both keys at its index modulo each key's length;
                        // for login "ab", index 2 uses '&' and '|', and index 3 wraps back to 'a'
                        // and 'b'.
                        for (int j = 0; j < pasArr1.Length; j++)
                        {
                            pasArr1[j] ^= loginCheker[j % loginCheker.Length];
                            pasArr1[j] ^= loginRevCheker[j % loginRevCheker.Length];
                        }
                        pas = new string(pasArr1);
                    }
                    // A missing flag value counts as false.
                    bool isCUS = ((string)reg["SavedUrls\\" + i + "isCUS"] != null && bool.Parse((string)reg["SavedUrls\\" + i + "isCUS"]));
                    Urls.Add((string)reg["SavedUrls\\" + i], new Credentials(isCUS, (string)reg["SavedUrls\\" + i + "l"], pas));
                }
            }
        }

        /// <summary>
        /// Stores the entry at idx but never updates SavedUrls\Count, so the caller must keep the
        /// count in step or ReadUrlsFromReg will not reach this entry.
        /// </summary>
        public static void AddUrlToReg(MyReg reg, int idx, string Url, bool IsCurrentUserSelected, string Login, string Pass)
        {
            reg["SavedUrls\\" + idx] = Url;
            reg["SavedUrls\\" + idx + "isCUS"] = IsCurrentUserSelected.ToString();
            
            reg["SavedUrls\\" + idx + "l"] = Login;
            // A null password is written as an empty string, which reading turns back into null.
            if (Pass != null)
            {
                char[] pasArr = Pass.ToString().ToCharArray();
                StringBuilder loginCheker = new StringBuilder();
                loginCheker.Append(Login);
                loginCheker.Append('&');

                char[] logRevCheker = Login.ToCharArray();
                Array.Reverse(logRevCheker);
                StringBuilder loginRevCheker = new StringBuilder();
                loginRevCheker.Append(logRevCheker);
                loginRevCheker.Append('|');

                for (int i = 0; i < pasArr.Length; i++)
                {
                    pasArr[i] ^= loginCheker[i % loginCheker.Length];
                    pasArr[i] ^= loginRevCheker[i % loginRevCheker.Length];
                }

                // Masked chars become UTF-16 bytes and then Base64Encoder output, the reverse of
                // the decode order in ReadUrlsFromReg.
                pasArr = new Base64Encoder(Encoding.Unicode.GetBytes(pasArr)).GetEncoded();

                reg["SavedUrls\\" + idx + "p"] = new string(pasArr);
            }
            else
                reg["SavedUrls\\" + idx + "p"] = "";
        }
    }
}
