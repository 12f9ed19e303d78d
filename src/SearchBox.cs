/*
 * A search field made of a Panel that paints its own rounded frame and magnifier glyph and hosts a
 * borderless TextBox. The _placeholder flag has two jobs: it marks when the grey hint text is
 * showing, and it also blocks QueryChanged while the class itself rewrites the text. Query returns
 * the trimmed typed text, or an empty string while the hint shows.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SysInfoViewer
{
    /// <summary>搜索框：带放大镜图标的全局搜索输入，实时触发 QueryChanged。</summary>
    internal class SearchBox : Panel
    {
        private readonly float _scale;
        private readonly TextBox _box;
        /// <summary>
        /// While true, TextChanged raises nothing, so assigning Text under this flag never reaches
        /// listeners.
        /// </summary>
        private bool _placeholder;
        private readonly string _placeholderText = "搜索全部信息…";

        public event EventHandler QueryChanged;

        public SearchBox(float scale)
        {
            _scale = scale;
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Theme.Surface;

            _box = new TextBox();
            _box.BorderStyle = BorderStyle.None;
            _box.BackColor = Theme.Surface;
            _box.ForeColor = Theme.Text;
            _box.Font = new Font("Microsoft YaHei UI", 9.5f, FontStyle.Regular);
            _box.TextChanged += delegate
            {
                // Skips events caused by placeholder swaps and by programmatic text changes.
                if (_placeholder) return;
                if (QueryChanged != null) QueryChanged(this, EventArgs.Empty);
            };
            _box.GotFocus += delegate { if (_placeholder) SetPlaceholder(false); };
            _box.LostFocus += delegate { if (!_placeholder && _box.Text.Length == 0) SetPlaceholder(true); };
            _box.KeyDown += delegate(object sender, KeyEventArgs e)
            {
                // SuppressKeyPress stops the Escape key from going on to the TextBox as a key
                // press after the clear.
                if (e.KeyCode == Keys.Escape) { ClearQuery(); e.SuppressKeyPress = true; }
            };
            Controls.Add(_box);
            SetPlaceholder(true);
        }

        private void SetPlaceholder(bool on)
        {
            // The flag is raised before the Text assignment so that the swap raises no
            // QueryChanged. It then settles to the requested state.
            _placeholder = true;
            _box.ForeColor = on ? Theme.Faint : Theme.Text;
            _box.Text = on ? _placeholderText : "";
            _placeholder = on;
        }

        /// <summary>当前搜索文本；占位提示时为空串。</summary>
        public string Query { get { return _placeholder ? "" : _box.Text.Trim(); } }

        /// <summary>程序化设置搜索文本并触发查询。</summary>
        public void SetQuery(string text)
        {
            // Same guard as in SetPlaceholder, so exactly one event fires, at the end of this
            // method.
            _placeholder = true;
            _box.Text = text ?? "";
            _placeholder = false;
            _box.ForeColor = Theme.Text;
            if (QueryChanged != null) QueryChanged(this, EventArgs.Empty);
        }

        /// <summary>清空并恢复占位符，再触发查询。</summary>
        public void ClearQuery()
        {
            // Emptying Text under the guard raises no event of its own; the placeholder comes back
            // only while the box has no focus, so what is typed next is a query. Listeners are told
            // of the clear once, below.
            _placeholder = true;
            _box.Text = "";
            SetPlaceholder(!_box.Focused);
            if (QueryChanged != null) QueryChanged(this, EventArgs.Empty);
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            // Layout can run before the constructor has created _box.
            if (_box == null) return;
            // For example, at scale 1.5 and width 200 the box starts at x = 51 and gets 200 − 51 −
            // 18 = 131 pixels. It never gets fewer than 20.
            int left = (int)(34 * _scale);
            int h = _box.PreferredHeight;
            _box.SetBounds(left, (Height - h) / 2, Math.Max(20, Width - left - (int)(12 * _scale)), h);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Width − 1 and Height − 1 keep the 1-pixel stroke inside the client area.
            var rc = new RectangleF(0, 0, Width - 1, Height - 1);
            Draw.FillRound(g, rc, 9 * _scale, Color.FromArgb(247, 249, 252));
            Draw.StrokeRound(g, rc, 9 * _scale, Theme.Border, 1);
            // 放大镜
            using (var pen = new Pen(Theme.Faint, 1.5f))
            {
                // At scale 1 the circle spans x = 12 to 22, which keeps it clear of the text
                // starting at x = 34.
                int cx = (int)(17 * _scale), cy = Height / 2;
                int r = (int)(5 * _scale);
                g.DrawEllipse(pen, cx - r, cy - r, r * 2, r * 2);
                g.DrawLine(pen, cx + r - 1, cy + r - 1, cx + r + 3, cy + r + 3);
            }
            base.OnPaint(e);
        }
    }
}
