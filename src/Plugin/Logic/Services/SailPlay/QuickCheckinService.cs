/*
 * Handles quick check-in QR scans, which arrive either as barcodes scanned while an order is being
 * edited or as an external check-in operation. A scanned barcode is dropped as a repeat if it
 * comes within two seconds of the last handled one. Otherwise it is trimmed by the configured scan
 * rule and validated. It is then parsed as JSON, with an optional "oneprice:" prefix removed
 * first. The parsed guest is attached to the order by phone or card code, a promocode may be
 * applied, and the loyalty window opens. The external operation instead resolves a front client by
 * phone, creating one if needed, and returns its id. Both entry points are wired in the
 * constructor and stay active until Dispose.
 */
#nullable enable

using System;
using System.Collections.Generic;
using Clients.SailPlay.Enums;
using Newtonsoft.Json;
using Plugin.App.Enums;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Models.Configs;
using Plugin.App.Models.SailPlay;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Extensions.Operations;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using ReactiveUI;
using Serilog;
using EntityUserData =  Clients.SailPlay.Models.UserData;
using System.Reactive.Disposables;

namespace Plugin.App.Services.SailPlay
{
    public sealed class QuickCheckinService : IQuickCheckinService, IDisposable
    {
        /// <summary>
        /// Holds the barcode subscription and the external operation registration, so Dispose
        /// releases both together.
        /// </summary>
        private readonly CompositeDisposable _disposables;
        private readonly RemoteConfigurationService<SailPlayPluginConfig> _configurationService;
        private readonly IViewService _viewService;
        private readonly ISailPlayUserService _sailPlayUserService;
        private readonly IOrderUserService _orderUserService;
        private readonly IOperationService _operationService;
        private readonly IValidateService _validateService;
        private readonly IOrderPromocodeService _promocodeService;
        private readonly IExternalDataService _externalDataService;
        private readonly IDialogService _dialogService;
        private readonly INotificationService _notificationService;
        private readonly ICredentials _credentials;
        private readonly ILogger _logger;
        /// <summary>
        /// Built once with OpenKind.WithoutActionChoice and passed to every loyalty window
        /// navigation from this service.
        /// </summary>
        private readonly WindowOptions _windowOptions;

        /// <summary>
        /// Barcode of the last successfully handled scan, stored after the scan rule was applied;
        /// used with _lastScan to ignore repeats. With _lastScan at MinValue, the first scan can
        /// never count as a repeat.
        /// </summary>
        private string? _lastBarcode = string.Empty;
        /// <summary>
        /// UTC time of the last successful handling; it is written only on success, so a failed
        /// scan can be retried at once.
        /// </summary>
        private DateTime _lastScan = DateTime.MinValue;

        /// <summary>
        /// Создает экземпляр сервиса быстрой отметки посетителя.
        /// </summary>
        /// <param name="configurationService">Приватный конфиг сервиса.</param>
        /// <param name="viewService">View сервис.</param>
        /// <param name="sailPlayUserService">Sailplay сервис.</param>
        /// <param name="orderUserService">Сервис, используемый для получения информации о посетителе/добавлении карты/отметки по телефону и прочего.</param>
        /// <param name="operationService">IIko фронт-сервис.</param>
        /// <param name="validateService">Сервис валидации.</param>
        /// <param name="promocodeService">Сервис заказ-промокод.</param>
        /// <param name="externalDataService">Сервис работы с внешними данными.</param>
        /// <param name="dialogService">Диалоговый сервис.</param>
        /// <param name="notificationService">Notification service.</param>
        /// <param name="credentials">Учетные данные.</param>
        /// <param name="logger">Логгер.</param>
        public QuickCheckinService(
            RemoteConfigurationService<SailPlayPluginConfig> configurationService,
            IViewService viewService,
            ISailPlayUserService sailPlayUserService,
            IOrderUserService orderUserService,
            IOperationService operationService,
            IValidateService validateService,
            IOrderPromocodeService promocodeService,
            IExternalDataService externalDataService,
            IDialogService dialogService,
            INotificationService notificationService,
            ICredentials credentials,
            ILogger logger)
        {
            _configurationService = configurationService;
            _notificationService = notificationService;
            _externalDataService = externalDataService;
            _viewService = viewService;
            _sailPlayUserService = sailPlayUserService;
            _orderUserService = orderUserService;
            _operationService = operationService;
            _validateService = validateService;
            _promocodeService = promocodeService;
            _dialogService = dialogService;
            _credentials = credentials;
            _logger = logger;
            _windowOptions = new WindowOptions { OpenKind = OpenKind.WithoutActionChoice };
            // Both subscriptions are created here, so scans and external requests are handled as
            // soon as the service is constructed.
            _disposables = new CompositeDisposable
            {
                _notificationService.OrderEditBarcodeScanned
                    .Subscribe(OnBarcodeScanned),
                RegisterCheckinOperation()
            };
        }

        /// <summary>
        /// Registers the check-in handler under the two given names with the request type shown
        /// below; the returned disposable is kept in _disposables.
        /// </summary>
        private IDisposable RegisterCheckinOperation()
            => _operationService.RegisterExternalOperation<ExternalCheckinOperationRequest, Guid?>(
                "YandexQuickPay"
                , "LoyaltyCheckIn"
                , TryHandleQuickCheckin
                , _logger
                , true
            );

        /// <summary>
        /// Returns the Id of a front client for the request, or null when the value is blank, the
        /// QR has no phone, no client is found, or any exception occurs. Values the validator
        /// accepts as quick check-in are parsed as QR payloads; any other value is used directly as
        /// a phone number.
        /// </summary>
        private Guid? TryHandleQuickCheckin((ExternalCheckinOperationRequest request, string, int, Guid) tuple)
        {
            try
            {
                if (tuple.request == null || string.IsNullOrWhiteSpace(tuple.request.LoyaltyValue))
                {
                    return null;
                }

                IClient? client = null;
                if (_validateService.QuickCheckin(tuple.request.LoyaltyValue))
                {
                    var quickCheckin = ConvertFromBarcode(tuple.request.LoyaltyValue);

                    // The null-conditional chain sends a failed parse, missing guest info or
                    // missing phone here, so no client is ever created without a phone.
                    if (string.IsNullOrEmpty(quickCheckin?.GuestInfo?.PhoneNumber))
                    {
                        return null;
                    }

                    client = _operationService.TryGetClientByPhone(quickCheckin.GuestInfo.PhoneNumber, _credentials);
                    if (client is null)
                    {
                        // A new client gets a fresh Guid, a fixed name and the QR phone as its
                        // single main phone.
                        client = _operationService.CreateClient(Guid.NewGuid(), "Клиент SailPlay",
                            new List<PhoneDto>
                            {
                                new PhoneDto {IsMain = true, PhoneValue = quickCheckin.GuestInfo.PhoneNumber}
                            },
                            null, DateTime.Now, _credentials);

                        _logger.Debug("Клиент не был найден в iiko, был создан новый клиент {@Client} по данным: телефон:{Phone}", client, quickCheckin.GuestInfo.PhoneNumber);
                    }
                }

                else
                {
                    client = _operationService.TryGetClientByPhone(tuple.request.LoyaltyValue, _credentials);
                }

                if (client is not null)
                {
                    // Before the id is returned, the order found by the request's OrderId has its
                    // by-hand check-in flag set to false.
                    _operationService.TryGetOrderById(tuple.request.OrderId).SetCheckInByHand(false, _externalDataService, _logger);
                    return client.Id;
                }

                return null;
            }
            catch (Exception e)
            {
                // Errors are logged with the request and turned into null, so the caller receives
                // no client instead of an exception.
                _logger.Error(e, "Ошибка при чекине {@Request}", tuple.request);
                return null;
            }
        }


        /// <summary>
        /// Конвертация даных из Qr-кода.
        /// </summary>
        /// <param name="scanValue">Значение отсканированной Qr-кода.</param>
        /// <returns>Информация из qr-кода.</returns>
        public QuickCheckinData? ConvertFromBarcode(string scanValue)
        {
            // Removes one leading "oneprice:" and deserializes the rest as QuickCheckinData. Any
            // failure, including a null scanValue or invalid JSON, is logged and returns null.
            try
            {
                // The prefix match is case-sensitive; for example "oneprice:{...}" becomes
                // "{...}", while a value without the prefix is deserialized as is.
                if (scanValue.StartsWith("oneprice:"))
                {
                    scanValue = scanValue.Remove(0,"oneprice:".Length);
                }

                _logger.Information("[QC] OnePrice QR scanned: {@QR}", scanValue);
                return JsonConvert.DeserializeObject<QuickCheckinData>(scanValue);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "[QC] Failed to convert scanned OnePrice QR code, ErrorMessage: {ErMsg}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Обработка qr-кода и открытие окна.
        /// </summary>
        /// <param name="scanValue">Qr-код.</param>
        /// <param name="order">Заказ.</param>
        /// <param name="viewManager">ViewManager.</param>
        /// <param name="operationService">Фронт-сервис.</param>
        /// <param name="screen">Используется в случае если роутер недоступен, Экран/главная страница/главное вью для выполнения навигации.</param>
        /// <param name="tryNavigateOnly">Вызывается только в случае, если нужно обработать метод только для перехода на окно лояльности.</param>
        /// <returns>true - в случае если успешной обработки скана.</returns>
        public bool TryHandleAndNavigate(string scanValue, IOrder order, IViewManager viewManager, IOperationService? operationService = null, IScreen? screen = null, bool tryNavigateOnly = false)
        {
            // The validator can be bypassed only by setting tryNavigateOnly; the scan is still
            // parsed afterwards. A rejected scan returns false without touching the order.
            if (!_validateService.QuickCheckin(scanValue) && !tryNavigateOnly)
                return false;

            return HandleAndNavigate(scanValue, order, viewManager, operationService, screen);
        }

        /// <summary>
        /// Outcomes: an unparsable scan warns and returns false. A guest is attached, an optional
        /// promocode is tried, and the window opens with true. A promocode alone is applied and
        /// returns true on success. Neither guest nor promocode warns and returns false.
        /// </summary>
        private bool HandleAndNavigate(string scanValue, IOrder order, IViewManager viewManager, IOperationService? operationService = null, IScreen? screen = null)
        {
            // Falls back to the service's own operation service when the caller passes none.
            operationService ??= _operationService;

            var quickCheckin = ConvertFromBarcode(scanValue);

            if (quickCheckin == null)
            {
                operationService.AddWarningMessage("Отсканирован некорректный qr-код");
                return false;
            }

            if (quickCheckin.HasGuest())
            {
                // If the guest cannot be attached, the promocode and the window are both skipped.
                if (!TryAddUser(quickCheckin, operationService, order))
                {
                    _operationService.AddErrorMessage("Не удалось получить информацию о госте.");
                    return false;
                }

                if (quickCheckin.HasPromocode())
                    TryApplyPromocode(quickCheckin.Promocode, order, quickCheckin.GuestInfo.PhoneNumberNormalize);

                _viewService.ShowOrNavigateToLoyalty(screen, order, viewManager, operationService, _windowOptions);
                return true;
            }

            if (quickCheckin.HasPromocode())
            {
                // Without a guest, the check runs with no phone. On failure, TryApplyPromocode has
                // already shown its own dialog, and no window opens.
                if (TryApplyPromocode(quickCheckin.Promocode, order))
                {
                    _operationService.AddNotificationMessage($"Промокод {quickCheckin.Promocode} применён");
                    return true;
                }
            }

            else
            {
                operationService.AddWarningMessage("Отсканирован некорректный qr-код");
            }

            return false;
        }

        /// <summary>
        /// Returns true when the scan counts as handled, including an ignored repeat, and false
        /// when the plugin is disabled, handling fails or an exception occurs.
        /// </summary>
        private bool OnBarcodeScanned((string barcode, IOrder order, IOperationService operationService, IViewManager viewManager) arg)
        {
            arg.viewManager.SafeChangeProgressBarMessage("Обработка плагином лояльности.", _logger);

            // если штрихкод был получен повторно после закрытия окна.
            if (arg.barcode == _lastBarcode && DateTime.UtcNow - _lastScan < TimeSpan.FromSeconds(2))
            {
                _logger.Debug("Скан {Barcode} отработал повторно после открытия окна, он будет проигнорирован.", arg.barcode);
                return true;
            }

            if (_configurationService.Get().PluginDisabled)
            {
                return false;
            }

            _logger.Information("[QC] iiko barcode scanned: {ScanValue}", arg.barcode);
            try
            {
                // Обрезает по шаблону, указанному в настройках
                arg.barcode = arg.barcode.UseScanRule(_configurationService.Get());
                // The deduplication fields are updated only on success, so failed scans are never
                // suppressed.
                if (TryHandleAndNavigate(arg.barcode, arg.order, arg.viewManager, arg.operationService))
                {
                    _lastBarcode = arg.barcode;
                    _lastScan = DateTime.UtcNow;
                    return true;
                }
            }
            catch (Exception ex)
            {
                // The order number is logged with the error, and control falls through to return
                // false.
                _logger.Error(ex, "[QC] При обработке сценария быстрого чекина для заказа №{Number} произошла ошибка: {Message}",
                    arg.order.Number, ex.Message);
            }

            return false;
        }

        private bool TryAddUser(QuickCheckinData quickCheckin, IOperationService operationService, IOrder order)
        {
            // A guest with a phone is looked up by normalized phone, passing the order and the
            // birthday-replacing flag; otherwise the lookup uses the card code. The lookup runs
            // before the offline check, so it also happens offline.
            EntityUserData userData;
            CheckInType checkType;
            if (!string.IsNullOrEmpty(quickCheckin.GuestInfo.PhoneNumber))
            {
                userData = _sailPlayUserService.GetUserDataByPhone(quickCheckin.GuestInfo.PhoneNumberNormalize, order: order, isReplacingBirthday: true);
                checkType = CheckInType.Phone;
            }

            else
            {
                userData = _sailPlayUserService.GetUserData(quickCheckin.GuestInfo.CodeNumber);
                checkType = CheckInType.Card;
            }

            // Для совместимости оставил также старый код как fallback, чтобы в случае offline-режима выполнялись данные действия.
            if (order.IsOffline(_externalDataService))
            {
                // When offline, the lookup result is ignored, the front user is added by the raw
                // phone, and the method reports success.
                _orderUserService.AddIikoUserByPhone(order, quickCheckin.GuestInfo.PhoneNumber, operationService);
                return true;
            }

            if (userData != null && userData.Status == ResponceStatus.ok)
            {
                _orderUserService.AddUser(order, userData, checkType, operationService);
                return true;
            }

            // Only for status code -4000 with auto-registration enabled is a guest created from
            // the raw phone; it is attached with the check-in type chosen above.
            if (userData != null && userData.StatusCode == -4000 && _configurationService.Get().AutoRegistrationEnabled)
            {
                userData = _sailPlayUserService.CreateGuest(quickCheckin.GuestInfo.PhoneNumber, RegistrationType.Auto);

                if (userData is not null)
                {
                    _orderUserService.AddUser(order, userData, checkType, operationService);
                    return true;
                }

                _logger.WithoutSentry().Warning("[QC] Не удалось создать клиента в SailPlay");
                return false;
            }

            // Every other result, including a null lookup, is logged as a warning and reported as
            // failure.
            _logger.WithoutSentry().Warning("[QC] Не удалось получить информацию о клиенте: {@UserData}", userData);

            return false;
        }

        /// <summary>
        /// Returns true only when the check returns Success. When offline it returns false with no
        /// dialog; other statuses show a dialog matching the status, and exceptions are logged and
        /// return false.
        /// </summary>
        private bool TryApplyPromocode(string promocode, IOrder order, string? phone = null)
        {
            // проверка на offline.
            if (order.IsOffline(_externalDataService))
            {
                return false;
            }

            try
            {
                var promocodeStatus = _promocodeService.CheckPromocode(promocode, phone);

                if (promocodeStatus == PromocodeStatus.Success)
                {
                    try
                    {
                        // The order is read again by id, and that instance replaces the parameter
                        // for the add call.
                        order = _operationService.GetOrderById(order.Id);
                        _promocodeService.AddPromocode(order, promocode);
                    }
                    catch (EntityAlreadyInUseException) { }

                    return true;
                }

                if (promocodeStatus == PromocodeStatus.NotFound)
                {
                    _dialogService.ShowNotification("Ошибка добавления промокода", "Промокод не был найден.", "ОК");
                }

                else if (promocodeStatus == PromocodeStatus.NotAvailable)
                {
                    _dialogService.ShowNotification("Ошибка добавления промокода", "Промокод не доступен.", "ОК");
                }
                else
                {
                    _dialogService.ShowNotification("Ошибка добавления промокода", "Промокод не был добавлен.", "ОК");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }

            return false;
        }

        public void Dispose()
        {
            // Releases the barcode subscription and the operation registration created in the
            // constructor.
            _disposables?.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Payload of the external check-in operation: the loyalty value, which is a QR payload or
        /// a phone number, and the id of the order whose check-in flag gets set.
        /// </summary>
        private sealed class ExternalCheckinOperationRequest
        {
            public string? LoyaltyValue { get; set; }
            public Guid OrderId { get; set; }
        }
    }
}
