/*
 * Prints X and Z reports; WorldlinePlugin binds each one to a plugins-menu button.
 */
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Worldline.Interfaces
{
    internal interface IReport
    {
        void PrintX(IViewManager vm, IReceiptPrinter printer);
        void PrintZ(IViewManager vm, IReceiptPrinter printer);
    }
}
