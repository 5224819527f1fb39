/*
 * Opens the loyalty view model by routing, and uses this service's own router when no screen is
 * given.
 */
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.Sdk.Wpf.Services
{
    public class ViewService(ILogger logger) : IViewService, IScreen
    {
        public RoutingState Router { get; } = new RoutingState();

        public void ShowOrNavigateToLoyalty(IScreen screen, IOrder order, IViewManager viewManager, IOperationService operationService, WindowOptions options)
        {
            // Execute returns a cold observable, so the Subscribe below is what runs the
            // navigation; NavigateAndReset clears the back stack first.
            screen ??= this;
            (options.OpenKind == OpenKind.WithoutActionChoice ? screen.Router.NavigateAndReset : screen.Router.Navigate)
                .Execute(new LoyaltyViewModel(screen, order)).Subscribe();
            logger.Information("Открыто окно лояльности для заказа №{Number}", order.Number);
        }
    }
}
