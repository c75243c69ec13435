// Stand-in for ImController's client SDK (Evritra.Modern.ImController.ImClient): the plug-in interface,
// the command mapper and the wrapper that dispatches a contract request to its registered handler.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Evritra.Modern.ImController.ImClient.Contracts;
using Evritra.Modern.ImController.ImClient.Models;
using Evritra.Modern.Utilities.Services;

namespace Evritra.Modern.ImController.ImClient.Contracts
{
    public class ContractRequest
    {
        public string Name { get; set; }

        public ContractCommandRequest Command { get; set; }
    }

    public class ContractCommandRequest
    {
        public string Name { get; set; }

        public string Parameter { get; set; }
    }

    public class ContractResponse
    {
        public string ContractVersion { get; set; }

        public ResponseData Response { get; set; }
    }

    public class ResponseData
    {
        public string Data { get; set; }

        public string DataType { get; set; }
    }
}

namespace Evritra.Modern.ImController.ImClient.Models
{
    public class BrokerResponseTask
    {
        public bool IsComplete { get; set; }

        public int PercentageComplete { get; set; }

        public int KeepAliveMinutes { get; set; }

        public ContractResponse ContractResponse { get; set; }
    }
}

namespace Evritra.Modern.ImController.ImClient.Plugin
{
    public interface IPlugin
    {
        string HandleAppRequest(string contractRequestXml, Func<string, bool> responseFunction, WaitHandle cancelEvent);

        string HandleEvent(string eventReaction);
    }

    public delegate Task<BrokerResponseTask> RequestCommandHandler(ContractRequest request,
        Func<string, bool> intermediateResponseFunction, CancellationToken cancellationToken);

    public class CommandMapper
    {
        private readonly Dictionary<string, RequestCommandHandler> _handlers = new Dictionary<string, RequestCommandHandler>();

        public void RegisterRequestCommandHandler(string contractName, string commandName, RequestCommandHandler handler)
        {
            _handlers[contractName + "/" + commandName] = handler;
        }

        internal RequestCommandHandler Find(ContractRequest request)
        {
            RequestCommandHandler handler;
            if (!_handlers.TryGetValue(request.Name + "/" + request.Command.Name, out handler))
            {
                throw new InvalidOperationException("No handler for " + request.Name + "/" + request.Command.Name);
            }
            return handler;
        }
    }

    public class PluginEntryWrapper
    {
        private readonly CommandMapper _commandMapper;

        public PluginEntryWrapper(CommandMapper commandMapper)
        {
            _commandMapper = commandMapper;
        }

        public string HandleAppRequest(string contractRequestXml, Func<string, bool> responseFunction, WaitHandle cancelEvent)
        {
            var request = Serializer.Deserialize<ContractRequest>(contractRequestXml);
            var handler = _commandMapper.Find(request);
            using (var cancellation = new CancellationTokenSource())
            {
                var wait = ThreadPool.RegisterWaitForSingleObject(cancelEvent, (state, timedOut) => cancellation.Cancel(), null, -1, true);
                try
                {
                    return Serializer.Serialize(handler(request, responseFunction, cancellation.Token).Result.ContractResponse);
                }
                finally
                {
                    wait.Unregister(null);
                }
            }
        }

        /// <summary>
        /// No event handler can be registered with CommandMapper, so an event gets no answer.
        /// </summary>
        public string HandleEvent(string eventReaction)
        {
            return null;
        }
    }
}
