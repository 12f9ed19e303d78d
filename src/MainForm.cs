/*
 * Builds the main window: a top bar with a search box, three usage cards, a section list on the
 * left and a details list filling the rest. OnLoad collects data on a background thread and hands
 * it back through BeginInvoke, which stores _data and _stats and selects the first section. That
 * selection and each change to the search query both go through ShowList, which rebuilds the
 * details list from _data. _stats stays null until loading ends, and PaintCard, PumpUntilLoaded
 * and UiReport read that as "not loaded yet". PumpUntilLoaded, CaptureBitmap and UiReport are
 * meant to be called in that order for an unattended check of the built layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace SysInfoViewer
{
    internal class InfoItem
    {
        public string Label;
        public string Value;
        public InfoItem(string label, string value) { Label = label; Value = value; }
    }

    internal class Section
    {
        public string Key;
        public string Title;
        public string Desc;
        public List<InfoItem> Items = new List<InfoItem>();
        public Section(string key, string title, string desc) { Key = key; Title = title; Desc = desc; }
    }

    internal class QuickStats
    {
        public int CpuPercent;
        public int MemPercent;
        public int DiskPercent;
        public string CpuNote = "";
        public string MemNote = "";
        public string DiskNote = "";
        public string DiskName = "";
    }

    /// <summary>主窗口：快速统计卡片、分区列表与全局搜索。</summary>
    internal class MainForm : Form
    {
        /// <summary>
        /// Pixels per logical pixel at 96 DPI. It is set once in the constructor and used by S and
        /// by every rounded-corner radius.
        /// </summary>
        private readonly float _scale;
        private readonly Font _big = new Font("Microsoft YaHei UI", 18f, FontStyle.Bold);
        private readonly SearchBox _search;
        private readonly Panel[] _cards = new Panel[3];
        private readonly ListBox _list;
        private readonly Label _title;
        private readonly Label _desc;
        private readonly ListView _items;
        /// <summary>
        /// Starts empty, so a ShowList before loading ends lists nothing.
        /// </summary>
        private List<Section> _data = new List<Section>();
        /// <summary>
        /// Null until loading ends, and serves as the loaded flag.
        /// </summary>
        private QuickStats _stats;

        public MainForm()
        {
            // At 144 DPI this gives 1.5, so S(960) becomes 1440 pixels.
            using (Graphics g = CreateGraphics()) _scale = g.DpiX / 96f;
            Text = "系统信息";
            Font = new Font("Microsoft YaHei UI", 9f);
            BackColor = Theme.Back;
            ClientSize = new Size(S(960), S(640));
            StartPosition = FormStartPosition.CenterScreen;

            _items = new ListView { Name = "items", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            _items.Columns.Add("项目", S(200));
            _items.Columns.Add("值", S(460));
            _items.Columns.Add("分区", S(100));
            _title = new Label { Dock = DockStyle.Top, Height = S(34), Text = "正在加载…",
                Font = new Font(Font.FontFamily, 13f, FontStyle.Bold), ForeColor = Theme.Text };
            _desc = new Label { Name = "desc", Dock = DockStyle.Top, Height = S(26), ForeColor = Theme.Faint };
            var body = new Panel { Dock = DockStyle.Fill, Padding = new Padding(S(12)) };
            // The title is added last, so it docks to the top first, the description sits under
            // it, and the details list fills what is left.
            body.Controls.AddRange(new Control[] { _items, _desc, _title });

            _list = new ListBox { Name = "sections", Dock = DockStyle.Left, Width = S(160), IntegralHeight = false };
            // Choosing a section ends a search, which shows that section again; the first selection,
            // made when loading ends, keeps a query typed while loading.
            _list.SelectedIndexChanged += delegate
            {
                if (_list.Focused && _search.Query.Length > 0) _search.ClearQuery();
                else ShowList();
            };

            var cards = new TableLayoutPanel { Dock = DockStyle.Top, Height = S(124), ColumnCount = 3, Padding = new Padding(S(6)) };
            string[] titles = { "CPU", "内存", "磁盘" };
            for (int i = 0; i < 3; i++)
            {
                cards.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.3f));
                // Tag holds the card's index, which PaintCard uses to pick its statistic; Text is
                // drawn as the card heading.
                _cards[i] = new Panel { Name = "card" + i, Text = titles[i], Tag = i, Dock = DockStyle.Fill, Margin = new Padding(S(6)) };
                _cards[i].Paint += PaintCard;
                cards.Controls.Add(_cards[i], i, 0);
            }

            _search = new SearchBox(_scale) { Name = "search", Dock = DockStyle.Right, Width = S(320) };
            _search.QueryChanged += delegate { ShowList(); };
            var top = new Panel { Dock = DockStyle.Top, Height = S(60), BackColor = Theme.Surface,
                Padding = new Padding(S(16), S(12), S(16), S(12)) };
            top.Controls.Add(new Label { Dock = DockStyle.Fill, Text = Text, ForeColor = Theme.Text,
                Font = new Font(Font.FontFamily, 14f, FontStyle.Bold), TextAlign = ContentAlignment.MiddleLeft });
            top.Controls.Add(_search);
            // Docking takes the last added first, so the top bar lies above the cards.
            Controls.AddRange(new Control[] { body, _list, cards, top });
        }

        /// <summary>
        /// The cast truncates, so at a scale of 1.25, S(34) is 42 rather than 43.
        /// </summary>
        private int S(int v)
        {
            return (int)(v * _scale);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Collecting takes a while, so it runs off the UI thread; a failure is handed back to the
            // UI thread's ThreadException handler, which Program sets up to show it.
            new Thread(() =>
            {
                try
                {
                    List<Section> data = Collector.Collect(Program.Log);
                    QuickStats stats = Collector.Quick();
                    // Both fields are assigned only on the UI thread, so the paint and list code
                    // never reads them while the worker is writing.
                    BeginInvoke(new Action(() =>
                    {
                        _data = data;
                        _stats = stats;
                        // Trim drops the trailing space when DiskName is empty.
                        _cards[2].Text = ("磁盘 " + stats.DiskName).Trim();
                        foreach (Panel card in _cards) card.Invalidate();
                        foreach (Section s in data) _list.Items.Add(s.Title);
                        // Setting the index raises SelectedIndexChanged. The list is not focused
                        // at this point, so the handler calls ShowList.
                        _list.SelectedIndex = 0;
                    }));
                }
                catch (Exception ex)
                {
                    // Application.OnThreadException raises the Application.ThreadException event
                    // on the UI thread.
                    BeginInvoke(new Action<Exception>(Application.OnThreadException), ex);
                }
            }) { IsBackground = true }.Start();
        }

        private void PaintCard(object sender, PaintEventArgs e)
        {
            var card = (Panel)sender;
            int i = (int)card.Tag;
            // Before loading ends, an empty QuickStats is used, so every card shows 0% with an
            // empty bar.
            QuickStats q = _stats ?? new QuickStats();
            int pct = new[] { q.CpuPercent, q.MemPercent, q.DiskPercent }[i];
            string note = _stats == null ? "正在加载…" : new[] { q.CpuNote, q.MemNote, q.DiskNote }[i];
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // One pixel is taken off the width and height so the one-pixel border stays inside the
            // panel.
            var rc = new RectangleF(0, 0, card.Width - 1, card.Height - 1);
            Draw.FillRound(g, rc, 10 * _scale, Theme.Surface);
            Draw.StrokeRound(g, rc, 10 * _scale, Theme.Border, 1);
            TextRenderer.DrawText(g, card.Text, Font, new Point(S(14), S(8)), Theme.Faint);
            TextRenderer.DrawText(g, pct + "%", _big, new Point(S(12), S(26)), Theme.Text);
            var bar = new RectangleF(S(14), S(68), card.Width - S(28), S(6));
            Draw.FillRound(g, bar, 3 * _scale, Theme.Border);
            // Values above 100 are capped. With a track 200 pixels wide and pct = 37, the filled
            // part is 74 pixels.
            bar.Width = bar.Width * Math.Min(pct, 100) / 100;
            // At 0% only the grey track is drawn.
            if (pct > 0) Draw.FillRound(g, bar, 3 * _scale, Theme.Accent);
            TextRenderer.DrawText(g, note, Font, new Point(S(14), S(80)), Theme.Faint);
        }

        // An empty query lists the chosen section; otherwise every item of every section whose
        // label or value contains the query, ignoring case.
        private void ShowList()
        {
            string q = _search.Query;
            int chosen = _list.SelectedIndex;
            _items.BeginUpdate();
            _items.Items.Clear();
            // With a query, every section is searched, not only the chosen one. With no query and
            // no selection (chosen is -1), nothing matches.
            for (int i = 0; i < _data.Count; i++)
                foreach (InfoItem it in _data[i].Items)
                    if (q.Length == 0 ? i == chosen : it.Label.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0
                                                      || it.Value.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0)
                        _items.Items.Add(new ListViewItem(new[] { it.Label, it.Value, _data[i].Title }));
            _items.EndUpdate();
            // With no query and no selection, the title and description keep their earlier text,
            // such as the loading message.
            if (q.Length > 0)
            {
                _title.Text = "搜索“" + q + "”";
                _desc.Text = "找到 " + _items.Items.Count + " 项匹配的信息";
            }
            else if (chosen >= 0)
            {
                _title.Text = _data[chosen].Title;
                _desc.Text = _data[chosen].Desc;
            }
        }

        /// <summary>处理消息，直到加载完成或超时。</summary>
        public void PumpUntilLoaded(int ms)
        {
            // Polls every 20 ms. DoEvents lets the BeginInvoke callback from the loader run, and
            // that callback is what sets _stats and ends the loop early.
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (_stats == null && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // Forces the cards and lists to paint before a capture, whether loading finished or
            // the timeout ran out.
            Refresh();
            Application.DoEvents();
        }

        // Copied from the screen, as DrawToBitmap under Mono paints only the form's background.
        public Bitmap CaptureBitmap()
        {
            // The form must be shown and unobscured on screen, because any window lying over it is
            // copied too.
            var bmp = new Bitmap(ClientSize.Width, ClientSize.Height);
            using (Graphics g = Graphics.FromImage(bmp)) g.CopyFromScreen(PointToScreen(Point.Empty), Point.Empty, ClientSize);
            return bmp;
        }

        /// <summary>UI 结构：每个控件一行，按层级缩进。</summary>
        public string UiReport(Bitmap bmp)
        {
            var sb = new StringBuilder();
            // loaded=False means PumpUntilLoaded timed out before the data arrived.
            sb.AppendLine("form " + Width + "x" + Height + "  loaded=" + (_stats != null));
            sb.AppendLine("bitmap " + bmp.Width + "x" + bmp.Height);
            Report(sb, this, 0);
            return sb.ToString();
        }

        /// <summary>
        /// Depth-first, two spaces of indent per level. Children appear in their Controls
        /// collection order, which is the reverse of the docking order.
        /// </summary>
        private static void Report(StringBuilder sb, Control parent, int depth)
        {
            foreach (Control c in parent.Controls)
            {
                sb.Append(' ', depth * 2).Append(c.GetType().Name).Append(" \"").Append(c.Name).Append("\" ")
                  .Append(c.Bounds).Append(c.Visible ? " visible" : " hidden");
                // Only controls with non-empty Text get a text= part.
                if (c.Text.Length > 0) sb.Append("  text=\"").Append(c.Text).Append('"');
                sb.AppendLine();
                Report(sb, c, depth + 1);
            }
        }
    }
}
