/*
 * Drives the plug-in through HandleAppRequest and HandleEvent, the same entry points the host
 * calls. Send wraps a command name and parameter in a ContractRequest, and Data unpacks the
 * Response element of the answer. Each fact then checks one result: the touch screen switch round
 * trip, the first-run value of a config file, a Dolby device file, DWORD values under an audio
 * capture endpoint in the registry, or lines in the plug-in's log. Endpoint and file names are
 * built from fresh GUIDs, so one run's leftovers don't match the next run's checks.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;
using Evritra.Modern.Plugins.SmartSetting.AppScenarioSettingPluginSystem;
using Microsoft.Win32;
using Xunit;

namespace EvritraAppScenarioPlugin.Tests
{
    // Each job through PluginEntry, as the host calls it. Paths are relative to the working directory,
    // as the plug-in's Windows paths are under Mono (see README).
    public class PluginEntryTests
    {
        /// <summary>
        /// The only path that Update-Config is expected to change; UpdateConfigTurnsFirstRunOff
        /// copies a fresh template here before each run.
        /// </summary>
        private const string ConfigFile = @"C:\ProgramData\Evritra\ImController\Plugins\EvritraAppScenarioPlugin\x64\EvritraAppScenarioPlugin.dll.config";
        /// <summary>
        /// Ends in a backslash so an endpoint GUID can be appended directly.
        /// </summary>
        private const string CapturePath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\MMDevices\Audio\Capture\";
        private static readonly string LogFile = Path.Combine(Path.GetTempPath(), "Plugins.EvveNix.log");
        private readonly PluginEntry _plugin;

        /// <summary>
        /// xUnit builds a new instance for each fact, so every fact gets its own PluginEntry;
        /// windir is set before it is built, as the host program does.
        /// </summary>
        public PluginEntryTests()
        {
            Environment.SetEnvironmentVariable("windir", @"C:\Windows");
            _plugin = new PluginEntry();
        }

        /// <summary>
        /// Used only by the Dolby fact. Binding to libc means that fact can run only where libc
        /// provides symlink.
        /// </summary>
        [DllImport("libc")]
        private static extern int symlink(string target, string linkPath);

        /// <summary>
        /// The parameter goes inside CDATA so that its markup reaches the plug-in as the text of
        /// Parameter rather than as child elements. The cancel event is never set, and the response
        /// function accepts every intermediate response.
        /// </summary>
        private string Send(string command, string parameter)
        {
            return _plugin.HandleAppRequest(
                "<ContractRequest><Name>EvveNix</Name><Command><Name>" + command + "</Name><Parameter><![CDATA[" + parameter +
                "]]></Parameter></Command></ContractRequest>", response => true, new ManualResetEvent(false));
        }

        /// <summary>
        /// The answer is a serialized ContractResponse whose Data holds XML as text, so it is
        /// parsed a second time. For example, Get-TouchScreenState gives DataType TouchScreenState
        /// and Data
        /// &lt;TouchScreenState&gt;&lt;Switch&gt;On&lt;/Switch&gt;&lt;/TouchScreenState&gt;. A null
        /// answer makes XElement.Parse throw.
        /// </summary>
        private static XElement Data(string answer, string dataType)
        {
            XElement response = XElement.Parse(answer).Element("Response");
            Assert.Equal(dataType, response.Element("DataType").Value);
            return XElement.Parse(response.Element("Data").Value);
        }

        /// <summary>
        /// Reads only the value of the first add element under appSettings, so the template must
        /// keep the first-run setting first.
        /// </summary>
        private static string FirstRun(string configFile)
        {
            return XDocument.Load(File.OpenRead(configFile)).Root.Element("appSettings").Element("add").Attribute("value").Value;
        }

        /// <summary>
        /// The order matters: the first read needs the switch to start On, and the last step turns
        /// it back On so the next run starts from the same state.
        /// </summary>
        [Fact]
        public void TouchScreenStateIsReadAndSetThroughTheDriver()
        {
            Assert.Equal("On", Data(Send("Get-TouchScreenState", ""), "TouchScreenState").Element("Switch").Value);
            Assert.Equal("Off", Data(Send("Set-TouchScreenState", "<TouchScreenState><Switch>Off</Switch></TouchScreenState>"), "TouchScreenState").Element("Switch").Value);
            Assert.Equal("Off", Data(Send("Get-TouchScreenState", ""), "TouchScreenState").Element("Switch").Value);
            Assert.Equal("On", Data(Send("Set-TouchScreenState", "<TouchScreenState><Switch>On</Switch></TouchScreenState>"), "TouchScreenState").Element("Switch").Value);
        }

        [Fact]
        public void UpdateConfigTurnsFirstRunOff()
        {
            // Overwrites the file so that a NO written by an earlier run can't make the assert
            // pass on its own.
            File.Copy("EvritraAppScenarioPlugin.dll.config", ConfigFile, true);
            Send("Update-Config", "<UpdateConfig><Path>" + ConfigFile + "</Path></UpdateConfig>");
            Assert.Equal("NO", FirstRun(ConfigFile));
        }

        [Fact]
        public void UpdateConfigLeavesAnyOtherFileAsItWas()
        {
            // The same YES template at another path must stay YES, so only ConfigFile is
            // rewritten.
            string other = Path.GetFullPath("other.dll.config");
            File.Copy("EvritraAppScenarioPlugin.dll.config", other, true);
            Send("Update-Config", "<UpdateConfig><Path>" + other + "</Path></UpdateConfig>");
            Assert.Equal("YES", FirstRun(other));
        }

        [Fact]
        public void UpdateDolbyRemovesCaptureStreamDetected()
        {
            // Mono's XmlDocument.Load reads through a URI that turns "\dolbyaposvc" into "dolbyaposvc": both name the folder.
            Directory.CreateDirectory(@"\dolbyaposvc");
            symlink(@"\dolbyaposvc", "dolbyaposvc");
            string key = "{0.0.1.00000000}.{" + Guid.NewGuid() + "}";
            string file = @"\dolbyaposvc/" + key + ".xml";
            // The volume sibling shows that only capture_stream_detected is removed, not the whole
            // setting.
            File.WriteAllText(file, "<device_data><setting><capture_stream_detected>true</capture_stream_detected><volume>3</volume></setting></device_data>");

            Send("Update-Dolby", "<UpdateConfig><Path>" + key + "</Path></UpdateConfig>");

            XElement setting = XElement.Load(File.OpenRead(file)).Element("setting");
            Assert.Null(setting.Element("capture_stream_detected"));
            Assert.Equal("3", setting.Element("volume").Value);
        }

        [Fact]
        public void SetForteMicWritesEachSettingAsANumber()
        {
            string endpoint = "{" + Guid.NewGuid() + "}";
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                // The FxProperties key exists before the request is sent, so this fact checks only
                // the writing of values.
                hklm.CreateSubKey(CapturePath + endpoint + @"\FxProperties").Close();
                Send("Set-ForteMic", "<ForteMicRequest><Settings endpoint=\"" + endpoint + "\">" +
                    "<Setting key=\"{1da5d803-d492-4edd-8c23-e0c0ffee7f0e},5\" value=\"1\" /><Setting key=\"{1da5d803-d492-4edd-8c23-e0c0ffee7f0e},6\" value=\"0\" />" +
                    "</Settings></ForteMicRequest>");
                using (RegistryKey properties = hklm.OpenSubKey(CapturePath + endpoint + @"\FxProperties"))
                {
                    // GetValue gives a boxed int for a DWORD, and Assert.Equal compares objects
                    // here, so a value stored as the string "1" would fail.
                    Assert.Equal(1, properties.GetValue("{1da5d803-d492-4edd-8c23-e0c0ffee7f0e},5"));
                    Assert.Equal(0, properties.GetValue("{1da5d803-d492-4edd-8c23-e0c0ffee7f0e},6"));
                }
                // Removes the endpoint key together with its FxProperties child.
                hklm.DeleteSubKeyTree(CapturePath + endpoint);
            }
        }

        [Fact]
        public void SetForteMicLogsAMissingEndpointAndARequestThatIsNotForteMic()
        {
            // Deleting the shared log first means each Contains check sees only lines from this
            // fact.
            File.Delete(LogFile);
            // The endpoint is a fresh GUID with no capture key, so the plug-in logs that it can't
            // open the subkey.
            Send("Set-ForteMic", "<ForteMicRequest><Settings endpoint=\"{" + Guid.NewGuid() + "}\"><Setting key=\"k\" value=\"1\" /></Settings></ForteMicRequest>");
            Assert.Contains("Can't open subkey", File.ReadAllText(LogFile));

            // UpdateConfig XML is not a ForteMicRequest, so Serializer.Deserialize gives null,
            // which the plug-in logs.
            Send("Set-ForteMic", "<UpdateConfig><Path>x</Path></UpdateConfig>");
            Assert.Contains("requestXml is null", File.ReadAllText(LogFile));
        }

        [Fact]
        public void GetDolbyThreeModeAnswersTheCapability()
        {
            // Expects a single capability, DolbyThreeMode, reported as False.
            XElement capability = Data(Send("Get-DolbyThreeMode", ""), "DolbyThreeModeResponse").Element("CapabilityList").Element("Capability");
            Assert.Equal("DolbyThreeMode", capability.Attribute("key").Value);
            Assert.Equal("False", capability.Value);
        }

        [Fact]
        public void EventsAndUnregisteredCommandsAreLoggedAndGetNoAnswer()
        {
            File.Delete(LogFile);
            // PluginEntryWrapper answers every event with null; the log line shows that
            // PluginEntry still saw the event.
            Assert.Null(_plugin.HandleEvent("<Event />"));
            // CommandMapper.Find throws for EvveNix/Get-Nothing, and the test expects PluginEntry
            // to log that message and answer null rather than let the exception through.
            Assert.Null(Send("Get-Nothing", ""));
            string log = File.ReadAllText(LogFile);
            Assert.Contains("HandleEvent received event", log);
            Assert.Contains("No handler for EvveNix/Get-Nothing", log);
        }
    }
}
