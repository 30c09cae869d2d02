namespace PhoneBrowseUI.Utilities
{
    /// <summary>
    /// Whether a list entry is a file or a folder. A row with no type set is a folder.
    /// </summary>
    public enum TypeOfFile
    {
        Folder,
        File
    }
}
