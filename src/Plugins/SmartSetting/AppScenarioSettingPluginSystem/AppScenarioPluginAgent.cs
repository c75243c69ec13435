/*
 * Carries out the plugin's device and settings requests: touch screen state through a native
 * library, edits to two XML configuration files, registry writes of microphone effect properties,
 * and a WMI capability query. AppScenarioPluginAgent turns contract objects into the primitive
 * calls each task needs and back. DependDll holds the native delegates and runs a certificate
 * trust check before each native call. The ForteMicRequest, Settings and Setting classes describe
 * the XML that SetForteMic reads. Four of the agent's six public methods catch every exception, so
 * callers of those four see an unchanged state or a default answer rather than an error.
 */
using Evritra.Modern.Contracts.AppScenario;
using Evritra.Modern.Utilities.Services.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.Xml;
using System.Collections.Generic;
using Evritra.Modern.Plugins.SmartSetting.AppScenarioSettingPluginSystem;

namespace Evritra.Modern.Plugins.SmartSetting.AppScenarioSettingPluginSystem
{
    /// <summary>
    /// The only instance state is Valid_File, which the constructor sets once; each method
    /// otherwise works from its argument alone.
    /// </summary>
    class AppScenarioPluginAgent:EvveNix.DolbyThreeMode.IDolbyMode
    {
        public AppScenarioPluginAgent()
        {
            // With windir set to C:\Windows, splitting on backslashes makes "C:" the first part,
            // so the allowed config path lands under C:\ProgramData on the system drive. A windir
            // with no backslash keeps the whole value as the prefix.
            string[] windirParts = System.Environment.GetEnvironmentVariable("windir").Split(new char[] { '\\' });
            Valid_File = windirParts[0] + "\\ProgramData\\Evritra\\ImController\\Plugins\\EvritraAppScenarioPlugin\\x64" + "\\EvritraAppScenarioPlugin.dll.config";
        }

        public TouchScreenState GetTouchScreenState()
        {
            TouchScreenState touchScreenState = new TouchScreenState();
            // A true status maps to "On" and false to "Off". False also comes back when the DLL
            // fails its trust check or the native call throws, so "Off" does not show that the
            // screen is disabled.
            bool result = DependDll.GetTouchScreenStatus();
            if (result)
            {
                touchScreenState.Switch = "On";
            }
            else
            {
                touchScreenState.Switch = "Off";
            }
            return touchScreenState;
        }

        public void SetTouchScreenState(TouchScreenState touchScreenState)
        {
            bool val;
            // The match is exact and case-sensitive: "on", null or any other string turns the
            // screen off.
            if (touchScreenState.Switch == "On")
            {
                val = true;
            }
            else
            {
                val = false;
            }

            // The native return code, or -1 from a failed trust check, is discarded, so the caller
            // learns nothing of the outcome.
            DependDll.SetTouchScreenStatus(val);
        }


        public void UpdateConfigState(UpdateConfig config)
        {
            try
            {
                string path = config.Path;
                // Only the one config file from the constructor may be edited. The comparison
                // ignores case and the file must exist, or the method returns with no change. A
                // null path throws on ToLower and ends in the empty catch.
                if (path.ToLower() != Valid_File.ToLower() || !File.Exists(path))
                {
                    return;
                }

                XmlDocument doc = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities that the file
                // refers to.
                doc.XmlResolver = null;
                doc.Load(path);
                XmlNodeList adds = doc.GetElementsByTagName("add");
                // Only the first add element whose key is FirstRun is set to NO. An add element
                // without a key or value attribute throws before Save, so the file stays as it
                // was.
                for (int i = 0; i < adds.Count; i++)
                {
                    if (adds[i].Attributes["key"].Value == "FirstRun")
                    {
                        adds[i].Attributes["value"].Value = "NO";
                        break;
                    }
                }
                // Save runs even when no FirstRun entry was found, and then it writes back the
                // loaded document unchanged.
                doc.Save(path);
            }
            catch
            {
                //do nothing.
            }
        }

        public void UpdateDolbyXML(UpdateConfig config)
        {
            try
            {
                // Path is used here as a name fragment rather than a path. For example, "abc"
                // picks the first .xml file in System32\dolbyaposvc, in GetFiles order, whose name
                // contains "abc"; Contains is case-sensitive.
                string key = config.Path;
                DirectoryInfo dolbyRootDiectory = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\dolbyaposvc");
                if (dolbyRootDiectory.Exists)
                {
                    FileInfo endpointXmlFile = dolbyRootDiectory.GetFiles("*.xml").ToList().Find(f => f.Name.Contains(key));
                    if (endpointXmlFile != null)
                    {
                        string configFile = endpointXmlFile.FullName;
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(configFile);
                        // Only a capture_stream_detected child of device_data/setting is removed.
                        // If the root or either node is absent, the file is not saved and the
                        // service is not restarted.
                        XmlNode settingNode = doc.SelectSingleNode("device_data/setting");
                        if (settingNode != null)
                        {
                            XmlNode node = settingNode.SelectSingleNode("capture_stream_detected");
                            if (node != null)
                            {
                                settingNode.RemoveChild(node);
                                doc.Save(configFile);
                                // The restart runs only after a successful save, so the service
                                // starts again with the changed file; this call blocks until the
                                // service reports Running.
                                RestartService();
                            }
                        }
                    }
                }

            }
            catch
            {
                return;
            }
        }
        /// <summary>
        /// Stops the service if it is running and waits for Stopped, pauses two seconds, then
        /// starts it and waits for Running; neither wait has a timeout. A service in a pending
        /// state skips Stop, and a Start that throws is only written to the console.
        /// </summary>
        private void RestartService()
        {
            ServiceController sc = new ServiceController("DolbyDAXAPI");
            try
            {
                if (sc != null)
                {
                    if (sc.Status == ServiceControllerStatus.Running)
                    {
                        sc.Stop();
                        sc.WaitForStatus(ServiceControllerStatus.Stopped);
                    }
                    Thread.Sleep(2000);
                    sc.Start();
                    sc.WaitForStatus(ServiceControllerStatus.Running);
                    sc.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                sc.Dispose();
            }
        }

        /// <summary>
        /// This path is relative to HKLM. The endpoint id and \FxProperties are appended to it, so
        /// endpoint "{x}" gives ...\Audio\Capture\{x}\FxProperties.
        /// </summary>
        private static string RegMicPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\MMDevices\Audio\Capture\";

        public void SetForteMic(ForteMicRequest request)
        {
            try
            {
                Logger.Log(Logger.LogSeverity.Debug, "Start SetForteMic");
                // The 64-bit view is opened explicitly so a 32-bit process reaches the native
                // MMDevices keys instead of the WOW6432Node redirect.
                using (RegistryKey keyHKLM = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    if (keyHKLM != null)
                    {
                        // A null Settings or Items array throws at Length, and the catch below
                        // only logs it.
                        for (int i = 0; i < request.Settings.Length; i++)
                        {
                            string path = RegMicPath + request.Settings[i].Endpoint + @"\FxProperties";
                            Logger.Log(Logger.LogSeverity.Debug, "ABS: SetForteMic path:" + path);
                            // The subkey is opened with SetValue rights only, which is enough for
                            // the writes below. A missing endpoint key yields null, is logged, and
                            // the remaining endpoints still run.
                            using (RegistryKey rkMicEndpoint = keyHKLM.OpenSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.SetValue))
                            {
                                if (rkMicEndpoint != null)
                                {
                                    Logger.Log(Logger.LogSeverity.Debug, "open subkey item count" + request.Settings[i].Items.Length);
                                    for (int j = 0; j < request.Settings[i].Items.Length; j++)
                                    {
                                        Logger.Log(Logger.LogSeverity.Debug, "SetForteMic key:" + request.Settings[i].Items[j].Key +
                                            " value:" + request.Settings[i].Items[j].Value);
                                        // Each value string is parsed with Convert.ToInt32 and
                                        // stored as an int, which the registry keeps as a DWORD;
                                        // for example, "1" becomes DWORD 1. A non-numeric value
                                        // throws and ends the whole loop at the outer catch, while
                                        // earlier writes stay in place.
                                        rkMicEndpoint.SetValue(request.Settings[i].Items[j].Key, Convert.ToInt32(request.Settings[i].Items[j].Value));
                                    }
                                    rkMicEndpoint.Close();
                                }
                                else
                                {
                                    Logger.Log(Logger.LogSeverity.Debug, "Can't open subkey");
                                }
                            }
                        }
                        keyHKLM.Close();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "SetForteMic " + e.Message);
            }
        }

        public static string dolbyWMINamespace = @"root\WMI";
        public static string dolbyWMIClassName = "EVRITRA_UTILITY_DATA";

        /// <summary>
        /// Returns one capability with key DolbyThreeMode and value "True" or "False" from
        /// bool.ToString. It serializes through the DolbyModeResponse types as
        /// CapabilityList/Capability.
        /// </summary>
        public EvveNix.DolbyThreeMode.DolbyModeResponse GetDolbyModeCapability()
        {
            #region Query file version from Evritra_UTILITY_DATA
            bool IsDolbyThreeModeSupportedInWMI = false;
            try
            {

                using (ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(dolbyWMINamespace, "SELECT * FROM " + dolbyWMIClassName))
                {
                    ManagementObjectCollection managementObjects = managementObjectSearcher.Get();
                    foreach (ManagementObject managementObject in managementObjects)
                    {
                        // GetIfSupportOrVersion is invoked on every instance with datatype 10. Any
                        // instance that returns Data 21 sets the flag, and no later result clears
                        // it.
                        ManagementBaseObject managementBaseObject = managementObject.GetMethodParameters("GetIfSupportOrVersion");
                        managementBaseObject["datatype"] = 10;
                        ManagementBaseObject results = managementObject.InvokeMethod("GetIfSupportOrVersion", managementBaseObject, null);
                        if (results != null)
                        {
                            // Data is unboxed as uint. A value of another type throws and, like
                            // any WMI failure, produces the same "False" response through the
                            // catch.
                            uint modeState = (uint)results["Data"];
                            if (modeState == 21u)
                            {
                                IsDolbyThreeModeSupportedInWMI = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                Logger.Log(Logger.LogSeverity.Debug, "GetDolbyModeCapability() Catch error {0}", ex.ToString());
                return new EvveNix.DolbyThreeMode.DolbyModeResponse()
                {
                    List = new EvveNix.DolbyThreeMode.DolbyModeCapabilityList()
                    {
                        Items = new EvveNix.DolbyThreeMode.DolbyModeCapability()
                        {
                            key = "DolbyThreeMode",
                            value = "False"
                        }
                    }
                };
            }
            // With no instances, null results or other Data values, the flag stays false.
            return new EvveNix.DolbyThreeMode.DolbyModeResponse()
            {
                List = new EvveNix.DolbyThreeMode.DolbyModeCapabilityList()
                {
                    Items = new EvveNix.DolbyThreeMode.DolbyModeCapability()
                    {
                        key = "DolbyThreeMode",
                        value = IsDolbyThreeModeSupportedInWMI.ToString()
                    }
                }
            };
            #endregion
        }

        /// <summary>
        /// The one config path UpdateConfigState may edit; it is empty until the constructor fills
        /// it.
        /// </summary>
        private string Valid_File = "";
    }

    /// <summary>
    /// Wraps two entry points of a native DLL under CommonApplicationData. Each public method
    /// checks the file's certificate trust status first and skips the native call unless the status
    /// is Valid.
    /// </summary>
    public class DependDll
    {
        private static string touchscreenpath=@"\Lenovo\ImController\Plugins\EvveNix\x86\TouchScreenContronlDLL.dll";

        private delegate int TouchScreenContronlDelegate(int ops);

        /// <summary>
        /// Built once in the type initializer: the MethodTemplate extern is wrapped in a delegate
        /// and passed with the full DLL path to CreatePInvokeMethod, and the delegate that call
        /// returns is what the public methods invoke.
        /// </summary>
        private static TouchScreenContronlDelegate TouchScreenContronl = Evritra.RuntimeFullPathDllImport.RuntimeFullPathDllImport<TouchScreenContronlDelegate>.CreatePInvokeMethod(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + touchscreenpath, new TouchScreenContronlDelegate(MethodTemplate.TouchScreenContronl));

        private delegate int GetTouchStatusDelegate();

        private static GetTouchStatusDelegate GetTouchStatus = Evritra.RuntimeFullPathDllImport.RuntimeFullPathDllImport<GetTouchStatusDelegate>.CreatePInvokeMethod(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + touchscreenpath, new GetTouchStatusDelegate(MethodTemplate.GetTouchStatus));
        
        public static bool GetTouchScreenStatus()
        {
            if (Evritra.CertificateValidation.FileValidator.GetTrustStatus(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + touchscreenpath) != Evritra.CertificateValidation.TrustStatus.Valid)
            {
                return false;
            }

            int status = 0;
            try
            {
                status = GetTouchStatus();
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Error, "get touch screen: " + e.Message);
            }
            // Only a native status of 2 counts as on; 0 from a failed call and every other value
            // mean off.
            if (status == 2)
            {
                return true;
            }
            return false;
        }

        public static int SetTouchScreenStatus(bool isOpen)
        {
            if (Evritra.CertificateValidation.FileValidator.GetTrustStatus(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + touchscreenpath) != Evritra.CertificateValidation.TrustStatus.Valid)
            {
                return -1;
            }
            // The native call receives 1 to enable and 0 to disable, and its int result is passed
            // back unchanged.
            if (isOpen)
            {
                return TouchScreenContronl(1);
            }
            return TouchScreenContronl(0);
        }
    }

    /// <summary>
    /// Supplies the extern signatures and the Cdecl calling convention from which DependDll builds
    /// its delegates.
    /// </summary>
    class MethodTemplate
    {
        [DllImport("JustTemplate.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int TouchScreenContronl(int ops);

        [DllImport("JustTemplate.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetTouchStatus();
    }

    /// <summary>
    /// Reads XML shaped like &lt;ForteMicRequest&gt;&lt;Settings endpoint="id"&gt;&lt;Setting
    /// key="k" value="1"/&gt;&lt;/Settings&gt;&lt;/ForteMicRequest&gt;. Because the arrays use
    /// XmlElement, repeated Settings and Setting elements appear without a wrapping element.
    /// </summary>
    [XmlRoot("ForteMicRequest", Namespace = "", IsNullable = false)]
    public class ForteMicRequest
    {
        [XmlElement("Settings")]
        public Settings[] Settings { get; set; }
    }

    public class Settings
    {
        [XmlAttribute("endpoint")]
        public string Endpoint { get; set; }

        [XmlElement("Setting")]
        public Setting[] Items { get; set; }
    }

    public class Setting
    {
        [XmlAttribute("key")]
        public string Key { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }
    }

}
