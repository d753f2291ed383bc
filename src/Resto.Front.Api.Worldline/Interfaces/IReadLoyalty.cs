/*
 * Returns the terminal's Response to a loyalty read; ReadLoyalty implements it.
 */
using Resto.Front.Api.UI;
using Resto.Front.Api.Worldline.Models;

namespace Resto.Front.Api.Worldline.Interfaces
{
    internal interface IReadLoyalty
    {
        Response LoyaltyResponse(IViewManager viewManager);
    }
}
