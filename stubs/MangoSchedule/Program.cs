// Stand-in for: MangoSchedule.exe, the schedule program that TelviDex starts from its program
// folder (MainForm.Sell.cs, MangoScheduleMenuItem_Click). It only shows that it started: a line on
// stdout, a line appended to the marker file MangoSchedule.started beside the exe, and a small
// window (left out with --no-window, or when there is no display).
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        int pid = Process.GetCurrentProcess().Id;
        // Beside the exe. TelviDex starts it as dir + "\\MangoSchedule.exe", so on Mono the path may
        // hold a backslash that BaseDirectory does not treat as a separator.
        string exe = typeof(Program).Assembly.Location;
        if (Path.DirectorySeparatorChar == '/') exe = exe.Replace('\\', '/');
        string marker = Path.Combine(Path.GetDirectoryName(exe), "MangoSchedule.started");
        File.AppendAllText(marker, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " pid " + pid + Environment.NewLine);
        Console.WriteLine("MangoSchedule stand-in: started (pid " + pid + ", marker " + marker + ")");
        Console.Out.Flush();
        if (Array.IndexOf(args, "--no-window") >= 0) return 0;
        try
        {
            var form = new Form { Text = "MangoSchedule stand-in", ClientSize = new Size(360, 90), StartPosition = FormStartPosition.CenterScreen };
            form.Controls.Add(new Label { Text = "MangoSchedule stand-in: started", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            Application.Run(form);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("MangoSchedule stand-in: no window (" + e.Message + ")");
        }
        return 0;
    }
}
