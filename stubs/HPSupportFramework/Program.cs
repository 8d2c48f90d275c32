// Stand-in for the IXVEVO Support Framework's viewer (HPSFViewer.exe). Called as
// HPSFViewer.exe <page> "<folder>" ResourceName=<app> version=<version>, it opens <folder>\<page>.html
// with the program that the shell gives HTML files.
using System.Diagnostics;
using System.IO;

namespace AppProperties
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Process.Start(new ProcessStartInfo(Path.Combine(args[1], args[0] + ".html")) { UseShellExecute = true });
        }
    }
}
