/*
 * Small services for the check-in flow: the check-in code prefix test, order external data through
 * host operations, putting an iiko client with its SailPlay id and check-in type on an order, and
 * mapping promo code replies to PromocodeStatus.
 */
using Clients.SailPlay;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Plugin.Sdk.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;

namespace Plugin.App.Services
{
    public class ValidateService : IValidateService
    {
        /// <summary>
        /// A prefix test only: "oneprice:{" passes though its JSON is incomplete, and a null value
        /// throws.
        /// </summary>
        public bool QuickCheckin(string scanValue) => scanValue.StartsWith("oneprice:");
    }

    public class ExternalDataService(IOperationService operationService, ICredentials credentials) : IExternalDataService
    {
        public string Get(IOrder order, string key) => operationService.TryGetOrderExternalDataByKey(order, key);

        public void Set(IOrder order, string key, string value) => operationService.AddOrderExternalData(key, value, order, credentials);
    }

    public class OrderUserService(IExternalDataService externalDataService, ICredentials credentials) : IOrderUserService
    {
        /// <summary>
        /// Reuses the first client found by this phone, or else creates one with it as the main
        /// number, then attaches that client to the order.
        /// </summary>
        public void AddIikoUserByPhone(IOrder order, string phone, IOperationService operationService) =>
            operationService.AddClientToOrder(credentials, order, operationService.TryGetClientByPhone(phone, credentials)
                ?? operationService.CreateClient(Guid.NewGuid(), "Клиент SailPlay",
                    new() { new() { IsMain = true, PhoneValue = phone } }, null, DateTime.Now, credentials));

        public void AddUser(IOrder order, UserData userData, CheckInType checkInType, IOperationService operationService)
        {
            AddIikoUserByPhone(order, userData.Phone, operationService);
            // Written after the client is attached, e.g. user 1 found by phone stores UserId "1"
            // and CheckInType "Phone".
            externalDataService.Set(order, "SailPlay.UserId", userData.Id.ToString());
            externalDataService.Set(order, "SailPlay.CheckInType", checkInType.ToString());
        }
    }

    public class OrderPromocodeService(SailPlayClient client, IExternalDataService externalDataService) : IOrderPromocodeService
    {
        /// <summary>
        /// Ok wins over any code; -5000 and -5001 count only on non-ok replies, and anything else,
        /// including a null reply, is Error. A WebException is not caught.
        /// </summary>
        public PromocodeStatus CheckPromocode(string promocode, string phone) => client.CheckPromocode(promocode, phone) switch
        {
            { Status: ResponceStatus.ok } => PromocodeStatus.Success,
            { StatusCode: -5000 } => PromocodeStatus.NotFound,
            { StatusCode: -5001 } => PromocodeStatus.NotAvailable,
            _ => PromocodeStatus.Error
        };

        public void AddPromocode(IOrder order, string promocode) => externalDataService.Set(order, "SailPlay.Promocode", promocode);
    }
}
