using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SysInfoViewer.Tests
{
    public class JobTests
    {
        private static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

        private static void Run(params string[] args)
        {
            AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(Dir, "SysInfoViewer.exe"), args);
        }

        [Fact]
        public void DumpWithoutFileWritesEverySectionToTempFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "sysinfo_dump.txt");
            File.Delete(path);
            Run("/dump");
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, File.ReadAllBytes(path).Take(3));
            string text = File.ReadAllText(path);
            foreach (string title in new[] { "[系统]", "[处理器]", "[内存]", "[磁盘]", "[网络]", "[环境变量]" })
                Assert.Contains(title, text);
            Assert.Contains("计算机名：" + Environment.MachineName, text);
            Assert.Contains("逻辑处理器：" + Environment.ProcessorCount, text);
        }

        [Fact]
        public void DumpIntoMissingFolderIsLogged()
        {
            string folder = Guid.NewGuid().ToString("N");
            Run("-dump", Path.Combine(Path.GetTempPath(), folder, "out.txt"));
            Assert.Contains(File.ReadAllLines(Path.Combine(Dir, "sysinfo.log")),
                line => line.Contains("dump failed") && line.Contains(folder));
        }

        [Fact]
        public void UiCheckWritesReportAndScreenshot()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            Run("/uicheck", path);
            string report = File.ReadAllText(path);
            Assert.Contains("loaded=True", report);
            foreach (string name in new[] { "search", "card0", "card1", "card2", "sections", "items" })
                Assert.Contains("\"" + name + "\"", report);
            Assert.True(new FileInfo(Path.ChangeExtension(path, ".png")).Length > 0);
        }

        [Fact]
        public void SearchListsMatchesOfAllSectionsAndClearShowsTheSection()
        {
            // The machine name then stands in two sections.
            Environment.SetEnvironmentVariable("SYSINFO_TEST", Environment.MachineName);
            using (var form = new MainForm())
            {
                form.Show();
                form.PumpUntilLoaded(20000);
                var search = (SearchBox)form.Controls.Find("search", true)[0];
                var items = (ListView)form.Controls.Find("items", true)[0];
                Func<string[]> sections = () => items.Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text).ToArray();
                Func<string> desc = () => form.Controls.Find("desc", true)[0].Text;

                search.SetQuery(Environment.MachineName.ToUpperInvariant());
                Assert.Contains("系统", sections());
                Assert.Contains("环境变量", sections());
                Assert.Contains("找到 " + items.Items.Count + " 项", desc());

                search.SetQuery("no-such-text");
                Assert.Empty(sections());
                Assert.Contains("找到 0 项", desc());

                search.ClearQuery();
                Assert.Equal(6, sections().Count(title => title == "系统"));
                Assert.Equal(6, items.Items.Count);
            }
        }
    }
}
