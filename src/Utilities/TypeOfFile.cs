namespace PhoneBrowseUI.Utilities
{
    /// <summary>
    /// Whether a list entry is a file or a folder.
    /// </summary>
    public enum TypeOfFile
    {
        File,
        Folder
    }
}
