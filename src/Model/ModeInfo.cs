using System.Collections.Generic;

namespace PhoneBrowseUI.Model
{
    /// <summary>
    /// A news display mode with its layout per language.
    /// </summary>
    public class ModeInfo
    {
        public string ModeName { get; set; }
        public List<LanguageMode> LanguageList { get; set; } = new List<LanguageMode>();

        /// <summary>
        /// The layout whose language name matches, ignoring case, or null.
        /// </summary>
        public LanguageMode QueryLanguageModeItem(string langName)
        {
            return LanguageList.Find(l => string.Equals(l.LangName, langName, System.StringComparison.OrdinalIgnoreCase));
        }
    }
}
