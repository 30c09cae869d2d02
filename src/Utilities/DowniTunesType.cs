namespace PhoneBrowseUI.Utilities
{
    /// <summary>
    /// Why the download-iTunes dialog is shown.
    /// </summary>
    public enum DowniTunesType
    {
        NeedUpdate,
        NoInstall,
        Phishing
    }
}
