using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PhoneBrowseUI.Controls.WebBrowseControl
{
    /// <summary>
    /// Shows a WebBrowser in a borderless window over a placement element, so the page can sit
    /// inside transparent windows where a WebBrowser cannot be drawn. The window follows the
    /// element's window when it moves and closes with it.
    /// </summary>
    public class WebBrowserOverlay
    {
        private readonly Window _window;
        private readonly FrameworkElement _placementTarget;

        public WebBrowserOverlay(FrameworkElement placementTarget, double left, double top)
        {
            _placementTarget = placementTarget;
            WebBrowser = new WebBrowser();
            _window = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                SizeToContent = SizeToContent.WidthAndHeight,
                Left = left,
                Top = top,
                Content = WebBrowser
            };
            Window owner = Window.GetWindow(placementTarget);
            if (owner != null)
            {
                _window.Owner = owner;
                owner.LocationChanged += (s, e) => Reposition();
                owner.Closed += (s, e) => _window.Close();
            }
            placementTarget.SizeChanged += (s, e) => Reposition();
        }

        public WebBrowser WebBrowser { get; private set; }

        public void Show()
        {
            Reposition();
            _window.Show();
        }

        /// <summary>
        /// Puts the window on the placement element's top-left corner (in device-independent units).
        /// </summary>
        private void Reposition()
        {
            PresentationSource source = PresentationSource.FromVisual(_placementTarget);
            if (source == null || source.CompositionTarget == null)
            {
                return;
            }
            Point screen = _placementTarget.PointToScreen(new Point(0, 0));
            Matrix fromDevice = source.CompositionTarget.TransformFromDevice;
            Point position = fromDevice.Transform(screen);
            _window.Left = position.X;
            _window.Top = position.Y;
        }
    }
}
