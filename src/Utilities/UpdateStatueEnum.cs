namespace PhoneBrowseUI.Utilities
{
    /// <summary>
    /// The result of a download through the updater: the status words it answers, plus
    /// NoDownLoadDLL when the updater program is missing.
    /// </summary>
    public enum UpdateStatueEnum
    {
        Success,
        Failed,
        NoNetwork,
        NetworkNotAllowAccess,
        ServerRespondError,
        BadRequest,
        NoDownLoadDLL
    }
}
