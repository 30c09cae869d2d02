namespace PhoneBrowseUI.Model
{
    /// <summary>
    /// One element of a news layout (a "p..." section or a "btn..." button) with its font settings.
    /// </summary>
    public class AttributeContent
    {
        public int AttributeID { get; set; }
        public string AttributeName { get; set; }
        public AttributeType AttributeType { get; set; }
        public string AttributeValue { get; set; }
        public string AttributeText { get; set; }
        public int FontSize { get; set; } = 12;
        public string FontColor { get; set; } = "#000";
        public bool FontBold { get; set; }
        public string FontAlign { get; set; } = "left";
    }
}
