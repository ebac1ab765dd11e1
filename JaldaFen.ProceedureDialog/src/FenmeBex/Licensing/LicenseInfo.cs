/*
 * Works out a program's license state from a key. The key is looked up among the bins that
 * Bin.GetAllBins returns for the executing assembly, and the matching bin's KeysType marks it as a
 * user key, a trial key or an unknown key. UpdateLicense sets the type and writes the active key,
 * the used trial keys and the installation time through Utility.MyReg. The Type and Key getters
 * run UpdateLicense on first read. Licensed and the trial properties then follow from the type and
 * from the days elapsed since InstallationTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using FenmeBex.Licensing;
using JaldaFen.ProceedureDialog;

namespace FenmeBex.Licensing
{
    [Serializable]
    public sealed class LicenseInfo
    {
        private LicenseType type;
        private string key;
        private const int trialPeriodLength = 30;

        private bool licensed;
        private bool isUpdated;

        [XmlIgnore]
        public LicenseType Type
        {
            get
            {
                // Runs UpdateLicense only once per instance, so values set by a deserializer are
                // in place before the type is computed.
                if (!isUpdated)
                {
                    UpdateLicense();
                }

                return type;
            }
        }

        [XmlArray]
        public string Key
        {
            get
            {
                if (!isUpdated)
                {
                    UpdateLicense();
                }

                return key;
            }
            set { key = value; }
        }

         [XmlArray]
        public string[] UsedTrialKeys { get;  set; }

        /// <summary>
        /// We need editable properties for deserialize in cfg file
        /// </summary>
        [XmlAttribute]
        public DateTime InstallationTime { get; set; }

        [XmlAttribute]
        public bool Licensed
        {
            get
            {
                // A User license is always valid. Any other type, including None for an
                // unrecognised key, falls back to the trial date check.
                LicenseType licType = Type;
                if (licType == LicenseType.User)
                {
                    return true;
                }

                return !TrialIsExpired;
            }
            set
            {
                this.licensed = value;
            }
        }

        [XmlIgnore]
        public int TrialDaysLeft
        {
            get
            {
                // Counts whole days since installation, clamped at zero. For example, 12 days
                // elapsed gives 30 - 12 = 18, and 45 days elapsed gives max(0, -15) = 0.
                return Math.Max(0, trialPeriodLength - DateTime.Now.Subtract(InstallationTime).Days);
            }
        }

        [XmlIgnore]
        public bool TrialIsExpired
        {
            get
            {
                return TrialDaysLeft <= 0;
            }
        }

        public LicenseInfo()
        {
            type = LicenseType.None;
            key = String.Empty;
            this.UsedTrialKeys = new string[] { };
            this.InstallationTime = DateTime.Now;
            this.licensed = true;
        }

        /// <summary>
        /// Chains to the parameterless constructor for defaults, then overrides them and resolves
        /// the license at once instead of waiting for the first read.
        /// </summary>
        public LicenseInfo(string key, DateTime installationTime, string[] usedTrialKeys) : this()
        {
            type = LicenseType.None;
            this.key = key;
            this.UsedTrialKeys = usedTrialKeys;
            this.InstallationTime = installationTime;
            UpdateLicense();
        }

        public KeyValidationTypes ValidateKey(string key)
        {

            List<Bin> allBins = Bin.GetAllBins(Assembly.GetExecutingAssembly());
            // Takes the first bin that contains the key; with no match the type is None. If a
            // KeysType is not a LicenseType name, Enum.Parse throws.
            string keyType = allBins.FirstOrDefault(bin => bin.ContainsKey(key)) != null ? allBins.FirstOrDefault(bin => bin.ContainsKey(key)).KeysType : LicenseType.None.ToString();
            switch ((LicenseType)Enum.Parse(typeof(LicenseType), keyType))
            {
                case LicenseType.None:
                    return KeyValidationTypes.Wrong;

                case LicenseType.Trial:

                    // A trial key that is already in UsedTrialKeys cannot start a new trial.
                    IEnumerable<bool> match = this.UsedTrialKeys.Where(k => k == key).Select(k => true);

                    if (match.Any())
                    {
                        return KeyValidationTypes.Expired;
                    }
                    return KeyValidationTypes.Active;
                case LicenseType.User:
                    return KeyValidationTypes.Active;

                default:
                    return KeyValidationTypes.Wrong;
            }
        }
        public void UpdateLicense()
        {
            Utility.MyReg reg = new Utility.MyReg(@"FenmeBex\" + ProgrammInfo.ProgrammName);
            // The flag must be set before Key is read below, since the Key getter would otherwise
            // call UpdateLicense again without end.
            this.isUpdated = true;
            // An empty key means a trial counted from the current InstallationTime. A null key
            // makes Any throw.
            if (Key.Any() == false)
            {
                this.type = LicenseType.Trial;
                reg["LicenseInfo\\InstallationTime"] = this.InstallationTime;


            }
            else
            {
                List<Bin> allBins = Bin.GetAllBins(Assembly.GetExecutingAssembly());
                string keyType = allBins.FirstOrDefault(bin => bin.ContainsKey(key)) != null ? allBins.FirstOrDefault(bin => bin.ContainsKey(key)).KeysType : LicenseType.None.ToString();
                // If the key is in no bin, the type is left as it was.
                if (keyType == LicenseType.User.ToString())
                {
                    type = LicenseType.User;

                    reg["LicenseInfo\\ActiveKey"] = this.Key;

                }
                else
                    if (keyType == LicenseType.Trial.ToString())
                    {
                        type = LicenseType.Trial;

                        IEnumerable<bool> match = this.UsedTrialKeys.Where(k => k == key).Select(k => true);

                        // Only a first use of a trial key restarts the period. A reused trial key
                        // keeps the earlier InstallationTime, so its days keep running down.
                        if (!match.Any())
                        {
                            this.InstallationTime = DateTime.Now;
                            // Union drops duplicates, so the key is stored once.
                            this.UsedTrialKeys = UsedTrialKeys.Union(new[] { key }).ToArray();

                            reg["LicenseInfo\\ActiveKey"] = this.Key;
                            // Joins the used keys with semicolons, so ["A", "B"] becomes "A;B".
                            var UsedKeys_AsString = "";
                            for (int i = 0; i < UsedTrialKeys.Length; i++)
                            {
                                if (i > 0)
                                {
                                    UsedKeys_AsString += ";";
                                }
                                UsedKeys_AsString += UsedTrialKeys[i];
                            }
                            reg["LicenseInfo\\UsedKeys"] = UsedKeys_AsString;
                            reg["LicenseInfo\\InstallationTime"] = this.InstallationTime;
                        }


                    }

            }
        }

        public override string ToString()
        {
            // Reading Type here can trigger UpdateLicense and its writes.
            return string.Format("{0}", Type);
        }
    }
}
