/*
 * Builds a printable Document from merchant receipt text.
 */
using Resto.Front.Api.Data.Print;

namespace Resto.Front.Api.Worldline.Interfaces
{
    internal interface IDocumentGenerator
    {
        Document GetDocument(string merchantReceipt);
    }
}
