/*
 * Builds the body of a news prompt from a LanguageMode. The constructor sizes MainPanel, then
 * LangLoadContent fills the title, adds one wrapping TextBlock per Section attribute to
 * SectionPanel and one Button per Button attribute to ButtonPanel. Each button keeps its link in
 * Tag, and button_Click opens that link in a web page. The parameterless constructor only loads
 * the XAML, leaving the panels empty.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using PhoneBrowseUI.Model;
using System.Windows.Threading;
using PhoneBrowseUI.Utilities;
using ToolsHelper.RegisterInfo;
using System.Drawing;


namespace PhoneBrowseUI.View.Information
{
    /// <summary>
    /// InformationControl.xaml 的交互逻辑
    /// </summary>
    public partial class InformationControl : UserControl
    {
        private double _width;

        private double _heigth;

        private LanguageMode _langmode;

        public InformationControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 初始化语言实例对象
        /// </summary>
        public InformationControl(LanguageMode LangMode)
        {
            this.InitializeComponent();
            _langmode = LangMode;
            // A null mode leaves the control at its XAML size with no content.
            if (_langmode != null)
            {
                this._width = _langmode.Width;
                this._heigth = _langmode.Heigth;
                this.MainPanel.Width = this._width;
                this.MainPanel.Height = this._heigth;
                LangLoadContent();
            }
        }

        /// <summary>
        /// 以语言类型方式加载内容
        /// </summary>
        private void LangLoadContent()
        {
            //LanguageText  比较独特，即作为标题，也作为内容
            AttributeContent langText = this._langmode.QueryAttributeItem(0, AttributeType.Section);
            if (langText != null)
            {
                // ColorTranslator reads HTML colour text into a System.Drawing colour, whose
                // channels are then copied into a WPF brush; for example, "#FF0000" gives A 255, R
                // 255, G 0, B 0.
                System.Drawing.Color prompColor = ColorTranslator.FromHtml(langText.FontColor);
                SolidColorBrush promptBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(prompColor.A, prompColor.R, prompColor.G, prompColor.B));
                SetTextBlock(this.TxtTitle, langText.AttributeValue, langText.FontSize, promptBrush, langText.FontBold, langText.FontAlign);
            }
            //Section内容
            List<AttributeContent> sectionList = this._langmode.QueryAttributeItem(AttributeType.Section);
            // Sections are added in list order, so their order in the data is their on-screen
            // order from top to bottom.
            if (sectionList != null && sectionList.Count > 0)
            {
                foreach (AttributeContent contentItem in sectionList)
                {
                    TextBlock promptBlock = new TextBlock();
                    promptBlock.TextWrapping = TextWrapping.Wrap;
                    promptBlock.LineHeight = 22;
                    System.Drawing.Color linkColor = ColorTranslator.FromHtml(contentItem.FontColor);
                    SolidColorBrush linkBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(linkColor.A, linkColor.R, linkColor.G, linkColor.B));
                    this.SetTextBlock(promptBlock, contentItem.AttributeValue, contentItem.FontSize, linkBrush, contentItem.FontBold, contentItem.FontAlign);
                    promptBlock.Text = promptBlock.Text;
                    this.SectionPanel.Children.Add(promptBlock);
                }
            }
            List<AttributeContent> buttonList = this._langmode.QueryAttributeItem(AttributeType.Button);
            if (buttonList != null && buttonList.Count > 0)
            {
                foreach (AttributeContent buttonItem in buttonList)
                {
                    Button button = new Button();
                    button.FontSize = buttonItem.FontSize;
                    System.Drawing.Color linkColor = ColorTranslator.FromHtml(buttonItem.FontColor);
                    SolidColorBrush linkBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(linkColor.A, linkColor.R, linkColor.G, linkColor.B));
                    button.Foreground = linkBrush;
                    if (buttonItem.FontBold)
                    {
                        button.FontWeight = FontWeights.Bold;
                    }
                    // The button shows AttributeText as its caption but stores AttributeValue in
                    // Tag, and the click handler reads that value as the link to open.
                    button.Content = buttonItem.AttributeText;
                    button.Margin = new Thickness(5);
                    // A minimum width of 75 keeps short captions from making tiny buttons, and the
                    // height is capped at 120.
                    button.MinWidth =75;
                    button.MaxHeight =120;
                    button.Tag = buttonItem.AttributeValue;
                    // All buttons share this one handler, which tells them apart only by their
                    // Tag.
                    button.Click += button_Click;
                    this.ButtonPanel.Children.Add(button);
                }
            }
        }

        /// <summary>
        /// 给文本块的属性赋值
        /// </summary>
        private void SetTextBlock(TextBlock txtBlock, string Text, int fontSize, System.Windows.Media.Brush fontColor, bool IsBold, string fontAlign)
        {
            txtBlock.Text = Text;
            txtBlock.FontSize = fontSize;
            // Bold is only switched on and never reset, so a TextBlock reused with IsBold false
            // keeps any earlier bold weight.
            if (IsBold)
            {
                txtBlock.FontWeight = FontWeights.Bold;
            }
            txtBlock.Foreground = fontColor;
            // Only the exact lowercase values left, center, right and justify are recognised; any
            // other value, including different casing or null, leaves the current alignment
            // unchanged.
            switch (fontAlign)
            {
                case "left":
                    txtBlock.TextAlignment = System.Windows.TextAlignment.Left;
                    break;
                case "center":
                    txtBlock.TextAlignment = System.Windows.TextAlignment.Center;
                    break;
                case "right":
                    txtBlock.TextAlignment = System.Windows.TextAlignment.Right;
                    break;
                case "justify":
                    txtBlock.TextAlignment = System.Windows.TextAlignment.Justify;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 按钮事件
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                // A missing Tag becomes an empty string, and the check below then ignores the
                // click.
                string linkContent = button.Tag != null ? button.Tag.ToString() : "";
                if (!string.IsNullOrEmpty(linkContent))
                {
                    // Takes the last character; the non-empty check above keeps the index at zero
                    // or more.
                    string urlCheck = linkContent.Substring(linkContent.Length - 1, 1);
                    if (urlCheck == "?")
                    {
                        SoftwareInfo softInfo = SoftwareInfo.getInstence();
                        string currVersion = softInfo.ProgramBaseInfo.AppVersion;
                        // A link ending in "?" gets the current application version appended in
                        // brackets; for example, with version 2.1, "...page?" becomes
                        // "...page?[2.1]".
                        linkContent = linkContent + "["+ currVersion +"]";
                    }
                    CommonTool.OpenWebPage(linkContent);
                }
            }
        }
    }
}
