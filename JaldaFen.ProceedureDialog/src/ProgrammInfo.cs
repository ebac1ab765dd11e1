namespace JaldaFen.ProceedureDialog
{
    /// <summary>
    /// Класс программы
    /// </summary>
    public static class ProgrammInfo
    {
        /// <summary>
        /// Имя
        /// </summary>
        public static string ProgrammName = "HarePointImportAndUpload";

        /// <summary>
        /// Имя приложения-хелпера
        /// </summary>
        public static string ConsoleApplicationName = "HarePoint Import and Upload Console Helper Application";
    }
}
