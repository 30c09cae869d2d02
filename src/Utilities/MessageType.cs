namespace PhoneBrowseUI.Utilities
{
    /// <summary>
    /// The kinds of message data the Messages view shows.
    /// </summary>
    public enum MessageType
    {
        Contact,
        SMS,
        Note,
        Bookmark,
        Calendar
    }
}
