using System;
using System.Windows;
using System.Windows.Controls;

namespace PhoneBrowseUI.AttachBehavior.ListViewColumnLayout
{
    /// <summary>
    /// Base Class for Layout.
    /// </summary>
    public abstract class LayoutColumn
    {
        /// <summary>
        /// Get Width Value.
        /// </summary>
        /// <param name="column">GridViewColumn</param>
        /// <param name="dp">DependencyProperty </param>
        /// <returns>Width Value.</returns>
        protected static double? GetColumnWidth(GridViewColumn column, DependencyProperty dp)
        {
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }

            // Only a locally set value counts. Values from styles, bindings or inheritance give
            // UnsetValue, so null is returned.
            object ret = column.ReadLocalValue(dp);
            // An exact type check, so a local value of any type other than double also yields
            // null.
            if (ret != null && ret.GetType() == typeof(double))
            {
                return (double)ret;
            }
            else
            {
                return null;
            }
        }
    }
}
