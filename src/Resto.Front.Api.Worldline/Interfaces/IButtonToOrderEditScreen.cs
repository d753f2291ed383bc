/*
 * Handler that WorldlinePlugin binds to the loyalty-card button on the order edit screen.
 */
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Worldline.Interfaces
{
    internal interface IButtonToOrderEditScreen
    {
        void InvokeLoyalty(IOrder order, IOperationService os, IViewManager vm);
    }
}
