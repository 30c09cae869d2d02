namespace PhoneBrowseUI.Utilities
{
    /// <summary>
    /// The section of the main window a file list belongs to.
    /// </summary>
    public enum SystemType
    {
        FileSystem,
        JailBreakSystem,
        SystemApp,
        UserApp,
        BackUpSystem,
        MessageSystem
    }
}
