namespace EwEcpDownloaderAddin
{
    /// <summary>
    /// Resources that should not be translated should be filled in here.
    /// </summary>
    public static class NonTranslatableResource
    {
        /// <summary>
        /// Contraction of Electrical Content Portal
        /// </summary>
        public const string ECP = "ECP";
        /// <summary>
        /// Electrical Content Portal
        /// </summary>
        public const string ElectricalContentPortal = "Electrical Content Portal";
        /// <summary>
        /// Electrical Content Portal Downloader
        /// </summary>
        public const string ECPDownloader = "Electrical Content Portal Downloader";
        /// <summary>
        /// ECPDownloader
        /// </summary>
        public const string ECPDownloaderProcess = "ECPDownloader";
    }
}
