/*
 * Extends a radio button with image paths and image sizes stored as dependency properties, so
 * styles, bindings and XAML can set them on each instance. Nine string properties name a back,
 * icon and tip image, each in a normal, hover and press form. Six double properties give the width
 * and height of those three images. Every path change runs one shared callback, which turns the
 * path into an application pack URI and requests that resource. The static constructor points the
 * default style key at this type, which is how a theme style written for this control is found.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;

namespace PhoneBrowseUI.Controls
{
    /// <summary>
    /// Checked state and group behaviour come unchanged from RadioButton; the members below only
    /// store values for the control's appearance.
    /// </summary>
    public class ChoiceButton : RadioButton
    {
        #region 定义依赖属性
        /// <summary>
        /// The wrapper only calls SetValue and GetValue, so values set here and values that XAML or
        /// a binding writes straight to the property system end up in the same store.
        /// </summary>
        public string BackNomalImage
        {
            set
            {
                SetValue(BackNomalImageProperty, value);
            }
            get
            {
                return ((string)GetValue(BackNomalImageProperty));
            }
        }
        /// <summary>
        /// The registered name must match the wrapper name for XAML to resolve it. The default is
        /// an empty string, AffectsRender asks for a redraw when the value changes, and
        /// ImageSourceChanged runs after each change.
        /// </summary>
        public static readonly DependencyProperty BackNomalImageProperty =
           DependencyProperty.Register("BackNomalImage",
                                       typeof(string),
                                       typeof(ChoiceButton),
                                       new FrameworkPropertyMetadata("",
                                       FrameworkPropertyMetadataOptions.AffectsRender,
                                       ImageSourceChanged));
        public string BackHoverImage
        {
            set
            {
                SetValue(BackHoverImageProperty, value);
            }
            get
            {
                return ((string)GetValue(BackHoverImageProperty));
            }
        }
        /// <summary>
        /// Uses the same metadata as the normal back image: an empty default, a redraw on change
        /// and the shared path callback.
        /// </summary>
        public static readonly DependencyProperty BackHoverImageProperty =
           DependencyProperty.Register("BackHoverImage",
                                       typeof(string),
                                       typeof(ChoiceButton),
                                       new FrameworkPropertyMetadata("",
                                       FrameworkPropertyMetadataOptions.AffectsRender,
                                       ImageSourceChanged));
        public string BackPressImage
        {
            set
            {
                SetValue(BackPressImageProperty, value);
            }
            get
            {
                return ((string)GetValue(BackPressImageProperty));
            }
        }
        /// <summary>
        /// Differs from the two registrations above only in its name and its backing field.
        /// </summary>
        public static readonly DependencyProperty BackPressImageProperty =
           DependencyProperty.Register("BackPressImage",
                                       typeof(string),
                                       typeof(ChoiceButton),
                                       new FrameworkPropertyMetadata("",
                                       FrameworkPropertyMetadataOptions.AffectsRender,
                                       ImageSourceChanged));
        /// <summary>
        /// The icon group works the same way as the back group. Paths must fit the form that
        /// ImageSourceChanged prefixes, for example "/Images/icon.png".
        /// </summary>
        public string IconNomalImage
        {
            set
            {
                SetValue(IconNomalImageProperty, value);
            }
            get
            {
                return ((string)GetValue(IconNomalImageProperty));
            }
        }
        /// <summary>
        /// Empty default, AffectsRender and the shared callback, the same as every image path
        /// property.
        /// </summary>
        public static readonly DependencyProperty IconNomalImageProperty =
           DependencyProperty.Register("IconNomalImage",
                                       typeof(string),
                                       typeof(ChoiceButton),
                                       new FrameworkPropertyMetadata("",
                                       FrameworkPropertyMetadataOptions.AffectsRender,
                                       ImageSourceChanged));
        public string IconHoverImage
        {
            set
            {
                SetValue(IconHoverImageProperty, value);
            }
            get
            {
                return ((string)GetValue(IconHoverImageProperty));
            }
        }
        /// <summary>
        /// Hover form of the icon path. It is registered exactly like the normal form.
        /// </summary>
        public static readonly DependencyProperty IconHoverImageProperty =
           DependencyProperty.Register("IconHoverImage",
                                       typeof(string),
                                       typeof(ChoiceButton),
                                       new FrameworkPropertyMetadata("",
                                       FrameworkPropertyMetadataOptions.AffectsRender,
                                       ImageSourceChanged));
        public string IconPressImage
        {
            set
            {
                SetValue(IconPressImageProperty, value);
            }
            get
            {
                return ((string)GetValue(IconPressImageProperty));
            }
        }
        /// <summary>
        /// Press form of the icon path. The callback cannot tell which of the nine properties
        /// changed, because it reads only e.NewValue.
        /// </summary>
        public static readonly DependencyProperty IconPressImageProperty =
           DependencyProperty.Register("IconPressImage",
                                       typeof(string),
                                       typeof(ChoiceButton),
                                       new FrameworkPropertyMetadata("",
                                       FrameworkPropertyMetadataOptions.AffectsRender,
                                       ImageSourceChanged));

        /// <summary>
        /// The tip group completes the three image slots, each with normal, hover and press paths.
        /// </summary>
        public string TipNomalImage
        {
            set
            {
                SetValue(TipNomalImageProperty, value);
            }
            get
            {
                return ((string)GetValue(TipNomalImageProperty));
            }
        }
        /// <summary>
        /// Same metadata as the other path properties.
        /// </summary>
        public static readonly DependencyProperty TipNomalImageProperty =
           DependencyProperty.Register("TipNomalImage",
                                       typeof(string),
                                       typeof(ChoiceButton),
                                       new FrameworkPropertyMetadata("",
                                       FrameworkPropertyMetadataOptions.AffectsRender, 
                                       ImageSourceChanged));
        public string TipHoverImage
        {
            set
            {
                SetValue(TipHoverImageProperty, value);
            }
            get
            {
                return ((string)GetValue(TipHoverImageProperty));
            }
        }
        /// <summary>
        /// Hover form of the tip path, registered like the rest.
        /// </summary>
        public static readonly DependencyProperty TipHoverImageProperty =
           DependencyProperty.Register("TipHoverImage",
                                       typeof(string),
                                       typeof(ChoiceButton),
                                       new FrameworkPropertyMetadata("",
                                       FrameworkPropertyMetadataOptions.AffectsRender,
                                       ImageSourceChanged));
        public string TipPressImage
        {
            set
            {
                SetValue(TipPressImageProperty, value);
            }
            get
            {
                return ((string)GetValue(TipPressImageProperty));
            }
        }
        /// <summary>
        /// Last of the nine path properties. All nine share ImageSourceChanged.
        /// </summary>
        public static readonly DependencyProperty TipPressImageProperty =
           DependencyProperty.Register("TipPressImage",
                                       typeof(string),
                                       typeof(ChoiceButton),
                                       new FrameworkPropertyMetadata("",
                                       FrameworkPropertyMetadataOptions.AffectsRender,
                                       ImageSourceChanged));



        private static void ImageSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because each property that uses this callback is registered with type
            // string.
            Application.GetResourceStream(new Uri("pack://application:,,," + (string)e.NewValue));
        }
        //定义大小属性
        public double IconImageWidth
        {
            set
            {
                SetValue(IconImageWidthProperty, value);
            }
            get
            {
                return ((double)GetValue(IconImageWidthProperty));
            }
        }
        /// <summary>
        /// Size properties default to 1.0 rather than NaN, so each has a definite value before it
        /// is set. They have AffectsRender but no change callback.
        /// </summary>
        public static readonly DependencyProperty IconImageWidthProperty =
            DependencyProperty.Register("IconImageWidth",
                                        typeof(double),
                                        typeof(ChoiceButton),
                                        new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Paired with IconImageWidth. The two are independent, so setting one leaves the other at
        /// its own value.
        /// </summary>
        public double IconImageHeight
        {
            set
            {
                SetValue(IconImageHeightProperty, value);
            }
            get
            {
                return ((double)GetValue(IconImageHeightProperty));
            }
        }
        /// <summary>
        /// Same metadata as the icon width: a default of 1.0 and a redraw on change.
        /// </summary>
        public static readonly DependencyProperty IconImageHeightProperty =
            DependencyProperty.Register("IconImageHeight",
                                        typeof(double),
                                        typeof(ChoiceButton),
                                        new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Width for the tip image. Like the other sizes it accepts any double, because the
        /// registration has no validation callback.
        /// </summary>
        public double TipImageWidth
        {
            set
            {
                SetValue(TipImageWidthProperty, value);
            }
            get
            {
                return ((double)GetValue(TipImageWidthProperty));
            }
        }
        /// <summary>
        /// A default of 1.0 and AffectsRender, matching the icon sizes.
        /// </summary>
        public static readonly DependencyProperty TipImageWidthProperty =
            DependencyProperty.Register("TipImageWidth",
                                        typeof(double),
                                        typeof(ChoiceButton),
                                        new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Height partner of TipImageWidth.
        /// </summary>
        public double TipImageHeight
        {
            set
            {
                SetValue(TipImageHeightProperty, value);
            }
            get
            {
                return ((double)GetValue(TipImageHeightProperty));
            }
        }
        /// <summary>
        /// Registered the same way as the other five size properties.
        /// </summary>
        public static readonly DependencyProperty TipImageHeightProperty =
            DependencyProperty.Register("TipImageHeight",
                                        typeof(double),
                                        typeof(ChoiceButton),
                                        new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The back image size is declared height first, the reverse of the icon and tip pairs.
        /// Only the registered names matter to the property system, not the order.
        /// </summary>
        public double BackImageHeight
        {
            set
            {
                SetValue(BackImageHeightProperty, value);
            }
            get
            {
                return ((double)GetValue(BackImageHeightProperty));
            }
        }
        /// <summary>
        /// A default of 1.0 and a redraw on change.
        /// </summary>
        public static readonly DependencyProperty BackImageHeightProperty =
            DependencyProperty.Register("BackImageHeight",
                                        typeof(double),
                                        typeof(ChoiceButton),
                                        new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Width partner of BackImageHeight.
        /// </summary>
        public double BackImageWidth
        {
            set
            {
                SetValue(BackImageWidthProperty, value);
            }
            get
            {
                return ((double)GetValue(BackImageWidthProperty));
            }
        }
        /// <summary>
        /// Last size registration. No coercion links it to the control's own Width.
        /// </summary>
        public static readonly DependencyProperty BackImageWidthProperty =
            DependencyProperty.Register("BackImageWidth",
                                        typeof(double),
                                        typeof(ChoiceButton),
                                        new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Runs once, before the type is first used. Without a theme style keyed by this type, the
        /// control gets no template and shows nothing.
        /// </summary>
        static ChoiceButton()
        {
            // Makes WPF look for a default style keyed by ChoiceButton instead of inheriting
            // RadioButton's look.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChoiceButton), new FrameworkPropertyMetadata(typeof(ChoiceButton)));
        }
        #endregion
    }
}
