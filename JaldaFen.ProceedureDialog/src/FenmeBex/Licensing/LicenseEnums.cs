namespace FenmeBex.Licensing
{
    /// <summary>
    /// Kind of licence. The names are the key types of the licence bins (Bin.KeysType), which are
    /// parsed by name.
    /// </summary>
    public enum LicenseType
    {
        /// <summary>
        /// The key was found in no bin.
        /// </summary>
        None,

        Trial,

        User
    }

    /// <summary>
    /// Result of LicenseInfo.ValidateKey.
    /// </summary>
    public enum KeyValidationTypes
    {
        /// <summary>
        /// The key was found in no bin.
        /// </summary>
        Wrong,

        /// <summary>
        /// A trial key that was used before.
        /// </summary>
        Expired,

        Active
    }
}
