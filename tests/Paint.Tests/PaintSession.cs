/*
 * Drives Paint from outside. PaintSession starts the core program at stubs/Core/core with
 * Paint.exe, writes commands to its standard input and gathers its output lines, which Expect
 * takes in order. Static helpers run xdotool for keys and the mouse and ImageMagick's import for
 * screenshots, and measure drawn lines on those screenshots. FrameSession runs the touch frame
 * program the same way: it feeds the program contact reports and records the lines it prints.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using Xunit;

namespace Paint.Tests
{
    /// <summary>
    /// Paint started by the core program's stand-in, as its users start it: commands go to the
    /// core's standard input, the messages Paint posts come back as lines, keys and the mouse go
    /// through xdotool, and the screen is read with ImageMagick's import.
    /// </summary>
    public sealed class PaintSession : IDisposable
    {
        /// <summary>
        /// Five directories above the test assembly's folder.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        public static readonly string PaintExe = Path.Combine(Root, "src/bin/Debug/net48/Paint.exe");
        /// <summary>
        /// Unique per session and ending in a slash, because callers append file and folder names
        /// directly.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "paint-test-" + Guid.NewGuid().ToString("N")) + "/";
        readonly Process core;
        readonly List<string> lines = new List<string>();

        public PaintSession(bool show = true)
        {
            core = Process.Start(new ProcessStartInfo(Path.Combine(Root, "stubs/Core/core"), "\"" + PaintExe + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            // Runs on the output reader's thread; PulseAll wakes a Next that is waiting.
            core.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) { lines.Add(e.Data); Monitor.PulseAll(lines); } };
            core.BeginOutputReadLine();
            // Startup needs 801 0 and then ready (up to 30 s); with show, 802 0 and then 800 ms
            // for the window to paint before screenshots.
            Expect("801 0");
            Expect("ready", 30000);
            if (show)
            {
                Send("show");
                Expect("802 0");
                Thread.Sleep(800);
            }
        }

        public void Send(string command)
        {
            core.StandardInput.WriteLine(command);
            core.StandardInput.Flush();
            // A 200 ms pause gives Paint time to act before the next step.
            Thread.Sleep(200);
        }

        /// <summary>Sets the meeting id and the save folder, as the core does.</summary>
        public void Settings(string meeting = "m1")
        {
            // The meeting id becomes part of the saved folder name (m1_ plus the date in the
            // window tests).
            Send("copy 0|" + meeting);
            Send("copy 1|" + Folder);
        }

        /// <summary>Waits for a line that starts with text and takes it and every line before it.</summary>
        public string Expect(string text, int timeout = 10000)
        {
            string line = Next(text, timeout);
            // The failure message lists the lines not yet taken.
            Assert.True(line != null, "no line \"" + text + "\"; got: " + string.Join(" / ", lines));
            return line;
        }

        public string Next(string text, int timeout)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeout);
            lock (lines)
            {
                while (true)
                {
                    // Prefix match; the matched line and all lines before it are dropped, so
                    // expecting lines out of order loses the earlier one.
                    int i = lines.FindIndex(l => l.StartsWith(text));
                    if (i >= 0)
                    {
                        string line = lines[i];
                        lines.RemoveRange(0, i + 1);
                        return line;
                    }
                    // Wait releases the lock until a new line or the timeout; the remaining time
                    // is worked out again on each pass.
                    TimeSpan left = end - DateTime.Now;
                    if (left <= TimeSpan.Zero)
                        return null;
                    Monitor.Wait(lines, left);
                }
            }
        }

        public static string Run(string file, string args)
        {
            Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
            // Reading all output before WaitForExit keeps a full pipe from blocking the child.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        public static void Xdotool(string args)
        {
            Run("xdotool", args);
            // 400 ms for the window to react.
            Thread.Sleep(400);
        }

        public static void Key(string key)
        {
            Xdotool("key " + key);
        }

        /// <summary>A left-button drag through the points, slow enough for each move to count.</summary>
        public static void Drag(params int[] xy)
        {
            // Points come as x, y pairs, and the first pair is where the button goes down; each
            // move is followed by a 0.2 s pause.
            string args = "mousemove " + xy[0] + " " + xy[1] + " sleep 0.2 mousedown 1 sleep 0.2";
            for (int i = 2; i < xy.Length; i += 2)
                args += " mousemove " + xy[i] + " " + xy[i + 1] + " sleep 0.2";
            Xdotool(args + " mouseup 1");
        }

        public static Bitmap Screen()
        {
            string file = Path.GetTempFileName() + ".png";
            Run("import", "-window root " + file);
            // Loaded from a copy in memory, so the file can be deleted while the bitmap is still
            // in use.
            Bitmap shot = new Bitmap(new MemoryStream(File.ReadAllBytes(file)));
            File.Delete(file);
            return shot;
        }

        public static bool Dark(Color c)
        {
            // White sums to 765; anything under 600 counts as dark.
            return c.R + c.G + c.B < 600;
        }

        /// <summary>How many pixels along the segment, a pixel either side, are not near white.</summary>
        public static int DarkAlong(Bitmap image, int x0, int y0, int x1, int y1, Func<Color, bool> test = null)
        {
            int count = 0;
            // 21 samples including both ends; from x 210 to 290 they are 4 pixels apart, and a
            // sample hits if any pixel of its 3x3 block passes the test.
            for (int i = 0; i <= 20; i++)
            {
                int x = x0 + (x1 - x0) * i / 20, y = y0 + (y1 - y0) * i / 20;
                bool hit = false;
                for (int dx = -1; dx <= 1; dx++)
                    for (int dy = -1; dy <= 1; dy++)
                        hit |= (test ?? Dark)(image.GetPixel(x + dx, y + dy));
                // The count runs from 0 to 21; the tests take more than 15 as a drawn line.
                if (hit)
                    count++;
            }
            return count;
        }

        public bool Exited(int timeout)
        {
            return core.WaitForExit(timeout);
        }

        public void Dispose()
        {
            // A core that has already exited only needs its folder removed.
            if (!core.HasExited)
            {
                try
                {
                    // Throws IOException if the pipe to the core is already gone.
                    Send("close");
                }
                catch (IOException)
                {
                }
                if (!core.WaitForExit(10000))
                    Run("kill", core.Id.ToString());
                core.WaitForExit(5000);
            }
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }
    }
}

namespace Paint.Tests
{
    /// <summary>
    /// The touch frame's stand-in: reports typed on its input ("status id x y w h", raw units),
    /// and the reports Paint sends it come back as hex lines.
    /// </summary>
    public sealed class FrameSession : IDisposable
    {
        public const string Description = "IB_D55_L120,68_P10_V4.9.B_E10_ATBDT5788";
        readonly Process frame;
        readonly List<string> lines = new List<string>();

        public FrameSession(string board = "BR01", string description = Description)
        {
            // Started with the board id and the description as its arguments.
            frame = Process.Start(new ProcessStartInfo(Path.Combine(PaintSession.Root, "stubs/TouchFrame/touchframe"), board + " " + description)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            // Lines are stored but not signalled, so Received polls.
            frame.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            frame.BeginOutputReadLine();
            Thread.Sleep(300);
        }

        /// <summary>
        /// Polls every 100 ms for an exact line until the timeout.
        /// </summary>
        public bool Received(string report, int timeout = 5000)
        {
            for (DateTime end = DateTime.Now.AddMilliseconds(timeout); DateTime.Now < end; Thread.Sleep(100))
                lock (lines)
                    if (lines.Contains(report))
                        return true;
            return false;
        }

        public int Count(string report)
        {
            lock (lines)
                return lines.FindAll(l => l == report).Count;
        }

        /// <summary>A stroke of one contact from (x0, y) to (x1, y), in raw units, then its release.</summary>
        public void Stroke(int x0, int x1, int y, int size = 5, int id = 1, int step = 25)
        {
            // One move report (status 7) every step units, a last one exactly at x1 whatever the
            // step, then the release (status 4) there.
            for (int x = x0; x < x1; x += step)
                frame.StandardInput.WriteLine("7 " + id + " " + x + " " + y + " " + size + " " + size);
            frame.StandardInput.WriteLine("7 " + id + " " + x1 + " " + y + " " + size + " " + size);
            frame.StandardInput.WriteLine("4 " + id + " " + x1 + " " + y + " " + size + " " + size);
            frame.StandardInput.Flush();
            // Waits 30 ms per 25 units plus 1.5 s; 200 to 300 waits 30 * 100 / 25 + 1500 = 1620
            // ms.
            Thread.Sleep(30 * (x1 - x0) / 25 + 1500);
        }

        public void Touch(int x, int y)
        {
            // Press and release at one spot, then 1 s to settle.
            frame.StandardInput.WriteLine("7 1 " + x + " " + y + " 5 5");
            frame.StandardInput.WriteLine("4 1 " + x + " " + y + " 5 5");
            frame.StandardInput.Flush();
            Thread.Sleep(1000);
        }

        public void Dispose()
        {
            // Ended with kill, without being asked to close.
            PaintSession.Run("kill", frame.Id.ToString());
            frame.WaitForExit(5000);
        }
    }
}
