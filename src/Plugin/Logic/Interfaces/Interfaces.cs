/*
 * Contracts for the check-in flow: decoding scanned codes, spotting check-in barcodes, finding and
 * registering SailPlay users, putting a user on an order, checking and recording promo codes, and
 * reading and writing order external data.
 */
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Plugin.App.Enums;
using Plugin.App.Models.SailPlay;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Plugin.App.Interfaces
{
    public interface IQuickCheckinService
    {
        QuickCheckinData ConvertFromBarcode(string scanValue);
        bool TryHandleAndNavigate(string scanValue, IOrder order, IViewManager viewManager, IOperationService operationService, IScreen screen, bool tryNavigateOnly);
    }

    public interface IValidateService
    {
        /// <summary>
        /// The shown implementation only tests for the "oneprice:" prefix.
        /// </summary>
        bool QuickCheckin(string scanValue);
    }

    public interface ISailPlayUserService
    {
        UserData GetUserDataByPhone(string phone, IOrder order = null, bool isReplacingBirthday = false);
        /// <summary>
        /// The shown implementation looks up by card number, and a network failure gives null.
        /// </summary>
        UserData GetUserData(string code);
        UserData CreateGuest(string phone, RegistrationType registrationType);
    }

    public interface IOrderUserService
    {
        void AddIikoUserByPhone(IOrder order, string phone, IOperationService operationService);
        void AddUser(IOrder order, UserData userData, CheckInType checkInType, IOperationService operationService);
    }

    public interface IOrderPromocodeService
    {
        /// <summary>
        /// The shown implementation maps the SailPlay reply to a status and does not catch a
        /// network failure, so it reaches the caller.
        /// </summary>
        PromocodeStatus CheckPromocode(string promocode, string phone);
        void AddPromocode(IOrder order, string promocode);
    }

    public interface IExternalDataService
    {
        string Get(IOrder order, string key);
        void Set(IOrder order, string key, string value);
    }
}
