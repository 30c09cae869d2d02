namespace PhoneBrowseUI.Utilities
{
    /// <summary>
    /// The data class the iCloud notice is about.
    /// </summary>
    public enum iCloudType
    {
        Note,
        Calendar,
        Contact,
        Bookmark
    }
}
