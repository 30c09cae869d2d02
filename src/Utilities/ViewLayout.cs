using System.Linq;

namespace PhoneBrowseUI.Utilities
{
    /// <transform>
    ///<from>
    /// <tablename>ViewLayout</tablename>
    ///</from>      
    ///<to>
    /// <classname>ViewLayout</classname>
    /// <enum> 浏览面板布局 </enum>
    ///</to>
    public enum ViewLayout
    {
        /// <summary>
        /// Order matters if these values are stored or compared as numbers; Routine is 0.
        /// </summary>
        Routine,
        Filter,
        Artist,
        Album
    }
}
