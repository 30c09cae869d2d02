namespace PhoneBrowseUI.Model
{
    /// <summary>
    /// What an element of a news layout is: its title, a text section or a button.
    /// </summary>
    public enum AttributeType
    {
        Title,
        Section,
        Button,
        Unknown
    }
}
