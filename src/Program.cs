/*
 * Runs the program in one of three modes chosen by the first argument. "/dump" or "-dump" writes
 * the collected sections as text, by default to the temp folder. "/uicheck" or "-uicheck" shows
 * the window, waits up to 20 seconds for loading, and writes a control report plus a PNG
 * screenshot. Any other argument, or none, runs the window normally. Every mode appends progress
 * and errors to sysinfo.log beside the executable.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace SysInfoViewer
{
    internal static class Program
    {
        internal static readonly string LogPath =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sysinfo.log");

        /// <summary>
        /// Errors while writing are swallowed, so logging can never stop the program.
        /// </summary>
        internal static void Log(string message)
        {
            try
            {
                File.AppendAllText(LogPath,
                    DateTime.Now.ToString("HH:mm:ss.fff") + "  " + message + "\r\n", Encoding.UTF8);
            }
            catch { }
        }

        [STAThread]
        private static void Main(string[] args)
        {
            Log("---- start  args=[" + string.Join(" ", args) + "]  exe=" + Application.ExecutablePath);

            // Only args[0] selects the mode; args[1], if present, is the output path, and any
            // further arguments are ignored.
            if (args.Length > 0 && (args[0] == "/dump" || args[0] == "-dump"))
            {
                string path = args.Length > 1
                    ? args[1]
                    : Path.Combine(Path.GetTempPath(), "sysinfo_dump.txt");
                // In dump mode a failure is only logged, with no message box shown.
                try { DumpTo(path); Log("dump ok -> " + path); }
                catch (Exception ex) { Log("dump failed: " + ex); }
                return;
            }

            if (args.Length > 0 && (args[0] == "/uicheck" || args[0] == "-uicheck"))
            {
                string path = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "uicheck.txt");
                try { UiCheck(path); Log("uicheck ok -> " + path); }
                catch (Exception ex) { Log("uicheck failed: " + ex); }
                return;
            }

            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // Failures from MainForm's loader thread reach this handler through
                // Application.OnThreadException. They are logged and then shown to the user.
                Application.ThreadException += (s, e) =>
                {
                    Log("ThreadException: " + e.Exception);
                    MessageBox.Show(e.Exception.Message, "出现错误",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                };
                // Only logs. The runtime still ends the process afterwards.
                AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                {
                    Log("UnhandledException: " + e.ExceptionObject);
                };

                Log("creating form");
                MainForm form = new MainForm();
                Log("form created, running");
                Application.Run(form);
                Log("run returned");
            }
            catch (Exception ex)
            {
                Log("fatal: " + ex);
                MessageBox.Show(ex.Message, "启动失败", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static void DumpTo(string path)
        {
            var sections = Collector.Collect(Log);
            var sb = new StringBuilder();
            sb.AppendLine("==== " + Environment.MachineName + "  系统信息 ====");
            sb.AppendLine("导出时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.AppendLine();
            foreach (var s in sections)
            {
                sb.AppendLine("[" + s.Title + "]");
                foreach (var it in s.Items)
                    sb.AppendLine("  " + it.Label + "：" + it.Value.Replace("\r\n", " "));
                sb.AppendLine();
            }
            // Passing true writes a UTF-8 byte order mark ahead of the text.
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(true));
        }

        // 接受 /uicheck 参数时运行：构建界面、截图并导出 UI 结构
        private static void UiCheck(string path)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            MainForm form = new MainForm();
            // The form is shown without Application.Run, so PumpUntilLoaded's DoEvents calls are
            // the only thing processing its messages.
            form.Show();
            form.PumpUntilLoaded(20000);

            var sb = new StringBuilder();
            using (Bitmap bmp = form.CaptureBitmap())
            {
                sb.Append(form.UiReport(bmp));
                try
                {
                    // The image goes beside the report with the same name, for example uicheck.png
                    // next to uicheck.txt. A save failure is written into the report instead of
                    // aborting the run.
                    bmp.Save(Path.ChangeExtension(path, ".png"), System.Drawing.Imaging.ImageFormat.Png);
                    sb.AppendLine("bitmap saved: " + Path.ChangeExtension(path, ".png"));
                }
                catch (Exception ex)
                {
                    sb.AppendLine("bitmap save failed: " + ex.Message);
                }
            }
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(true));
            form.Close();
        }
    }
}
