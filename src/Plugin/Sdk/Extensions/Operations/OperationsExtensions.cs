/*
 * Typed wrapper for host external operations. Request bytes are read as UTF-8 JSON into TRequest
 * and passed to the handler with the caller's plugin name, module id and terminal id. The
 * handler's result goes back as UTF-8 JSON.
 */
using System.Text;
using Newtonsoft.Json;
using Resto.Front.Api;
using Serilog;

namespace Plugin.Sdk.Extensions.Operations
{
    public static class OperationsExtensions
    {
        public static IDisposable RegisterExternalOperation<TRequest, TResponse>(this IOperationService operationService, string serviceName,
            string operationName, Func<(TRequest, string, int, Guid), TResponse> handler, ILogger logger, bool logCalls) =>
            operationService.RegisterExternalOperation(serviceName, operationName, call =>
            {
                var request = JsonConvert.DeserializeObject<TRequest>(Encoding.UTF8.GetString(call.request));
                var response = handler((request, call.pluginName, call.pluginModuleId, call.terminalId));
                // Logged only after the handler returns, so a failing call leaves no entry here.
                if (logCalls)
                    logger.Information("Внешняя операция {Service}/{Operation}: запрос {@Request}, ответ {@Response}", serviceName, operationName, request, response);
                return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(response));
            });
    }
}
