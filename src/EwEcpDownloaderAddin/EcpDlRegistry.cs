namespace EwEcpDownloaderAddin
{
    /// <summary>
    /// Where the add-in keeps its values in the registry, and the GUID it is known by.
    /// </summary>
    public static class EcpDlRegistry
    {
        /// <summary>
        /// Current-user key of the add-in's values, such as "TimeOut".
        /// </summary>
        public static string GetRegistryKeyName(string company, string software)
        {
            return $@"Software\{company}\{software}\EcpDownloader";
        }

        public static string GetGuiId()
        {
            return typeof(EcpDownloaderAddin).GUID.ToString("B");
        }
    }
}
