using System.Collections.Generic;
using System.ServiceProcess;
using System.Windows.Forms;

namespace SysInfoViewer
{
    internal class InfoItem
    {
        public string Label;
        public string Value;
        public InfoItem(string label, string value) { Label = label; Value = value; }
    }

    /// <summary>
    /// Key identifies a section; Title is what the dump prints in brackets.
    /// </summary>
    internal class Section
    {
        public string Key;
        public string Title;
        public string Desc;
        /// <summary>
        /// Items keep insertion order, which is the order they are printed.
        /// </summary>
        public List<InfoItem> Items = new List<InfoItem>();
        public Section(string key, string title, string desc) { Key = key; Title = title; Desc = desc; }
    }

    /// <summary>
    /// Percent fields default to 0 and notes to empty text until filled.
    /// </summary>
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
}
