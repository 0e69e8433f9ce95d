/*
 * A SplitContainer that can draw a two-line groove across its splitter bar. The divider's
 * visibility, length mode, custom length and margin live in private fields. Each setter stores its
 * value and repaints, and OnPaint reads these fields to draw two parallel lines centred on the
 * splitter and on the control. Resizing also triggers a repaint, so a full-line divider follows
 * the new size.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ActualizadorGis
{
    public class SplitContainerEx : SplitContainer
    {
        public enum DividerWidthModeEnum
        {
            FullLine = 0,
            Custom = 1
        }

        /// <summary>
        /// Length used when no custom length is reported; it is static, so every instance shares
        /// it.
        /// </summary>
        static int DEFAULT_DIVIDER_WIDTH = 50;
        bool _ShowDivider;
        DividerWidthModeEnum _DividerWidthMode;
        int _DividerWidthCustom;
        int _DividerMargin;

        public SplitContainerEx()
        {
            // The starting width of 5 matches the minimum that the SplitterWidth setter enforces.
            base.SplitterWidth = 5;
            _ShowDivider = false;
            _DividerWidthMode = DividerWidthModeEnum.FullLine;
            _DividerWidthCustom = DEFAULT_DIVIDER_WIDTH;
            _DividerMargin = 5;
        }
        [System.ComponentModel.Description("Determines the thickness of the splitter.")]
        [System.ComponentModel.DefaultValue(5)]
        public new virtual int SplitterWidth
        {
            get
            {
                return base.SplitterWidth;
            }
            set
            {
                // Widths below 5 are raised to 5; for example, setting 3 stores 5.
                base.SplitterWidth = Math.Max(value, 5);

                // Repaints only in the designer or when the window handle exists, the same
                // condition every setter here uses.
                if (DesignMode || Handle != IntPtr.Zero) Invalidate();
            }
        }
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.DefaultValue(false)]
        public bool ShowDivider
        {
            get { return _ShowDivider; }
            set
            {
                _ShowDivider = value;
                if (DesignMode || Handle != IntPtr.Zero) Invalidate();
            }
        }
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.DefaultValue(DividerWidthModeEnum.FullLine)]
        public DividerWidthModeEnum DividerWidthMode
        {
            get { return _DividerWidthMode; }
            set
            {
                _DividerWidthMode = value;
                if (DesignMode || Handle != IntPtr.Zero) Invalidate();
            }
        }
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.DefaultValue(5)]
        public int DividerMargin
        {
            get { return _DividerMargin; }
            set
            {
                _DividerMargin = value;
                if (DesignMode || Handle != IntPtr.Zero) Invalidate();
            }
        }
        [System.ComponentModel.Category("Appearance")]
        public int? DividerWidthCustom
        {
            get
            {
                // Reports null unless the mode is Custom, so OnPaint then falls back to
                // DEFAULT_DIVIDER_WIDTH. The stored value survives mode changes.
                if (_DividerWidthMode == DividerWidthModeEnum.Custom)
                    return _DividerWidthCustom;
                else
                    return null;
            }
            set
            {
                // Assigning null keeps the stored length, and this setter never switches the mode.
                if (value.HasValue)
                {
                    _DividerWidthCustom = value.Value;
                }
                if (DesignMode || Handle != IntPtr.Zero) Invalidate();
            }
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (ShowDivider)
            {
                // The graphics state is saved so that the quality and unit settings below do not
                // carry over to later drawing on the same Graphics.
                var state = e.Graphics.Save();

                PointF[] p1 = new PointF[2];
                PointF[] p2 = new PointF[2];

                float ancho;

                // In FullLine mode both branches below replace this value, so the custom length
                // only matters in Custom mode.
                ancho = DividerWidthCustom ?? DEFAULT_DIVIDER_WIDTH;

                if (Orientation == Orientation.Horizontal)
                {
                    if (DividerWidthMode == DividerWidthModeEnum.FullLine)
                    {
                        // Horizontal orientation splits top from bottom, so the divider runs
                        // across the width. For example, Width 200 and margin 5 give a length of
                        // 190, drawn from x 5 to x 195.
                        ancho = this.Width - _DividerMargin * 2;
                    }

                    float centerX = this.Width / 2.0F;
                    // Centre of the splitter bar. SplitterDistance 100 and SplitterWidth 5 give
                    // 102.5, so the two lines sit at y 101.5 and y 103.5.
                    float splitterPos = this.SplitterDistance + this.SplitterWidth / 2.0F;
                    p1[0] = new PointF(centerX - ancho / 2, splitterPos - 1);
                    p1[1] = new PointF(centerX + ancho / 2, splitterPos - 1);
                    p2[0] = new PointF(centerX - ancho / 2, splitterPos + 1);
                    p2[1] = new PointF(centerX + ancho / 2, splitterPos + 1);
                }
                else
                {
                    if (DividerWidthMode == DividerWidthModeEnum.FullLine)
                    {
                        // Vertical orientation mirrors the horizontal case: the length is measured
                        // along the height and the lines are offset in x.
                        ancho = this.Height - _DividerMargin * 2;
                    }

                    float splitterPos = this.SplitterDistance + this.SplitterWidth / 2.0F;
                    float centerY = this.Height / 2.0F;

                    p1[0] = new PointF(splitterPos - 1, centerY - ancho / 2);
                    p1[1] = new PointF(splitterPos - 1, centerY + ancho / 2);
                    p2[0] = new PointF(splitterPos + 1, centerY - ancho / 2);
                    p2[1] = new PointF(splitterPos + 1, centerY + ancho / 2);
                }

                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                e.Graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                e.Graphics.PageUnit = GraphicsUnit.Pixel;
                e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
                e.Graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

                // Both lines use the system button-shadow colour, so they follow the current
                // system colour scheme.
                e.Graphics.DrawLines(System.Drawing.SystemPens.ButtonShadow, p1);
                e.Graphics.DrawLines(System.Drawing.SystemPens.ButtonShadow, p2);

                e.Graphics.Restore(state);
            }
        }
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Repaints on resize because the full-line length and the centre point both depend on
            // the control's size.
            if (DesignMode || Handle != IntPtr.Zero) Invalidate();
        }
    }
}
