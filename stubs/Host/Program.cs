// Example that does the host application's part: it creates the application stand-in over the data folder
// of its first argument, loads the add-in, lists the add-in's buttons, runs each command named by the
// other arguments as a click on its button would, and unloads the add-in.
using System;
using System.Linq;
using EwAPI;
using EwEcpDownloaderAddin;

namespace Host
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var application = new EwApplicationX(args[0], EwSeSoftType.kEwSeSoftTypeElectricalSchematicDesign);
            var addin = new EcpDownloaderAddin();
            Console.WriteLine($"load: {addin.onLoadAddin(application)}");

            foreach (EwRibbonTabX tab in application.Ribbon.Tabs)
            {
                foreach (EwRibbonGroupX group in tab.Groups)
                {
                    foreach (EwRibbonControlX control in group.Controls.Where(c => c.CommandName != null && application.Commands.ContainsKey(c.CommandName)))
                    {
                        Console.WriteLine($"button {control.CommandName}: tab {tab.Caption}, group {group.Caption}, position {group.Controls.IndexOf(control)}, " +
                            $"caption \"{control.Caption}\", tooltip \"{control.ToolTip}\"");
                    }
                }
            }

            foreach (string commandName in args.Skip(1))
            {
                if (application.IsClosed)
                {
                    break;
                }
                try
                {
                    Console.WriteLine($"{commandName}: {application.Commands[commandName].execute(new EwCommandContextX())}");
                }
                catch (Exception e)
                {
                    Console.WriteLine($"{commandName}: error: {e.GetType().Name}: {e.Message}");
                }
            }

            Console.WriteLine(application.IsClosed ? "application closed" : "application open");
            Console.WriteLine($"unload: {addin.onUnloadAddin()}");
        }
    }
}
