namespace PhoneBrowseUI.Utilities
{
    /// <summary>
    /// The buttons a message window offers.
    /// </summary>
    public enum ButtonType
    {
        Ok,
        YesNO,
        OkCancel
    }
}
