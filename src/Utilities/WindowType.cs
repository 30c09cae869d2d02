namespace PhoneBrowseUI.Utilities
{
    /// <summary>
    /// Whether a modify window adds a new item or edits one.
    /// </summary>
    public enum WindowType
    {
        Add,
        Modify
    }
}
