/*
 * Contract and options for opening the loyalty view; WithoutActionChoice makes ViewService reset
 * the navigation stack instead of pushing onto it.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Interfaces
{
    public enum OpenKind
    {
        Default,
        WithoutActionChoice
    }

    public class WindowOptions
    {
        public OpenKind OpenKind { get; set; }
    }

    public interface IViewService
    {
        void ShowOrNavigateToLoyalty(IScreen screen, IOrder order, IViewManager viewManager, IOperationService operationService, WindowOptions options);
    }
}
