using System.Linq;

namespace PhoneBrowseUI.Utilities
{
    /// <transform>
    ///<from>
    /// <tablename>WindowLoadMode</tablename>
    ///</from>      
    ///<to>
    /// <classname>WindowLoadMode</classname>
    /// <enum> 窗体加载模式 </enum>
    ///</to>
    public enum  WindowLoadMode
    {
        /// <summary>
        /// 以Web网页形式打开窗体
        /// </summary>
        WebPage,
        /// <summary>
        /// 以文本内容形式打开窗体
        /// </summary>
        TextContent,
        /// <summary>
        /// 其他
        /// </summary>
        Other
    }
}
