/*
 * A WPF control that carries only a sort direction and draws nothing itself. The static
 * constructor sets its default style key to its own type, so its look comes from a theme style
 * keyed on ListSortDecorator.
 */
namespace PhoneBrowseUI.AttachBehavior.ListViewSort
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    public class ListSortDecorator : Control
    {
        /// <summary>
        /// Registered without metadata, so an unset SortDirection reads as the enum's zero value,
        /// Ascending.
        /// </summary>
        public static readonly DependencyProperty SortDirectionProperty = DependencyProperty.Register("SortDirection", typeof(ListSortDirection), typeof(ListSortDecorator));

        static ListSortDecorator()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ListSortDecorator), new FrameworkPropertyMetadata(typeof(ListSortDecorator)));
        }

        public ListSortDirection SortDirection
        {
            get
            {
                return (ListSortDirection) base.GetValue(SortDirectionProperty);
            }
            set
            {
                base.SetValue(SortDirectionProperty, value);
            }
        }
    }
}
