// Stand-in for the ImController host program: creates the plug-in's PluginEntry, hands it the text of
// each request file named on the command line, and prints each answer.
using System;
using System.IO;
using System.Threading;
using Evritra.Modern.Plugins.SmartSetting.AppScenarioSettingPluginSystem;

namespace ImControllerHost
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // AppScenarioPluginAgent splits windir in its constructor and throws when it is unset,
            // so a default must be in place before the plug-in is created.
            if (Environment.GetEnvironmentVariable("windir") == null)
            {
                Environment.SetEnvironmentVariable("windir", @"C:\Windows");
            }
            var plugin = new PluginEntry();
            using (var cancelEvent = new ManualResetEvent(false))
            {
                foreach (string file in args)
                {
                    Console.WriteLine(file + ":");
                    // Every intermediate response is accepted, and the event is never signalled,
                    // so no request here is cancelled.
                    string answer = plugin.HandleAppRequest(File.ReadAllText(file), response => true, cancelEvent);
                    Console.WriteLine(answer ?? "(no answer)");
                }
            }
        }
    }
}
