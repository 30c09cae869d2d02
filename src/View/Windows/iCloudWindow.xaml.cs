/*
 * Shows a notice window for an iCloud type (notes, calendar, contacts or bookmarks) and records
 * whether the user chose to continue. The constructor sets the title, then fills in the message
 * text and icon for the given type. The continue and cancel buttons set IsContinue before closing,
 * so the caller reads it once the window has closed. The panel's shadow grows when the window is
 * active and shrinks when it is not.
 */
namespace PhoneBrowseUI.View.Windows
{
	using PhoneBrowseUI.Controls;
	using PhoneBrowseUI.Utilities;
	using System;
	using System.CodeDom.Compiler;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Markup;
	using System.Windows.Media;
	using System.Windows.Media.Effects;
	using System.Windows.Media.Animation;
	using System.Windows.Media.Imaging;

	public partial class iCloudWindow : Window
	{


		/// <summary>
		/// Only the continue button sets this to true, so closing with the close button or cancel
		/// both read as declining.
		/// </summary>
		private bool _isContinue = false;
		public bool IsContinue
		{
			get { return _isContinue; }
			set { _isContinue = value; }
		}

		public iCloudWindow(iCloudType cloudType)
		{
			InitializeComponent();

			string resStr = CommonTool.SetWindowTitle();
			lblTitle.Content = resStr;
			this.Title = resStr;

			//设置提示信息图片、文字等
			SetWindowMessage(cloudType);
		}

		/// <summary>
		/// 设置提示信息图片、文字等
		/// </summary>
		private void SetWindowMessage(iCloudType type)
		{
			// The resource text is a format template that takes the type name, for example
			// "Contacts" for iCloudType.Contact.
			string msg = LanguageResManager.GetResourceValue("MSG_iCloud_Notice");
			switch (type)
			{
				case iCloudType.Note:
					msg = string.Format(msg, "Notes");
					this.TypeImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/Resources/Image/MessageModify/note.png"));
					break;
				case iCloudType.Calendar:
					msg = string.Format(msg, "Calendar");
					this.TypeImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/Resources/Image/MessageModify/calendar.png"));
					break;
				case iCloudType.Contact:
					msg = string.Format(msg, "Contacts");
					this.TypeImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/Resources/Image/MessageModify/contact.png"));
					break;
				case iCloudType.Bookmark:
					msg = string.Format(msg, "Bookmark");
					this.TypeImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/Resources/Image/MessageModify/safary.png"));
					break;
				// Any other type leaves the template unformatted and the image unchanged.
				default:
					break;
			}

			this.Runtext.Text = msg;
		}

		private void Window_Deactivated(object sender, EventArgs e)
		{
			// The blur is 5 while inactive versus 8 while active, so focus shows in the shadow.
			DropShadowEffect effect = new DropShadowEffect();
			effect.Color = Colors.Black;
			effect.BlurRadius = 5;
			effect.ShadowDepth = 0;
			this.MainPanel.Effect = effect;
		}

		private void Window_Activated(object sender, EventArgs e)
		{
			DropShadowEffect effect = new DropShadowEffect();
			effect.Color = Colors.Black;
			effect.BlurRadius = 8;
			effect.ShadowDepth = 0;
			this.MainPanel.Effect = effect;
		}

		private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// DragMove needs the left button held down, which this handler guarantees.
			this.DragMove();
		}

		private void CloseBtn_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void Hyperlink_Click(object sender, RoutedEventArgs e)
		{
			string url = LanguageResManager.GetResourceValue("Url_iCloud_Help");
			// A missing or empty help URL means no page is opened.
			if (!string.IsNullOrEmpty(url))
			{
				CommonTool.OpenWebPage(url);
			}
		}

		private void continueBtn_Click(object sender, RoutedEventArgs e)
		{
			this.IsContinue = true;
			this.Close();
		}

		private void cancelBtn_Click(object sender, RoutedEventArgs e)
		{
			this.IsContinue = false;
			this.Close();
		}

	}
}
