// Stand-in for iikoFront itself: orders, clients and external operations in memory.
using System.Reactive.Disposables;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public sealed class FrontHost : IOperationService, INotificationService, IViewManager, ICredentials
    {
        private readonly List<Order> _orders = new();
        private readonly List<Client> _clients = new();
        private readonly Dictionary<(string, string), ExternalOperation> _operations = new();

        public List<string> Messages { get; } = new();

        public Handlers<(string barcode, IOrder order, IOperationService os, IViewManager vm)> OrderEditBarcodeScanned { get; } = new();

        public Order CreateOrder(int number)
        {
            _orders.Add(new Order { Id = Guid.NewGuid(), Number = number });
            return _orders.Last();
        }

        public bool Scan(string barcode, IOrder order) => OrderEditBarcodeScanned.Raise((barcode, order, this, this));

        /// <summary>
        /// Unlike iikoFront, which passes the calling plugin's name, module id and terminal, this
        /// stub always passes "Front", 0 and Guid.Empty.
        /// </summary>
        public byte[] CallExternalOperation(string serviceName, string operationName, byte[] request) =>
            _operations[(serviceName, operationName)]((request, "Front", 0, Guid.Empty));

        public ICredentials GetDefaultCredentials() => this;

        public IOrder GetOrderById(Guid id) => _orders.Single(order => order.Id == id);

        public IOrder TryGetOrderById(Guid id) => _orders.SingleOrDefault(order => order.Id == id);

        public IClient CreateClient(Guid id, string name, List<PhoneDto> phones, string cardNumber, DateTime dateCreated, ICredentials credentials)
        {
            _clients.Add(new Client { Id = id, Name = name, Phones = phones });
            return _clients.Last();
        }

        public IEnumerable<IClient> SearchClients(string phone, ICredentials credentials) =>
            _clients.Where(client => client.Phones.Any(dto => dto.PhoneValue == phone));

        public void AddClientToOrder(ICredentials credentials, IOrder order, IClient client)
        {
            ((Order)order).Client = (Client)client;
            Console.WriteLine($"[client] {((Client)client).Name} on order №{order.Number}");
        }

        public void AddOrderExternalData(string key, string value, IOrder order, ICredentials credentials) => ((Order)order).ExternalData[key] = value;

        public string TryGetOrderExternalDataByKey(IOrder order, string key) => ((Order)order).ExternalData.TryGetValue(key, out var value) ? value : null;

        public void AddNotificationMessage(string message) => Show("notification", message);

        public void AddWarningMessage(string message) => Show("warning", message);

        public void AddErrorMessage(string message) => Show("error", message);

        public IDisposable RegisterExternalOperation(string serviceName, string operationName, ExternalOperation handler)
        {
            _operations[(serviceName, operationName)] = handler;
            return Disposable.Create(() => _operations.Remove((serviceName, operationName)));
        }

        /// <summary>
        /// Empty in this stub, so no message is shown, unlike iikoFront, which updates the progress
        /// bar text.
        /// </summary>
        public void ChangeProgressBarMessage(string message)
        {
        }

        private void Show(string kind, string message)
        {
            Messages.Add(message);
            Console.WriteLine($"[{kind}] {message}");
        }
    }

    public sealed class Order : IOrder
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
        public Client Client { get; set; }
        public Dictionary<string, string> ExternalData { get; } = new();
    }

    public sealed class Client : IClient
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<PhoneDto> Phones { get; set; }
    }
}
