/*
 * Routable loyalty screen at segment "loyalty", holding the host screen and the order it was
 * opened for.
 */
using ReactiveUI;
using Resto.Front.Api.Data.Orders;

namespace Plugin.Sdk.Wpf.ViewModels
{
    public class LoyaltyViewModel(IScreen hostScreen, IOrder order) : ReactiveObject, IRoutableViewModel
    {
        public string UrlPathSegment => "loyalty";
        public IScreen HostScreen { get; } = hostScreen;
        public IOrder Order { get; } = order;
    }
}
