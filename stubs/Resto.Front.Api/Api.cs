// Stand-in for iikoFront's plugin API: only the members the plugin calls.
global using ExternalOperation = System.Func<(byte[] request, string pluginName, int pluginModuleId, System.Guid terminalId), byte[]>;
using System.Reactive.Disposables;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable
    {
    }

    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
        public static INotificationService Notifications { get; set; }
    }

    public interface INotificationService
    {
        Handlers<(string barcode, IOrder order, IOperationService os, IViewManager vm)> OrderEditBarcodeScanned { get; }
    }

    public sealed class Handlers<T>
    {
        private readonly List<Func<T, bool>> _handlers = new();

        public IDisposable Subscribe(Func<T, bool> handler)
        {
            _handlers.Add(handler);
            return Disposable.Create(() => _handlers.Remove(handler));
        }

        public bool Raise(T args) => _handlers.ToList().Any(handler => handler(args));
    }

    public interface IOperationService
    {
        ICredentials GetDefaultCredentials();
        IOrder GetOrderById(Guid id);
        IOrder TryGetOrderById(Guid id);
        IClient CreateClient(Guid id, string name, List<PhoneDto> phones, string cardNumber, DateTime dateCreated, ICredentials credentials);
        IEnumerable<IClient> SearchClients(string phone, ICredentials credentials);
        void AddClientToOrder(ICredentials credentials, IOrder order, IClient client);
        void AddOrderExternalData(string key, string value, IOrder order, ICredentials credentials);
        string TryGetOrderExternalDataByKey(IOrder order, string key);
        void AddNotificationMessage(string message);
        void AddWarningMessage(string message);
        void AddErrorMessage(string message);
        IDisposable RegisterExternalOperation(string serviceName, string operationName, ExternalOperation handler);
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
    }
}

namespace Resto.Front.Api.Data.Brd
{
    public interface IClient
    {
        Guid Id { get; }
    }

    public sealed class PhoneDto
    {
        public bool IsMain { get; set; }
        public string PhoneValue { get; set; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials
    {
    }
}

namespace Resto.Front.Api.Exceptions
{
    public sealed class EntityAlreadyInUseException : Exception
    {
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        void ChangeProgressBarMessage(string message);
    }
}
