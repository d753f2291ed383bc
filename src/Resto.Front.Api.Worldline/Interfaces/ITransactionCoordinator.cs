using Resto.Front.Api.UI;

namespace Resto.Front.Api.Worldline.Interfaces
{
    /// <summary>
    /// Returns false with an error text when the previous-transaction check fails.
    /// </summary>
    internal interface ITransactionCoordinator
    {
        bool ValidatePreviousTransaction(IViewManager viewManager, out string error);
    }
}
