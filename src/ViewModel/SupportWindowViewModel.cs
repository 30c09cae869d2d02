/*
 * View model for the support window: the constructor sets the window title, and two commands hand
 * their work to CommonTool, one opening an email box and one opening a guide web page whose
 * address is read from the language resources.
 */
using System.Windows.Input;
using PhoneBrowseUI.Utilities;

namespace PhoneBrowseUI.ViewModel
{
    /// <summary>
    /// 技术支持窗口内容类。
    /// </summary>
    public class SupportWindowViewModel : ViewModelBase
    {
        #region 构造
        /// <summary>
        /// Constructor
        /// </summary>
        public SupportWindowViewModel()
        {
            DisplayName = CommonTool.SetWindowTitle();
        }
        #endregion

        #region 命令池
        private ICommand _sendEmailCommand;
        /// <summary>
        /// Send Email.
        /// </summary>
        public ICommand SendEmailCommand
        {
            get
            {
                // Each read of the property returns a new RelayCommand that calls SendEmailMethod.
                return new RelayCommand(
                    param => this.SendEmailMethod()
                );
            }

            set { _sendEmailCommand = value; }
        }

        private ICommand _guideCommand;
        /// <summary>
        /// 打开使用帮助命令。
        /// </summary>
        public ICommand GuideCommand
        {
            get
            {
                // As with SendEmailCommand, each read returns a new RelayCommand, this one calling
                // OpenGuidePage.
                return new RelayCommand(
                      param => this.OpenGuidePage()
                      );
            }

            set { _guideCommand = value; }
        }
        #endregion

        #region 方法区

        /// <summary>
        /// 发送邮件。
        /// </summary>
        private void SendEmailMethod()
        {
            CommonTool.OpenEmailBox();
        }

        /// <summary>
        /// 打开使用帮助网页。
        /// </summary>
        private void OpenGuidePage()
        {
            // The page address is looked up under the resource key "Product_Guid_Url".
            string guideUrl = LanguageResManager.GetResourceValue("Product_Guid_Url");
            CommonTool.OpenWebPage(guideUrl);
        }
        #endregion
    }
}
