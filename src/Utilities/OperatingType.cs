namespace PhoneBrowseUI.Utilities
{
    /// <summary>
    /// The operation a progress or procedure window shows.
    /// </summary>
    public enum OperatingType
    {
        Export,
        Import,
        Delete,
        NewFolder,
        Rename
    }
}
