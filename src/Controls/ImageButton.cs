/*
 * Extends the WPF Button with dependency properties for image size, one image path per button
 * state, border visibility and content margin, for a control template to bind to. The static
 * constructor registers every property with its default and overrides the default style key, so
 * WPF looks up a style keyed by ImageButton rather than Button's. The five image path properties
 * share ImageSourceChanged, which resolves each new value against the application's resources. The
 * CLR properties only forward to GetValue and SetValue.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PhoneBrowseUI.Controls
{
    public class ImageButton : Button
    {
        /// <summary>
        /// These static readonly fields are assigned once in the static constructor; every
        /// registration uses AffectsRender, so a change causes the control to be drawn again.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty;
        public static readonly DependencyProperty ImageHeightProperty;

        public static readonly DependencyProperty NormalImageProperty;
        public static readonly DependencyProperty HoverImageProperty;
        public static readonly DependencyProperty PressedImageProperty;
        public static readonly DependencyProperty DisabledImageProperty;
        public static readonly DependencyProperty BackNomalImageProperty;

        public static readonly DependencyProperty BorderVisibilityProperty;

        /// <summary>
        /// XAML and bindings read and write the registered property directly, bypassing these
        /// wrappers, so logic added to a setter would not run for them.
        /// </summary>
        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }
        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }

        public string NormalImage
        {
            get { return (string)GetValue(NormalImageProperty); }
            set { SetValue(NormalImageProperty, value); }
        }
        public string HoverImage
        {
            get { return (string)GetValue(HoverImageProperty); }
            set { SetValue(HoverImageProperty, value); }
        }
        public string PressedImage
        {
            get { return (string)GetValue(PressedImageProperty); }
            set { SetValue(PressedImageProperty, value); }
        }
        public string DisabledImage
        {
            get { return (string)GetValue(DisabledImageProperty); }
            set { SetValue(DisabledImageProperty, value); }
        }

        /// <summary>
        /// Registered under the name "BackNomalImage" as spelled here; XAML and bindings must use
        /// that exact name.
        /// </summary>
        public string BackNomalImage
        {
            get { return (string)GetValue(BackNomalImageProperty); }
            set { SetValue(BackNomalImageProperty, value); }
        }

        private static void ImageSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The value is appended to the application pack prefix, so it is expected to be a
            // resource path beginning with a slash, such as "/Images/ok.png". WPF does not raise
            // this callback for the default empty string, only when a value is set.
            Application.GetResourceStream(new Uri("pack://application:,,," + (string)e.NewValue));
        }
        public Visibility BorderVisibility
        {
            get { return (Visibility)GetValue(BorderVisibilityProperty); }
            set { SetValue(BorderVisibilityProperty, value); }
        }
        public static readonly DependencyProperty ContentMarginProperty;
        public Thickness ContentMargin
        {
            get
            {
                return (Thickness)base.GetValue(ContentMarginProperty);
            }
            set
            {
                base.SetValue(ContentMarginProperty, value);
            }
        }

        /// <summary>
        /// Defaults set here: 120 by 40 for the image size, empty strings for all image paths,
        /// Hidden for BorderVisibility and zero thickness for ContentMargin. Hidden keeps the
        /// border's layout space while not drawing it.
        /// </summary>
        static ImageButton()
        {
            // ImageWidthProperty
            PropertyMetadata ImageWidthMetadata = new FrameworkPropertyMetadata((double)120,
                                                        FrameworkPropertyMetadataOptions.AffectsRender);
            // The defaults are cast to double because WPF rejects a registration whose default
            // value does not match the property type; a plain int literal would make the
            // registration throw.
            ImageWidthProperty = DependencyProperty.Register("ImageWidth", typeof(double), typeof(ImageButton), ImageWidthMetadata);
            // ImageHeightProperty
            PropertyMetadata ImageHeightMetadata = new FrameworkPropertyMetadata((double)40,
                                                        FrameworkPropertyMetadataOptions.AffectsRender);
            ImageHeightProperty = DependencyProperty.Register("ImageHeight", typeof(double), typeof(ImageButton), ImageHeightMetadata);

            // NormalImageProperty
            PropertyMetadata NormalImageMetadata = new FrameworkPropertyMetadata("",
                                                        FrameworkPropertyMetadataOptions.AffectsRender,
                                                        new PropertyChangedCallback(ImageSourceChanged));
            NormalImageProperty = DependencyProperty.Register("NormalImage", typeof(string), typeof(ImageButton), NormalImageMetadata);

            //  HoverImageProperty
            PropertyMetadata HoverImageMetadata = new FrameworkPropertyMetadata("",
                                                        FrameworkPropertyMetadataOptions.AffectsRender,
                                                        new PropertyChangedCallback(ImageSourceChanged));
            HoverImageProperty = DependencyProperty.Register("HoverImage", typeof(string), typeof(ImageButton), HoverImageMetadata);

            // PressedImageProperty
            PropertyMetadata PressedImageMetadata = new FrameworkPropertyMetadata("",
                                                        FrameworkPropertyMetadataOptions.AffectsRender,
                                                         new PropertyChangedCallback(ImageSourceChanged));
            PressedImageProperty = DependencyProperty.Register("PressedImage", typeof(string), typeof(ImageButton), PressedImageMetadata);

            // DisabledImageProperty
            PropertyMetadata DisabledImageMetadata = new FrameworkPropertyMetadata("",
                                                        FrameworkPropertyMetadataOptions.AffectsRender,
                                                        new PropertyChangedCallback(ImageSourceChanged));
            DisabledImageProperty = DependencyProperty.Register("DisabledImage", typeof(string), typeof(ImageButton), DisabledImageMetadata);

            // BackNomalImageProperty 
            PropertyMetadata BackNomalImageMetadata = new FrameworkPropertyMetadata("",
                                                        FrameworkPropertyMetadataOptions.AffectsRender,
                                                        new PropertyChangedCallback(ImageSourceChanged));
            BackNomalImageProperty = DependencyProperty.Register("BackNomalImage", typeof(string), typeof(ImageButton), BackNomalImageMetadata);
            //BorderVisibilityProperty
            PropertyMetadata BorderVisibilityMetadata = new FrameworkPropertyMetadata(Visibility.Hidden,
                                                        FrameworkPropertyMetadataOptions.AffectsRender);
            BorderVisibilityProperty = DependencyProperty.Register("BorderVisibility", typeof(Visibility), typeof(ImageButton), BorderVisibilityMetadata);
            //ContentMargin
            PropertyMetadata ContentMarginPropertyMetadata = new FrameworkPropertyMetadata(new Thickness(0d, 0d, 0d, 0d),
                                                        FrameworkPropertyMetadataOptions.AffectsRender);
            ImageButton.ContentMarginProperty = DependencyProperty.Register("ContentMargin", typeof(Thickness), typeof(ImageButton), ContentMarginPropertyMetadata);
           // Without this override the control would take Button's default style, which knows
           // nothing of the image, border or margin properties.
           DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton),new FrameworkPropertyMetadata(typeof(ImageButton)));
        }
    }
}
