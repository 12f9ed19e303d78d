using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using Microsoft.VisualBasic.Devices;

namespace SysInfoViewer
{
    /// <summary>采集本机的系统信息。</summary>
    internal static class Collector
    {
        public static List<Section> Collect(Action<string> log)
        {
            var list = new List<Section>();
            Add(list, log, new Section("system", "系统", "计算机、用户与操作系统"), s =>
            {
                Put(s, "计算机名", Environment.MachineName);
                Put(s, "用户", Environment.UserName);
                Put(s, "操作系统", Environment.OSVersion);
                Put(s, "64 位系统", Environment.Is64BitOperatingSystem ? "是" : "否");
                Put(s, "CLR 版本", Environment.Version);
                TimeSpan up = TimeSpan.FromMilliseconds((uint)Environment.TickCount);
                Put(s, "运行时间", up.Days + " 天 " + up.Hours + " 小时 " + up.Minutes + " 分");
            });
            Add(list, log, new Section("cpu", "处理器", "处理器与当前使用率"), s =>
            {
                Put(s, "逻辑处理器", Environment.ProcessorCount);
                Put(s, "型号", Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? "未知");
                Put(s, "当前使用率", CpuPercent() + "%");
            });
            Add(list, log, new Section("memory", "内存", "物理内存"), s =>
            {
                var info = new ComputerInfo();
                Put(s, "物理内存总量", Size(info.TotalPhysicalMemory));
                Put(s, "可用物理内存", Size(info.AvailablePhysicalMemory));
            });
            Add(list, log, new Section("disk", "磁盘", "就绪的驱动器"), s =>
            {
                foreach (DriveInfo d in DriveInfo.GetDrives().Where(d => d.IsReady))
                    Put(s, d.Name, d.DriveFormat + "，可用 " + Size(d.AvailableFreeSpace) + " / 共 " + Size(d.TotalSize));
            });
            Add(list, log, new Section("network", "网络", "网络接口与 IPv4 地址"), s =>
            {
                foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
                {
                    var ipv4 = n.GetIPProperties().UnicastAddresses
                        .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork).Select(a => a.Address);
                    Put(s, n.Name, n.NetworkInterfaceType + "，" + n.OperationalStatus + "，MAC " +
                        n.GetPhysicalAddress() + "，IPv4 " + string.Join(" ", ipv4));
                }
            });
            Add(list, log, new Section("env", "环境变量", "当前进程的环境变量"), s =>
            {
                IDictionary vars = Environment.GetEnvironmentVariables();
                foreach (string name in vars.Keys.Cast<string>().OrderBy(k => k, StringComparer.OrdinalIgnoreCase))
                    Put(s, name, vars[name]);
            });
            return list;
        }

        /// <summary>主窗口卡片的数据：CPU、内存与第一个就绪的固定磁盘。</summary>
        public static QuickStats Quick()
        {
            var q = new QuickStats();
            q.CpuPercent = CpuPercent();
            q.CpuNote = Environment.ProcessorCount + " 个逻辑处理器";
            var info = new ComputerInfo();
            ulong used = info.TotalPhysicalMemory - info.AvailablePhysicalMemory;
            q.MemPercent = Percent(used, info.TotalPhysicalMemory);
            q.MemNote = "已用 " + Size(used) + " / 共 " + Size(info.TotalPhysicalMemory);
            DriveInfo disk = DriveInfo.GetDrives().FirstOrDefault(d => d.IsReady && d.DriveType == DriveType.Fixed);
            if (disk == null)
            {
                q.DiskNote = "没有就绪的固定磁盘";
                return q;
            }
            q.DiskName = disk.Name;
            q.DiskPercent = Percent(disk.TotalSize - disk.TotalFreeSpace, disk.TotalSize);
            q.DiskNote = "可用 " + Size(disk.AvailableFreeSpace) + " / 共 " + Size(disk.TotalSize);
            return q;
        }

        // A failing source is logged and shown as an item of its own section; the others go on.
        private static void Add(List<Section> list, Action<string> log, Section s, Action<Section> fill)
        {
            try { fill(s); }
            catch (Exception ex)
            {
                log("collect " + s.Key + " failed: " + ex);
                s.Items.Add(new InfoItem("错误", ex.Message));
            }
            list.Add(s);
        }

        private static void Put(Section s, string label, object value)
        {
            s.Items.Add(new InfoItem(label, Convert.ToString(value) ?? ""));
        }

        // The first sample of a processor counter is always 0, so it is read twice.
        private static int CpuPercent()
        {
            using (var counter = new PerformanceCounter("Processor", "% Processor Time", "_Total"))
            {
                counter.NextValue();
                Thread.Sleep(500);
                return (int)Math.Round(counter.NextValue());
            }
        }

        private static int Percent(double part, double whole)
        {
            return whole > 0 ? (int)Math.Round(part * 100 / whole) : 0;
        }

        private static string Size(double bytes)
        {
            return (bytes / 1073741824).ToString("0.0") + " GB";
        }
    }
}
