/*
 * Answers broker contract requests for the app-scenario setting plugin by turning each one into a
 * call on a single AppScenarioPluginAgent and wrapping the result in a finished
 * BrokerResponseTask. Each public handler ignores its intermediate-response callback and
 * cancellation token and forwards the request to a private worker. Workers deserialize
 * request.Command.Parameter where input is needed, call the agent synchronously, serialize any
 * reply, and return it through Task.FromResult, so no real asynchronous work happens. The same
 * agent is also held through the IDolbyMode interface, and that is the path the Dolby three-mode
 * query uses.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Evritra.Modern.Contracts.AppScenario;
using Evritra.Modern.ImController.ImClient.Contracts;
using Evritra.Modern.ImController.ImClient.Models;
using Evritra.Modern.Plugins.SmartSetting.AppScenarioSettingPluginSystem;
using Evritra.Modern.Utilities.Services;
using Evritra.Modern.Utilities.Services.Logging;
using EvveNix.DolbyThreeMode;

namespace Evritra.Modern.Plugins.SmartSetting.AppScenarioSettingPluginSystem
{
    internal class RequestResponder
    {
        /// <summary>
        /// Created once per responder, and every handler talks to this same instance, so any state
        /// the agent keeps is shared across all requests handled by this responder.
        /// </summary>
        private readonly AppScenarioPluginAgent _appScenarioPluginAgent;
        private IDolbyMode _idolbyMode;

        public RequestResponder()
        {
            _appScenarioPluginAgent = new AppScenarioPluginAgent();
            // The agent is also stored as IDolbyMode, which compiles only because
            // AppScenarioPluginAgent implements that interface; replacing the agent type means
            // keeping that implementation or changing how this field is filled.
            _idolbyMode = _appScenarioPluginAgent;
        }

        /// <summary>
        /// The callback and token are never used, so no progress is reported and cancellation has
        /// no effect once the handler is called.
        /// </summary>
        public async Task<BrokerResponseTask> GetTouchScreenState(ContractRequest request,
            Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {
            return await GetAndReplyWithTouchScreenStateAsync(request);
        }

        public async Task<BrokerResponseTask> SetTouchScreenState(ContractRequest request,
            Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {
            return await SetAndReplyWithTouchScreenStateAsync(request);
        }

        public async Task<BrokerResponseTask> UpdateConfigState(ContractRequest request,
            Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {
            return await UpdateConfigAsync(request);
        }

        public async Task<BrokerResponseTask> UpdateDolbyXML(ContractRequest request,
            Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {
            return await UpdateDolbyAsync(request);
        }

        public async Task<BrokerResponseTask> SetForteMic(ContractRequest request,
            Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {
            return await SetForteMicAsync(request);
        }

        public async Task<BrokerResponseTask> GetDolbyThreeMode(ContractRequest request, 
            Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken)
        {
            return await GetDolbyThreeModeAsync(request);
        }

        private Task<BrokerResponseTask> GetAndReplyWithTouchScreenStateAsync(ContractRequest request)
        {
            // Reads the current state without looking at the request, so the request argument is
            // unused here.
            var myResponse = _appScenarioPluginAgent.GetTouchScreenState();
            var myResponseText = Serializer.Serialize(myResponse);
            return Task.FromResult(new BrokerResponseTask()
            {
                IsComplete = true,
                PercentageComplete = 100,
                ContractResponse = new ContractResponse()
                {
                    ContractVersion = AppScenarioContractConstants.Get.ContractVersion,
                    Response = new ResponseData()
                    {
                        Data = myResponseText,
                        DataType = AppScenarioContractConstants.Get.DataTypeTouchScreenState
                    }
                }
            });
        }

        private Task<BrokerResponseTask> SetAndReplyWithTouchScreenStateAsync(ContractRequest request)
        {
            // The parameter text is expected to hold a serialized TouchScreenState; how malformed
            // or empty text is handled is left to Serializer.
            var myRequest = Serializer.Deserialize<TouchScreenState>(request.Command.Parameter);
            _appScenarioPluginAgent.SetTouchScreenState(myRequest);
            // The reply carries the state read back from the agent after the set, not the
            // requested value, so the caller sees what actually took effect.
            var myResponseText = Serializer.Serialize(_appScenarioPluginAgent.GetTouchScreenState());
            return Task.FromResult(new BrokerResponseTask()
            {
                IsComplete = true,
                PercentageComplete = 100,
                ContractResponse = new ContractResponse()
                {
                    ContractVersion = AppScenarioContractConstants.Get.ContractVersion,
                    Response = new ResponseData()
                    {
                        Data = myResponseText,
                        DataType = AppScenarioContractConstants.Get.DataTypeTouchScreenState
                    }
                }
            });
        }

        private Task<BrokerResponseTask> UpdateConfigAsync(ContractRequest request)
        {
            var myRequest = Serializer.Deserialize<UpdateConfig>(request.Command.Parameter);
            _appScenarioPluginAgent.UpdateConfigState(myRequest);
            // Data and DataType are both null, so the caller only learns that the call completed,
            // not what it changed.
            return Task.FromResult(new BrokerResponseTask()
            {
                IsComplete = true,
                PercentageComplete = 100,
                ContractResponse = new ContractResponse()
                {
                    ContractVersion = AppScenarioContractConstants.Get.ContractVersion,
                    Response = new ResponseData()
                    {
                        Data = null,
                        DataType = null
                    }
                }
            });
        }

        private Task<BrokerResponseTask> UpdateDolbyAsync(ContractRequest request)
        {
            // Uses the same UpdateConfig payload type as UpdateConfigAsync; only the agent method
            // called differs.
            var myRequest = Serializer.Deserialize<UpdateConfig>(request.Command.Parameter);
            _appScenarioPluginAgent.UpdateDolbyXML(myRequest);
            return Task.FromResult(new BrokerResponseTask()
            {
                IsComplete = true,
                PercentageComplete = 100,
                ContractResponse = new ContractResponse()
                {
                    ContractVersion = AppScenarioContractConstants.Get.ContractVersion,
                    Response = new ResponseData()
                    {
                        Data = null,
                        DataType = null
                    }
                }
            });
        }

        private Task<BrokerResponseTask> SetForteMicAsync(ContractRequest request)
        {
            var myRequest = Serializer.Deserialize<ForteMicRequest>(request.Command.Parameter);
            // When deserialization yields null, the agent call is skipped and a warning is logged,
            // but the completed empty reply below is still returned, so the caller cannot tell the
            // two cases apart.
            if (myRequest != null)
            {
                _appScenarioPluginAgent.SetForteMic(myRequest);
            }
            else
            {
                Logger.Log(Logger.LogSeverity.Warning, "requestXml is null");
            }
            return Task.FromResult(new BrokerResponseTask()
            {
                IsComplete = true,
                PercentageComplete = 100,
                ContractResponse = new ContractResponse()
                {
                    ContractVersion = AppScenarioContractConstants.Get.ContractVersion,
                    Response = new ResponseData()
                    {
                        Data = null,
                        DataType = null
                    }
                }
            });
        }

        private async Task<BrokerResponseTask> GetDolbyThreeModeAsync(ContractRequest request)
        {
            // Calls through the IDolbyMode view of the agent rather than the agent field, so only
            // the interface member is relied on here.
            var myResponse = _idolbyMode.GetDolbyModeCapability();
            var myResponseText = Serializer.Serialize(myResponse);
            
            // Unlike the other handlers, the contract version and data type come from
            // ContractConstants rather than AppScenarioContractConstants.
            var response = new ContractResponse()
            {
                ContractVersion = ContractConstants.Get.ContractVersion,
                Response = new ResponseData()
                {
                    Data = myResponseText,
                    DataType = ContractConstants.Get.DataTypeDolbyThreeModeResponse
                }
            };
            // Only this reply sets KeepAliveMinutes, and it uses Int32.MaxValue; awaiting the
            // already finished task simply unwraps it.
            return await Task.FromResult(new BrokerResponseTask()
            {
                KeepAliveMinutes = Int32.MaxValue,
                IsComplete = true,
                PercentageComplete = 100,
                ContractResponse = response
            });
        }
    }
}
