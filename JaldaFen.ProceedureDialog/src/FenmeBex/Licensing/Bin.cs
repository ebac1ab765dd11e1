using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace FenmeBex.Licensing {
    /// <summary>
    /// Class for working with LicenseProviderTool generated bins
    /// </summary>
    sealed class Bin {
        /// <summary>
        /// Type of the bin
        /// </summary>
        public string KeysType { get; private set; }
        /// <summary>
        /// Hashes of all license keys in the bin
        /// </summary>
        private List<byte[]> hashes;

        /// <summary>
        /// Constructor for the Bin
        /// </summary>
        /// <param name="asm">Assembly to load the bin from</param>
        /// <param name="resourceName">Bin file name (should end with .bin)</param>
        private Bin(Assembly asm, string resourceName) {
            // The bin is checked against its .sign before anything is read, so a bin whose MD5
            // does not match never gets a Bin object.
            CheckBin(asm, resourceName);
            KeysType = GetKeysType(asm, resourceName);

            hashes = new List<byte[]>();
            // The resource is cut into 16-byte records, one MD5 hash per key; a short tail of
            // fewer than 16 bytes is dropped.
            using(var resourceStream = asm.GetManifestResourceStream(resourceName)) {
                while(true) {
                    var buffer = new byte[16];
                    if(resourceStream.Read(buffer, 0, 16) == 16)
                        hashes.Add(buffer);
                    else
                        break;
                }
            }
        }
        /// <summary>
        /// Validates .bin against its .sign file
        /// </summary>
        /// <param name="asm">Assembly that's loaded</param>
        /// <param name="resourceName">Bin file name</param>
        private static void CheckBin(Assembly asm, string resourceName) {
            if(!resourceName.EndsWith(".bin"))
                throw new ArgumentException(string.Format("{0} is wrong type of resource!", resourceName));

            using(var binStream = asm.GetManifestResourceStream(resourceName))
            using(var signStream = new StreamReader(asm.GetManifestResourceStream(resourceName.Substring(0, resourceName.LastIndexOf('.') + 1) + "sign")))
            using(var md5 = new MD5CryptoServiceProvider()) {
                // The .sign first line must be the bin's MD5 written as "0x.." hex bytes joined by
                // ", ", compared ignoring case; any mismatch throws SecurityException.
                if(!string.Equals(signStream.ReadLine(), string.Join(", ", md5.ComputeHash(binStream).Select(b => string.Format("0x{0:x2}", b)).ToArray()), StringComparison.InvariantCultureIgnoreCase))
                    throw new SecurityException();
            }
        }
        /// <summary>
        /// Gets KeysType from the part of the bin name that differs from other bins
        /// </summary>
        /// <param name="asm">Assembly that's loaded</param>
        /// <param name="resourceName">Bin file name</param>
        /// <returns>Type of keys included in the Bin</returns>
        private static string GetKeysType(Assembly asm, string resourceName) {
            // The type is the part after the shortest common prefix with any other .bin; e.g.
            // "A.Keys.User.bin" and "A.Keys.Trial.bin" share "A.Keys.", giving "User". With only
            // one bin, the prefix with itself is the whole name and Substring leaves nothing to
            // cut.
            int rightBound = Math.Min(resourceName.Length, asm.GetManifestResourceNames().Where(otherResourceName => otherResourceName.EndsWith(".bin")).Select(otherResourceName => GreaterCommonPrefixLength(resourceName, otherResourceName)).Min());
            var typeName = resourceName.Substring(rightBound);
            return typeName.Substring(0, typeName.LastIndexOf('.'));
        }
        private static int GreaterCommonPrefixLength(string s, string t) {
            int i = 0;
            while(i < s.Length && i < t.Length && s[i] == t[i])
                ++i;
            return i;
        }
        /// <summary>
        /// Checks whether the bin contains the license key
        /// </summary>
        /// <param name="searchKey">License key to be checked</param>
        /// <returns>True if the key's hash is in the bin</returns>
        public bool ContainsKey(string searchKey) {
            byte[] searchHash;

            // Keys are hashed as ASCII bytes, so characters outside ASCII become '?' before
            // hashing.
            using(var md5 = new MD5CryptoServiceProvider())
                searchHash = md5.ComputeHash(Encoding.ASCII.GetBytes(searchKey));

            return hashes.Any(hash => hash.SequenceEqual(searchHash));
        }
        /// <summary>
        /// Bin constructor wrapper for secure bin file loading
        /// </summary>
        /// <param name="asm">Assembly that's loaded</param>
        /// <returns>List of loaded bins</returns>
        public static List<Bin> GetAllBins(Assembly asm) {
            // A bin that fails to load for any reason is silently left out rather than stopping
            // the others.
            return asm.GetManifestResourceNames().Where(resourceName => resourceName.EndsWith(".bin")).Select(resourceName => {
                try {
                    return new Bin(asm, resourceName);
                } catch {
                    return null;
                }
            }).Where(bin => bin != null).ToList();
        }
    }
}
