using System;
using System.Windows.Forms;

namespace ActualizadorGis
{
    public static class DataGridViewHelpers
    {
        public static void AutoResizeAllColumns(DataGridView dgv)
        {
            AutoResizeAllColumns(dgv, DataGridViewAutoSizeColumnMode.AllCells, true);
        }

        public static void AutoResizeAllColumns(DataGridView dgv, DataGridViewAutoSizeColumnMode defaultColumnMode)
        {
            AutoResizeAllColumns(dgv, defaultColumnMode, true);
        }

        public static void AutoResizeAllColumns(DataGridView dgv, DataGridViewAutoSizeColumnMode defaultColumnMode, bool lastColumnFill)
        {
            // A hidden grid is skipped, so calling again once it is shown is what sizes it.
            if (!dgv.Visible) return;
            var width = 0;
            // Index of the last visible column, by display order. Columns.GetLastColumn would do
            // this, but Mono's returns null.
            var lastColumn = -1;
            foreach (DataGridViewColumn col in dgv.Columns)
            {
                if (col.Visible && (lastColumn < 0 || col.DisplayIndex > dgv.Columns[lastColumn].DisplayIndex)) lastColumn = col.Index;
            }
            // Walk through all columns
            foreach (DataGridViewColumn col in dgv.Columns)
            {
                // Check if column is a check box column
                if (col is DataGridViewCheckBoxColumn)
                {
                    // Automaticly resize column
                    col.AutoSizeMode = defaultColumnMode;
                    // Check box columns keep the autosize mode for good, so they resize themselves
                    // later; other columns are sized once.
                    dgv.AutoResizeColumn(col.Index, defaultColumnMode);

                }
                // Check for the last column
                else if (lastColumnFill)
                {
                    if (col.Index == lastColumn)
                    {

                        // Calculate last column width
                        dgv.AutoResizeColumn(col.Index, defaultColumnMode);
                        // Width holds the sum of the earlier columns. If the last column ends
                        // short of the client width, Fill stretches it, and its width is then
                        // fixed so later layouts keep it.
                        if ((width + col.Width) < dgv.ClientSize.Width)
                        {
                            // Change mode to Fill
                            col.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                            // Save resized width
                            var colWidth = col.Width;
                            // Reset AutoSizeMode
                            col.AutoSizeMode = DataGridViewAutoSizeColumnMode.NotSet;
                            // Set width to resized width
                            col.Width = colWidth;
                        }
                    }
                    else
                    {
                        // Resize all other columns to defaultColumnMode
                        dgv.AutoResizeColumn(col.Index, defaultColumnMode);
                    }
                }
                else
                {
                    // Resize column if lastColumnFill is false
                    dgv.AutoResizeColumn(col.Index, defaultColumnMode);
                }
                // Sum up columns
                width += col.Width;
            }
        }
    }
}
