/*
 * Connects the host's plugin interface to the request handlers. The constructor sets up logging
 * and registers six command names, all under one contract name, with a CommandMapper; that mapper
 * is also handed to PluginEntryWrapper. HandleAppRequest and HandleEvent pass their input to the
 * wrapper, log what comes in and goes out, and return null whenever the wrapper throws.
 */
using System;
using System.Threading;
using Evritra.Modern.ImController.ImClient.Plugin;
using Evritra.Modern.Utilities.Services.Logging;
using Evritra.Modern.Contracts.AppScenario;
using Evritra.Modern.Plugins.SmartSetting.AppScenarioSettingPluginSystem;

namespace Evritra.Modern.Plugins.SmartSetting.AppScenarioSettingPluginSystem
{
    public class PluginEntry : IPlugin
    {
        public PluginEntry()
        {
            // Configured first, so the registrations and every later call log under this
            // identifier; log files roll over at 3*1024 = 3072 KB.
            Logger.Setup(new Logger.Configuration
            {
                IsEnabled = true,
                LogIdentifier = "Plugins.EvveNix",
                FileSizeRollOverKb = 3*1024
            });
            _requestResponder = new RequestResponder();
            _commandMapper = new CommandMapper();
            // The wrapper receives the same mapper instance that the registrations below fill.
            _pluginEntryWrapper = new PluginEntryWrapper(_commandMapper);

            _commandMapper.RegisterRequestCommandHandler(
                AppScenarioContractConstants.Get.EvveNixContractName,
                AppScenarioContractConstants.Get.CommandNameGetTouchScreenState,
                _requestResponder.GetTouchScreenState);
            _commandMapper.RegisterRequestCommandHandler(
                AppScenarioContractConstants.Get.EvveNixContractName,
                AppScenarioContractConstants.Get.CommandNameSetTouchScreenState,
                _requestResponder.SetTouchScreenState);
            // Three commands use literal names and one takes "Get-DolbyThreeMode" from the
            // DolbyThreeMode constants; all six share the same contract name.
            _commandMapper.RegisterRequestCommandHandler(
                AppScenarioContractConstants.Get.EvveNixContractName,
                "Update-Config",
                _requestResponder.UpdateConfigState);
            _commandMapper.RegisterRequestCommandHandler(
                AppScenarioContractConstants.Get.EvveNixContractName,
                "Update-Dolby",
                _requestResponder.UpdateDolbyXML);
            _commandMapper.RegisterRequestCommandHandler(
                AppScenarioContractConstants.Get.EvveNixContractName,
           "Set-ForteMic",
                _requestResponder.SetForteMic);
            _commandMapper.RegisterRequestCommandHandler(
                AppScenarioContractConstants.Get.EvveNixContractName,
           EvveNix.DolbyThreeMode.ContractConstants.Get.CommandNameGetDolbyThreeMode,
                _requestResponder.GetDolbyThreeMode);
        }

        public string HandleAppRequest(
            string contractRequestXml,
            Func<string, bool> responseFunction,
            WaitHandle cancelEvent)
        {

            Logger.Log(Logger.LogSeverity.Debug, "HandleAppRequest received app request with parameter:\n{0}", contractRequestXml);

            string result = null;
            // Any exception from dispatch is logged only at Debug level and leaves result null, so
            // the host gets null instead of an exception.
            try
            {
                result = _pluginEntryWrapper.HandleAppRequest(contractRequestXml, responseFunction, cancelEvent);
            }
            catch (Exception e)
            {
                Logger.Log(
                    Logger.LogSeverity.Debug,
                    "HandleAppRequest: Exception stack trace {0}, message {1}",
                    e.StackTrace,
                    e.Message);
            }
            Logger.Log(Logger.LogSeverity.Debug, "HandleAppRequest return value:\n{0}", result);
            return result;
        }

        public string HandleEvent(string eventReaction)
        {
            Logger.Log(Logger.LogSeverity.Debug, "HandleEvent received event with parameter:\n{0}", eventReaction);
            string result = null;
            try
            {
                // Events take the same path as requests: the wrapper's result, or null if it
                // throws.
                result = _pluginEntryWrapper.HandleEvent(eventReaction);
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Debug,
                           "HandleEvent: Exception stack trace {0}, message {1}",
                           e.StackTrace, 
                           e.Message);
            }
            Logger.Log(Logger.LogSeverity.Debug, "HandleEvent return value:\n{0}", result);
            return result;
        }

        /// <summary>
        /// Created once in the constructor and kept for the plugin's lifetime; the responder's
        /// methods are the handlers registered with the mapper.
        /// </summary>
        private readonly RequestResponder _requestResponder;
        private readonly CommandMapper _commandMapper;
        private readonly PluginEntryWrapper _pluginEntryWrapper;
    }
}
