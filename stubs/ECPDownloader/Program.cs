// Stand-in for the ECP downloader program: takes --borderless, --codeLanguage, --address and --tmpFolder,
// and shows one window with the address it was given.
using System;
using System.Linq;
using System.Windows.Forms;

namespace ECPDownloader
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            string address = args.FirstOrDefault(arg => arg.StartsWith("--address="))?.Substring("--address=".Length);
            var window = new Form { Text = "ECPDownloader", Width = 640, Height = 480 };
            if (args.Contains("--borderless"))
            {
                window.FormBorderStyle = FormBorderStyle.None;
            }
            window.Controls.Add(new Label { Dock = DockStyle.Fill, Text = address, UseMnemonic = false });
            Application.Run(window);
        }
    }
}
