using System;
using System.Windows.Forms;
using System.Drawing;

namespace ActualizadorGis
{
    /// <summary>
    /// Contains helper method for <see cref="ListBox"/> and its descendants.
    /// </summary>
    public static class ListBoxHelpers
    {
        /// <summary>
        /// Set the <see cref="ListBox.HorizontalExtent"/> automaticly.
        /// </summary>
        /// <param name="lb"><see cref="ListBox"/> with items to process.</param>
        public static void AutoAdjustHorizontalExtent(ListBox lb)
        {
            // Measures with this list box's own graphics and font, so the widths match what is
            // drawn.
            using (Graphics graphics = lb.CreateGraphics())
            {
                // Starts at int.MinValue so the first item always wins; an empty list leaves the
                // extent at 0 through the clamp below.
                int longestLength = int.MinValue;
                foreach (var item in lb.Items)
                {
                    longestLength = Math.Max(longestLength, (int)Math.Round(graphics.MeasureString(item.ToString(), lb.Font).Width));
                }
                lb.HorizontalExtent = Math.Max(longestLength, 0);
            }
        }

    }
}
