namespace PhoneBrowseUI.Utilities
{
    /// <summary>
    /// The shortcut folders of the left column.
    /// </summary>
    public enum ShortcutType
    {
        Books,
        Camera,
        Storage,
        Music,
        UserRingtones,
        Voice,
        Cydia,
        Installous,
        SMSRingtones,
        SystemRingtones,
        Trash,
        Wallpapers
    }
}
