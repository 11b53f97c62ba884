/*
 * Draws a custom window caption. CaptionButton paints minimize, maximize, restore and close
 * glyphs, with a hover highlight for each. TitleBar docks to the top of the form, lines up three
 * of these buttons at its right edge, and paints a logo mark and the document title. Button clicks
 * and double-clicks are forwarded to OwnerForm, and nothing happens while OwnerForm is null. A
 * left press on the bar is passed to Windows as a caption press, so the system moves the form. The
 * owner calls SetDark and SetMaximized to update the theme and the maximize glyph.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace EdgePdf
{
    // Close / minimize / maximize button drawn like the Windows 11 captions.
    internal class CaptionButton : Control
    {
        /// <summary>
        /// This is a public field, so SetMaximized can switch it between Maximize and Restore after
        /// construction.
        /// </summary>
        public CaptionKind Kind;
        /// <summary>
        /// Set on mouse enter and cleared on mouse leave; it decides whether a highlight background
        /// is painted.
        /// </summary>
        private bool hot = false;

        public CaptionButton(CaptionKind kind)
        {
            Kind = kind;
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // The 46-pixel width matches the step that TitleBar.OnResize uses to place the
            // buttons.
            Width = 46;
            Cursor = Cursors.Default;
            TabStop = false;
        }

        public bool Dark { get; set; }

        protected override void OnMouseEnter(EventArgs e) { hot = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { hot = false; Invalidate(); base.OnMouseLeave(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Color back;
            if (hot)
            {
                if (Kind == CaptionKind.Close)
                    back = Color.FromArgb(196, 43, 28);                 // Windows close red
                else
                    back = Dark ? Color.FromArgb(58, 59, 62) : Color.FromArgb(230, 232, 236); // overlay
            }
            else
            {
                // When not hovered, the button clears to its parent's BackColor, or to white if it
                // has no parent, so it follows the bar colour chosen by SetDark.
                back = Color.Transparent;
                g.Clear(Parent != null ? Parent.BackColor : Color.White);
            }
            if (hot)
            {
                using (var b = new SolidBrush(back)) g.FillRectangle(b, 0, 0, Width, Height);
            }

            Color fore = (hot && Kind == CaptionKind.Close)
                ? Color.White
                : (Dark ? Color.FromArgb(232, 234, 237) : Color.FromArgb(32, 33, 36));
            // Each glyph fits a 10-pixel square centred on the button. On a 46x40 button, cx=23
            // and cy=20, so the minimize line runs from x=18 to x=28 at y=20.
            float m = 10.0f;
            float cx = Width / 2.0f, cy = Height / 2.0f;
            using (var p = new Pen(fore, 1.0f))
            {
                p.StartCap = LineCap.Flat;
                p.EndCap = LineCap.Flat;
                switch (Kind)
                {
                    case CaptionKind.Minimize:
                        g.DrawLine(p, cx - m / 2, cy, cx + m / 2, cy);
                        break;
                    case CaptionKind.Maximize:
                        g.DrawRectangle(p, cx - m / 2, cy - m / 2, m, m);
                        break;
                    case CaptionKind.Restore:
                        // two overlapping squares
                        g.DrawRectangle(p, cx - m / 2, cy - m / 2 + 2, m - 2, m - 2);
                        g.DrawRectangle(p, cx - m / 2 + 2, cy - m / 2, m - 2, m - 2);
                        break;
                    case CaptionKind.Close:
                        g.DrawLine(p, cx - m / 2, cy - m / 2, cx + m / 2, cy + m / 2);
                        g.DrawLine(p, cx - m / 2, cy + m / 2, cx + m / 2, cy - m / 2);
                        break;
                }
            }
        }
    }

    internal class TitleBar : Panel
    {
        /// <summary>
        /// Sending WM_NCLBUTTONDOWN with HTCAPTION makes Windows treat the press as a click on a
        /// real caption, which starts its move loop.
        /// </summary>
        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int HTCAPTION = 2;

        private readonly CaptionButton btnMin, btnMax, btnClose;
        public MainForm OwnerForm;
        public bool Dark = false;
        public string DocName = "";

        public TitleBar()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Dock = DockStyle.Top;
            BackColor = Color.FromArgb(247, 248, 250);

            btnMin = new CaptionButton(CaptionKind.Minimize);
            btnMax = new CaptionButton(CaptionKind.Maximize);
            btnClose = new CaptionButton(CaptionKind.Close);
            Controls.Add(btnMin); Controls.Add(btnMax); Controls.Add(btnClose);

            // Setting the height raises a resize, and OnResize then lays out the buttons that were
            // just added.
            Height = 40;

            btnMin.Click += delegate { if (OwnerForm != null) OwnerForm.WindowState = FormWindowState.Minimized; };
            btnMax.Click += delegate { if (OwnerForm != null) OwnerForm.ToggleMaximize(); };
            btnClose.Click += delegate { if (OwnerForm != null) OwnerForm.Close(); };

            MouseDown += OnBarMouseDown;
            MouseDoubleClick += OnBarDoubleClick;
        }

        private void OnBarMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || OwnerForm == null) return;
            // Drag the form: hand the title bar to Windows as if the caption were clicked.
            MainForm.ReleaseCaptureNative();
            MainForm.SendMessageNative(OwnerForm.Handle, WM_NCLBUTTONDOWN, (IntPtr)HTCAPTION, IntPtr.Zero);
        }

        private void OnBarDoubleClick(object sender, MouseEventArgs e)
        {
            if (OwnerForm != null) OwnerForm.ToggleMaximize();
        }

        /// <summary>
        /// The buttons are invalidated as well, because they read both Dark and the bar's BackColor
        /// when they paint.
        /// </summary>
        public void SetDark(bool dark)
        {
            Dark = dark;
            BackColor = dark ? Color.FromArgb(32, 33, 36) : Color.FromArgb(247, 248, 250);
            btnMin.Dark = dark; btnMax.Dark = dark; btnClose.Dark = dark;
            btnMin.Invalidate(); btnMax.Invalidate(); btnClose.Invalidate();
            Invalidate();
        }

        public void SetMaximized(bool maximized)
        {
            btnMax.Kind = maximized ? CaptionKind.Restore : CaptionKind.Maximize;
            btnMax.Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Layout is skipped while any button is still unassigned during construction.
            if (btnMin == null || btnMax == null || btnClose == null) return;
            // Buttons are placed from right to left, each 46 pixels wide and as tall as the bar.
            // At Width=800, close starts at x=754, maximize at x=708 and minimize at x=662.
            int right = Width - 46;
            btnClose.Bounds = new Rectangle(right, 0, 46, Height);
            right -= 46;
            btnMax.Bounds = new Rectangle(right, 0, 46, Height);
            right -= 46;
            btnMin.Bounds = new Rectangle(right, 0, 46, Height);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);

            Color border = Dark ? Color.FromArgb(48, 49, 52) : Color.FromArgb(228, 230, 234);
            using (var p = new Pen(border))
            {
                g.DrawLine(p, 0, Height - 1, Width, Height - 1);
            }

            // Brand mark: a small rounded square with a doc glyph
            Rectangle logoRect = new Rectangle(14, (Height - 20) / 2, 20, 20);
            using (var path = Rounded(logoRect, 5))
            {
                // The 90-degree gradient runs from the lighter blue at the top to the darker blue
                // at the bottom.
                using (var lb = new LinearGradientBrush(logoRect, Color.FromArgb(66, 153, 235), Color.FromArgb(13, 84, 160), 90f))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.FillPath(lb, path);
                }
            }
            // little page glyph inside
            Rectangle page = new Rectangle(logoRect.X + 6, logoRect.Y + 5, 9, 11);
            using (var sb = new SolidBrush(Color.White)) g.FillRectangle(sb, page);
            using (var sb = new SolidBrush(Color.FromArgb(13, 84, 160)))
            {
                g.FillRectangle(sb, page.X + 2, page.Y + 3, 5, 1);
                g.FillRectangle(sb, page.X + 2, page.Y + 6, 5, 1);
                g.FillRectangle(sb, page.X + 2, page.Y + 9, 3, 1);
            }

            // Document name (title text)
            string title = string.IsNullOrEmpty(DocName) ? "ENVY PDF" : DocName;
            Color tc = Dark ? Color.FromArgb(232, 234, 237) : Color.FromArgb(30, 31, 34);
            // The text box starts 10 pixels after the mark and ends 12 pixels before the minimize
            // button, with a minimum width of 20. At Width=800 this gives x=44 and
            // width=662-34-22=606.
            Rectangle tr = new Rectangle(logoRect.Right + 10, 0, Math.Max(20, btnMin.Left - logoRect.Right - 22), Height);
            // EndEllipsis cuts long names with an ellipsis, and NoPrefix shows an ampersand as
            // itself instead of treating it as a mnemonic. The font is created and disposed on
            // each paint.
            using (var font = new Font("Segoe UI", 9.75f, FontStyle.Regular))
                TextRenderer.DrawText(g, title, font, tr, tc,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
        }

        /// <summary>
        /// Builds a clockwise path of four quarter arcs, one at each corner, with diameter
        /// 2*radius, and CloseFigure joins them with straight edges. For radius 5, each arc fits a
        /// 10x10 corner box.
        /// </summary>
        private static GraphicsPath Rounded(Rectangle r, int radius)
        {
            GraphicsPath path = new GraphicsPath();
            int d = radius * 2;
            path.AddArc(r.X, r.Y, d, d, 180f, 90f);
            path.AddArc(r.Right - d, r.Y, d, d, 270f, 90f);
            path.AddArc(r.Right - d, r.Bottom - d, d, d, 0f, 90f);
            path.AddArc(r.X, r.Bottom - d, d, d, 90f, 90f);
            path.CloseFigure();
            return path;
        }
    }
}
