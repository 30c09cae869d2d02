using System.Linq;

namespace PhoneBrowseUI.Utilities
{
    /// <transform>
    ///<from>
    /// <tablename>TriggerOccasion</tablename>
    ///</from>      
    ///<to>
    /// <classname>TriggerOccasion</classname>
    /// <enum> 触发场合 </enum>
    ///</to>
    public enum TriggerOccasion
    {
        /// <summary>
        /// 在应用程序启动开始
        /// </summary>
        OnStartup,
        /// <summary>
        /// 在设备连接之后
        /// </summary>
        OnConnected,
        /// <summary>
        /// 在硬件扫描结束之后
        /// </summary>
        OnFinished,
        /// <summary>
        /// 在软件退出之前
        /// </summary>
        OnExit
    }
}
