namespace PhoneBrowseUI.View.Windows.MessageModifyWindow.ToolControls
{
    /// <summary>
    /// The kind of contact field a NumbersControl edits.
    /// </summary>
    public enum ContactInfoType
    {
        Birthday,
        Notes,
        PhoneNumber,
        Address,
        Date,
        Email,
        IM,
        Relation,
        URL
    }
}
