using System.Collections.Generic;

namespace PhoneBrowseUI.Model
{
    /// <summary>
    /// The layout of a news window for one language: size, head, link and its elements.
    /// </summary>
    public class LanguageMode
    {
        public string LangName { get; set; }
        public double Width { get; set; }
        public double Heigth { get; set; }
        public string Head { get; set; }
        public string LinkUrl { get; set; }
        public List<AttributeContent> AttributeContentList { get; set; } = new List<AttributeContent>();

        /// <summary>
        /// The element of the given type with the given id, or null.
        /// </summary>
        public AttributeContent QueryAttributeItem(int id, AttributeType type)
        {
            return AttributeContentList.Find(a => a.AttributeID == id && a.AttributeType == type);
        }

        /// <summary>
        /// Every element of the given type, in document order.
        /// </summary>
        public List<AttributeContent> QueryAttributeItem(AttributeType type)
        {
            return AttributeContentList.FindAll(a => a.AttributeType == type);
        }
    }
}
