/*
 * Opens Form1 only when the first argument is "Uiworks|<integer>", storing that integer as an
 * IntPtr in Form1.INTR_POT; otherwise Main returns without a window.
 */
using System;
using System.Windows.Forms;

namespace Paint
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			if (args.Length == 0) return;
		
			string[] arr = args[0].Split('|');
			if ("Uiworks".Equals(arr[0]))
			{
				if (arr.Length < 2) return;
				Form1.INTR_POT = new IntPtr(int.Parse(arr[1]));
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				Application.Run(new Form1());
			}
		}
  }
}
