/*
 * Makes a RadioButton that takes its look from a style keyed to its own type and exposes an image
 * size (default 120 by 40) plus four string paths for its normal, hover, pressed and disabled
 * images. All four path properties share one change callback. When a path changes to a non-empty
 * value, the callback prefixes it with the pack application URI and asks the application for that
 * resource stream.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace PhoneBrowseUI.Controls
{
    public class ImageRadioButton : RadioButton
    {
        /// <summary>
        /// Runs once per type, before any instance exists, so every ImageRadioButton gets the same
        /// default style key.
        /// </summary>
        static ImageRadioButton()
        {
            // With its own type as the default style key, WPF looks up a style whose key is
            // typeof(ImageRadioButton) instead of reusing RadioButton's style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageRadioButton),
                new FrameworkPropertyMetadata(typeof(ImageRadioButton)));
        }

        /// <summary>
        /// AffectsRender makes a new value invalidate rendering. The defaults are 120 for the width
        /// and 40 for the height, in WPF device-independent units.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register("ImageWidth", typeof(double), typeof(ImageRadioButton),
            new FrameworkPropertyMetadata(120.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register("ImageHeight", typeof(double), typeof(ImageRadioButton),
            new FrameworkPropertyMetadata(40.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public double ImageWidth
        {
            get { return (double)this.GetValue(ImageWidthProperty); }
            set { this.SetValue(ImageWidthProperty, value); }
        }

        public double ImageHeight
        {
            get { return (double)this.GetValue(ImageHeightProperty); }
            set { this.SetValue(ImageHeightProperty, value); }
        }

        public static readonly DependencyProperty NormalImageProperty =
          DependencyProperty.Register("NormalImage", typeof(string), typeof(ImageRadioButton),
          new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));

        public static readonly DependencyProperty HoverImageProperty =
          DependencyProperty.Register("HoverImage", typeof(string), typeof(ImageRadioButton),
          new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));

        public static readonly DependencyProperty PressedImageProperty =
          DependencyProperty.Register("PressedImage", typeof(string), typeof(ImageRadioButton),
          new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));

        public static readonly DependencyProperty DisabledImageProperty =
          DependencyProperty.Register("DisabledImage", typeof(string), typeof(ImageRadioButton),
          new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));

        public string NormalImage
        {
            get { return (string)this.GetValue(NormalImageProperty); }
            set { this.SetValue(NormalImageProperty, value); }
        }

        public string HoverImage
        {
            get { return (string)this.GetValue(HoverImageProperty); }
            set { this.SetValue(HoverImageProperty, value); }
        }

        public string PressedImage
        {
            get { return (string)this.GetValue(PressedImageProperty); }
            set { this.SetValue(PressedImageProperty, value); }
        }

        public string DisabledImage
        {
            get { return (string)this.GetValue(DisabledImageProperty); }
            set { this.SetValue(DisabledImageProperty, value); }
        }

        /// <summary>
        /// Shared by all four image path properties. It reads only the new value, so it behaves the
        /// same whichever property changed.
        /// </summary>
        private static void ImageSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // A null path is treated like an empty one.
            if (!string.IsNullOrEmpty(e.NewValue as string))
            {
                // The returned resource stream is not stored or assigned to anything.
                Application.GetResourceStream(new Uri("pack://application:,,," + (string)e.NewValue));
            }
        }

    }
}
