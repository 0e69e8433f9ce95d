/*
 * Draws a check box in a grid column header beside the header text and keeps it in step with the
 * check box cells of that column. Clicking the box, or pressing Space on the header, writes the
 * opposite value into every row of the column and raises CheckBoxClicked. Editing a row makes the
 * header recount the column and show unchecked, mixed or checked. The cell hooks the grid's events
 * on its first Paint, because it has no grid when constructed, and unhooks them once a newer
 * header cell has replaced it. CheckBoxStateHelper treats each CheckBoxState value as a check part
 * plus a visual part, so hover and press can change without losing checked or mixed, and the
 * reverse.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace ActualizadorGis
{
    public class DatagridViewCheckBoxHeaderCell : DataGridViewColumnHeaderCell
    {
        #region Constructors

        /// <summary>
        /// Glyph rectangle in grid coordinates, recomputed on each Paint and drawn there. Before
        /// the first paint it is empty, so hit tests never succeed.
        /// </summary>
        private Rectangle boxBounds;
        /// <summary>
        /// Top-left of the cell in grid coordinates at the last Paint. IsBoxContains adds it to the
        /// cell-relative mouse position.
        /// </summary>
        private Point cellLocation;
        /// <summary>
        /// True only while ToggleChecked writes the rows, so the CellValueChanged events those
        /// writes raise do not recount the column midway.
        /// </summary>
        private bool headerCheckBoxClicked;
        /// <summary>
        /// Set once the grid events are hooked, so later paints do not subscribe again.
        /// </summary>
        private bool inited;
        /// <summary>
        /// Set by OnMouseClick and cleared by GridColumnHeaderMouseClick, which reads it to tell
        /// whether the cell already handled the click.
        /// </summary>
        private bool cliqueNaCelula;

        public DatagridViewCheckBoxHeaderCell()
        {
            // Starts unchecked; the real state comes from the rows once the cell is painted inside
            // a grid.
            this.CheckBoxState = CheckBoxState.UncheckedNormal;
        }

        #endregion

        #region Properties

        bool _MixedGoesToUnChecked;

        /// <summary>
        /// Gets or sets a value indicating whether a mixed state counts as checked and turns unchecked when <see cref="Checked"/> is set to false. Default value is <see langword="false"/>.
        /// </summary>
        [global::System.ComponentModel.DefaultValue(false)]
        public bool MixedGoesToUnchecked
        {
            get { return this._MixedGoesToUnChecked; }
            set { this._MixedGoesToUnChecked = value; }
        }

        CheckBoxState _CheckBoxState;

        /// <summary>
        /// Gets or sets the state of the header check box.
        /// </summary>
        public CheckBoxState CheckBoxState
        {
            get
            {
                return this._CheckBoxState;
            }
            set
            {
                this._CheckBoxState = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="DatagridViewCheckBoxHeaderCell"/> is checked, based on <see cref="CheckBoxStateHelper.IsExactChecked(CheckBoxState)"/> and <see cref="CheckBoxStateHelper.IsExactMixed(CheckBoxState)"/>.
        /// </summary>
        public bool Checked
        {
            get
            {
                // With this flag a mixed column reads as checked, so the next toggle unchecks
                // every row. Without it, mixed reads as unchecked and the toggle checks them.
                if (MixedGoesToUnchecked)
                {
                    return CheckBoxStateHelper.IsExactMixed(CheckBoxState) ||
                        CheckBoxStateHelper.IsExactChecked(CheckBoxState);
                }
                else
                {
                    return CheckBoxStateHelper.IsExactChecked(CheckBoxState);
                }

            }
            set
            {
                // Setting false on a mixed state gives unchecked with the same visual part, for
                // example MixedHot (10) becomes UncheckedHot (2). Setting true leaves it mixed,
                // which still reads as checked.
                if (MixedGoesToUnchecked && CheckBoxStateHelper.IsExactMixed(CheckBoxState))
                {
                    CheckBoxState = CheckBoxStateHelper.SetUnchecked(CheckBoxState, !value);
                }
                else
                {
                    // Here true moves any state to checked, while false unchecks only a checked
                    // state and leaves an unchecked or mixed one as it is.
                    CheckBoxState = CheckBoxStateHelper.SetChecked(CheckBoxState, value);
                }
            }
        }

        #endregion

        #region Events

        public event CheckBoxClickedHandler CheckBoxClicked;
        public delegate void CheckBoxClickedHandler(bool @checked);
        /// <summary>
        /// ToggleChecked calls this with the value it has just written to the rows.
        /// </summary>
        public void OnCheckBoxClicked(bool value)
        {
            if (CheckBoxClicked != null)
            {
                CheckBoxClicked(value);
            }
        }

        #endregion

        #region Methods

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates dataGridViewElementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            Size glyphSize = CheckBoxRenderer.GetGlyphSize(graphics, CheckBoxState.UncheckedNormal);

            var paintHeaderText = (paintParts & DataGridViewPaintParts.ContentForeground) == DataGridViewPaintParts.ContentForeground;
            // Painting with a null value draws the background and borders without text, so the
            // text can be drawn again, shifted, below.
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, dataGridViewElementState, null, null, errorText, cellStyle, advancedBorderStyle, paintParts);

            if(paintHeaderText)
            {
                Rectangle headerBounds = cellBounds;
                // The text starts after the glyph plus a 5-pixel gap, and its width shrinks by the
                // same amount so it stays inside the cell.
                headerBounds.Offset(glyphSize.Width + 5, 0);
                headerBounds.Width -= glyphSize.Width + 5;

                base.Paint(graphics, clipBounds, headerBounds, rowIndex, dataGridViewElementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, DataGridViewPaintParts.ContentForeground);
            }
            

            // Hooking happens here because the cell has no DataGridView in its constructor.
            if (DataGridView != null && !this.inited)
            {
                InitializeGridEvents();
            }
            
            //get text width
            Size textSize = TextRenderer.MeasureText(formattedValue as string, cellStyle.Font, cellBounds.Size);
            //calc boxBounds
            Rectangle boxRect = cellBounds;
            boxRect.Width -= textSize.Width;
            //shift left according to alignment    
            switch (cellStyle.Alignment)
            {
                case DataGridViewContentAlignment.BottomCenter:
                case DataGridViewContentAlignment.MiddleCenter:
                case DataGridViewContentAlignment.TopCenter:
                    // Centres glyph, gap and text as one block. In a cell at X 100 and 120 wide,
                    // with text 60 and glyph 13 wide, X is 100 + (120 - 78) / 2 = 121, and the
                    // glyph is drawn 5 pixels further right, at 126, centred vertically.
                    boxRect.X = cellBounds.X + (cellBounds.Width - (textSize.Width + glyphSize.Width + 5)) / 2;
                    break;
                case DataGridViewContentAlignment.BottomRight:
                case DataGridViewContentAlignment.MiddleRight:
                case DataGridViewContentAlignment.TopRight:
                    // Right-aligned, the block ends at the cell's right edge. Left alignments
                    // match no case and keep the cell's own X.
                    boxRect.X = cellBounds.X + (cellBounds.Width - (textSize.Width + glyphSize.Width + 5));
                    break;
            }
            //cache location
            cellLocation = cellBounds.Location;
            //cache boxBounds
            boxBounds = new Rectangle(new Point(boxRect.Location.X + 5, boxRect.Location.Y + boxRect.Height / 2 - glyphSize.Height / 2), glyphSize);
            //paint it!
            CheckBoxRenderer.DrawCheckBox(graphics, boxBounds.Location, CheckBoxState);
        }

        /// <summary>
        /// Adds the glyph and the 5-pixel gap, so column autosizing leaves room for the box beside
        /// the text.
        /// </summary>
        protected override Size GetPreferredSize(Graphics graphics, DataGridViewCellStyle cellStyle, int rowIndex, Size constraintSize)
        {
            //default (i.e. width of risizable border and text content, not glyph size)
            Size baseSize = base.GetPreferredSize(graphics, cellStyle, rowIndex, constraintSize);
            //glyph size
            Size glyphSize = CheckBoxRenderer.GetGlyphSize(graphics, CheckBoxState.UncheckedNormal);
            //plus some margin
            return new Size(baseSize.Width + glyphSize.Width + 5, baseSize.Height);
        }

        protected override void OnMouseClick(DataGridViewCellMouseEventArgs e)
        {
            this.cliqueNaCelula = true;
            // Only a click inside the glyph toggles; a click on the text gets the base handling
            // alone.
            if (IsBoxContains(e.X, e.Y))
            {
                ToggleChecked();
            }
            base.OnMouseClick(e);
        }

        protected override void OnMouseDoubleClick(DataGridViewCellMouseEventArgs e)
        {
            // Same hit test as a single click, so each double-click event inside the box also
            // toggles.
            if (IsBoxContains(e.X, e.Y))
            {
                ToggleChecked();
            }
            base.OnMouseDoubleClick(e);
        }

        protected override void OnKeyUp(KeyEventArgs e, int rowIndex)
        {
            // Space toggles whatever the mouse position, since a key event has no location to
            // test.
            if (e.KeyCode == Keys.Space)
            {
                ToggleChecked();
            }
            base.OnKeyUp(e, rowIndex);
        }

        protected override void OnMouseMove(DataGridViewCellMouseEventArgs e)
        {
            // Hot follows the pointer over the box only, not the whole cell, and the check part is
            // kept.
            MarkHot(IsBoxContains(e.X, e.Y));
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(int rowIndex)
        {
            MarkHot(false);
            base.OnMouseLeave(rowIndex);
        }

        protected override void OnMouseDown(DataGridViewCellMouseEventArgs e)
        {
            // The pressed look shows only when the button goes down inside the box; OnMouseUp
            // clears it wherever the button is released.
            MarkPressed(IsBoxContains(e.X, e.Y));
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(DataGridViewCellMouseEventArgs e)
        {
            MarkPressed(false);
            base.OnMouseUp(e);
        }

        #region Grid Event Hooks

        private void InitializeGridEvents()
        {
            this.inited = true;
            //partial fix for link to grid events without EndEdit

            this.DataGridView.CellValueChanged +=
                new DataGridViewCellEventHandler(GridCellValueChanged);
            this.DataGridView.CurrentCellDirtyStateChanged +=
                new EventHandler(GridCurrentCellDirtyStateChanged);
            this.DataGridView.ColumnHeaderMouseClick +=
                new DataGridViewCellMouseEventHandler(GridColumnHeaderMouseClick);

            // Reads the rows now, so the header matches data already in the grid rather than the
            // constructor's unchecked state.
            SetCellStateOnContents();
        }

        /// <summary>
        /// Mono's grid raises only this event for a click on a header cell, without calling the
        /// cell's OnMouseClick; the flag keeps a grid that calls both from toggling twice.
        /// </summary>
        private void GridColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (UnhookIfReplaced())
                return;

            // A click on another column's header is ignored. The flag is cleared on every call, so
            // it covers one click only.
            if (e.ColumnIndex == this.ColumnIndex && !this.cliqueNaCelula)
            {
                this.OnMouseClick(e);
            }
            this.cliqueNaCelula = false;
        }

        private void GridCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (UnhookIfReplaced())
                return;

            // Writes made by ToggleChecked have already set the header state, so they are not
            // recounted.
            if (this.headerCheckBoxClicked)
                return;

            // A change in any column triggers the recount, which reads only this cell's column.
            // Row index -1 is the header row and is skipped.
            if (DataGridView != null && e.RowIndex >= 0)
            {
                RowCheckboxClick(
                    DataGridView[e.ColumnIndex, e.RowIndex]);
            }
        }

        private void GridCurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (UnhookIfReplaced())
                return;

            if (DataGridView == null)
                return;

            if (DataGridView.CurrentCell is DataGridViewCheckBoxCell)
            {
                // A check box cell stays dirty until committed. Committing here makes
                // CellValueChanged fire on the click itself, so the header updates while the user
                // is still on the row. Any check box cell in the grid is committed, not only this
                // column's.
                DataGridView.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        /// <summary>
        /// Mono leaves a header cell that the column no longer holds (the grid rebuilds its columns
        /// on each new DataSource) with its grid and column index, so that cell stays hooked; it
        /// unhooks itself on the first grid event it gets, instead of toggling the rows again.
        /// </summary>
        private bool UnhookIfReplaced()
        {
            // Still the column's header cell, or no grid to detach from: keep handling the event.
            if (DataGridView == null || this.OwningColumn.HeaderCell == this)
                return false;

            this.DataGridView.CellValueChanged -= GridCellValueChanged;
            this.DataGridView.CurrentCellDirtyStateChanged -= GridCurrentCellDirtyStateChanged;
            this.DataGridView.ColumnHeaderMouseClick -= GridColumnHeaderMouseClick;
            return true;
        }

        private void RowCheckboxClick(DataGridViewCell checkBox)
        {
            if (checkBox == null)
                return;

            SetCellStateOnContents();
        }

        /// <summary>
        /// Manages the <see cref="CheckBoxState"/> on the grid.
        /// </summary>
        private void SetCellStateOnContents()
        {
            if (DataGridView == null)
                return;

            int countChecked = 0;
            // A null value (such as the new row's) counts as unchecked.
            foreach (DataGridViewRow row in DataGridView.Rows)
            {
                // The as bool? conversion turns any non-boolean value into null, so strings or
                // numbers also count as unchecked.
                if (row.Cells[ColumnIndex].Value as bool? == true)
                {
                    countChecked++;
                }
            }
            // An empty grid gives 0 and shows unchecked. With 3 rows and 2 true the header shows
            // mixed; with all 3 true it shows checked. Each Set call changes only the check part
            // and keeps any hot or pressed look.
            if (countChecked == 0)
            {
                //all unchecked
                CheckBoxState = CheckBoxStateHelper.SetUnchecked(CheckBoxState, true);
            }
            else if (countChecked < DataGridView.RowCount)
            {
                //mixed
                CheckBoxState = CheckBoxStateHelper.SetMixed(CheckBoxState, true);
            }
            else
            {
                //all checked
                CheckBoxState = CheckBoxStateHelper.SetChecked(CheckBoxState, true);
            }

            DataGridView.InvalidateCell(this);
        }
        #endregion
        #region Mouse Hook Helpers

        private bool IsBoxContains(int x, int y)
        {
            // Mouse arguments are relative to the cell while boxBounds is in grid coordinates, so
            // a click at (8, 10) in a cell at (100, 0) is tested as (108, 10).
            return this.boxBounds.Contains(
                new Point(x + this.cellLocation.X, y + this.cellLocation.Y));
        }

        private void ToggleChecked()
        {
            this.headerCheckBoxClicked = true;
            // The new value comes from the header, not the rows: a mixed column with
            // MixedGoesToUnchecked off reads unchecked, so every row gets checked.
            bool value = !Checked;

            foreach (DataGridViewRow row in DataGridView.Rows)
            {
                row.Cells[ColumnIndex].Value = value;
            }
            // Reloads the current cell's editor so a row being edited shows the new value.
            DataGridView.RefreshEdit();
            OnCheckBoxClicked(Checked = value);

            DataGridView.InvalidateCell(this);

            // Cleared after all writes, so later row edits recount the column again.
            this.headerCheckBoxClicked = false;
        }

        private void MarkHot(bool value)
        {
            if (DataGridView == null)
                return;
            
            // Only the visual part changes: CheckedNormal (5) becomes CheckedHot (6). False turns
            // CheckedHot back to CheckedNormal but leaves a pressed state alone.
            CheckBoxState = CheckBoxStateHelper.SetHot(CheckBoxState, value);
            DataGridView.InvalidateCell(this);
        }

        private void MarkPressed(bool value)
        {
            if (DataGridView == null)
                return;

            CheckBoxState = CheckBoxStateHelper.SetPressed(CheckBoxState, value);
            DataGridView.InvalidateCell(this);
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// Each CheckBoxState value v maps to index v - 1. Index / 4 is the check part (0 unchecked, 1
    /// checked, 2 mixed) and index % 4 the visual part (0 normal, 1 hot, 2 pressed, 3 disabled).
    /// </summary>
    public static class CheckBoxStateHelper
    {
        public static bool IsExactUnchecked(CheckBoxState state)
        {
            // Range tests on the raw values: 1 to 4 unchecked, 5 to 8 checked, 9 to 12 mixed.
            return state > 0 && state < CheckBoxState.CheckedNormal;
        }

        public static bool IsExactChecked(CheckBoxState state)
        {
            return state > CheckBoxState.UncheckedDisabled && state < CheckBoxState.MixedNormal;
        }

        public static bool IsExactMixed(CheckBoxState state)
        {
            return state > CheckBoxState.CheckedDisabled && state <= CheckBoxState.MixedDisabled; 
        }

        public static bool IsDisabled(CheckBoxState state)
        {
            // These test the raw value, not the index, so remainder 0 (values 4, 8, 12) is
            // disabled and remainder 1 (values 1, 5, 9) is normal.
            return (int)state % 4 == 0;
        }

        public static bool IsNormal(CheckBoxState state)
        {
            return (int)state % 4 == 1;
        }

        public static bool IsHot(CheckBoxState state)
        {
            return (int)state % 4 == 2;
        }

        public static bool IsPressed(CheckBoxState state)
        {
            return (int)state % 4 == 3;
        }

        public static CheckBoxState SetDisabled(CheckBoxState state, bool value)
        {
            // The remainders passed here are index remainders, one less than the raw remainders
            // the Is methods test.
            return SetModulo(state, value, 3, 0);
        }

        public static CheckBoxState SetNormal(CheckBoxState state, bool value)
        {
            return SetModulo(state, value, 0, 0);
        }

        public static CheckBoxState SetHot(CheckBoxState state, bool value)
        {
            return SetModulo(state, value, 1, 0);
        }

        public static CheckBoxState SetPressed(CheckBoxState state, bool value)
        {
            return SetModulo(state, value, 2, 0);
        }

        public static CheckBoxState SetUnchecked(CheckBoxState state, bool value)
        {
            // The first number is the check part set when value is true, the second the one used
            // when value is false. So SetUnchecked(false) on an unchecked state makes it checked.
            return SetQuotient(state, value, 0, 1);
        }

        public static CheckBoxState SetChecked(CheckBoxState state, bool value)
        {
            return SetQuotient(state, value, 1, 0);
        }

        public static CheckBoxState SetMixed(CheckBoxState state, bool value)
        {
            return SetQuotient(state, value, 2, 2);
        }

        public static CheckBoxState SetModulo(CheckBoxState state, bool value, int trueModulo, int falseModulo)
        {
            var index = ToIndex(state);
            var quotient = index / 4;
            var mod = index % 4;
            // A state that already matches is returned as is: value true with the visual part
            // already trueModulo, or value false with any other visual part.
            if (mod == trueModulo && value == true) return state;
            if (mod != trueModulo && value == false) return state;
            // Otherwise the check part is kept and the visual part replaced. SetHot(MixedNormal 9,
            // true) gives index 8, quotient 2, mod 0, and Restore(2, 1) = 10, MixedHot.
            return Restore(quotient, value ? trueModulo : falseModulo);
        }

        public static CheckBoxState SetQuotient(CheckBoxState state, bool value, int trueQuotient, int falseQuotient)
        {
            var index = ToIndex(state);
            var quotient = index / 4;
            var mod = index % 4;
            if (quotient == trueQuotient && value == true) return state;
            if (quotient != trueQuotient && value == false) return state;
            // Mirror of SetModulo on the check part. SetChecked(UncheckedPressed 3, true) gives
            // index 2, quotient 0, mod 2, and Restore(1, 2) = 7, CheckedPressed.
            return Restore(value ? trueQuotient : falseQuotient, mod);
        }

        static int ToIndex(CheckBoxState value)
        {
            // Shifts the enum's values, which start at 1, to start at 0, so division by 4 groups
            // them in blocks of four.
            return (int)value - 1;
        }

        static CheckBoxState Restore(int quotient, int mod)
        {
            // Inverse of ToIndex: quotient 1 with mod 3 gives 4 + 3 + 1 = 8, CheckedDisabled.
            return (CheckBoxState)((4 * quotient) + mod + 1);
        }
    }
}
