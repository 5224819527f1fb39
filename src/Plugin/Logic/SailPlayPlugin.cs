/*
 * Plugin entry point. The constructor opens a daily rolling debug log next to the assembly and
 * loads the JSON config from the same folder. It then wires the SailPlay client and all services
 * into one QuickCheckinService, using the host's operations, notifications and default
 * credentials. Dispose stops that service, then the logger.
 */
using Clients.SailPlay;
using Plugin.App.Models.Configs;
using Plugin.App.Services;
using Plugin.App.Services.SailPlay;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Services;
using Resto.Front.Api;
using Serilog;
using Serilog.Core;

namespace Plugin.App
{
    public sealed class SailPlayPlugin : IFrontPlugin
    {
        private readonly Logger _logger;
        private readonly QuickCheckinService _quickCheckinService;

        public SailPlayPlugin()
        {
            var directory = Path.GetDirectoryName(typeof(SailPlayPlugin).Assembly.Location);
            _logger = new LoggerConfiguration().MinimumLevel.Debug()
                .WriteTo.File(Path.Combine(directory, "logs", "sailplay-.log"), rollingInterval: RollingInterval.Day)
                .CreateLogger();
            // A local file path turned into a file URI; Get caches the parsed config, so the
            // client below and the service share one snapshot.
            var configurationService = new RemoteConfigurationService<SailPlayPluginConfig>(new Uri(Path.Combine(directory, "SailPlayPluginConfig.json")));
            var config = configurationService.Get();
            // PluginContext must be filled in beforehand; a null Operations throws at
            // GetDefaultCredentials.
            var operations = PluginContext.Operations;
            var credentials = operations.GetDefaultCredentials();
            var client = new SailPlayClient(config.SailPlayUrl, config.Token, config.StoreDepartmentId);
            var externalDataService = new ExternalDataService(operations, credentials);
            _quickCheckinService = new QuickCheckinService(configurationService, new ViewService(_logger),
                new SailPlayUserService(client, externalDataService, _logger), new OrderUserService(externalDataService, credentials),
                operations, new ValidateService(), new OrderPromocodeService(client, externalDataService), externalDataService,
                new DialogService(operations), PluginContext.Notifications, credentials, _logger);
        }

        public void Dispose()
        {
            _quickCheckinService.Dispose();
            _logger.Dispose();
        }
    }
}
