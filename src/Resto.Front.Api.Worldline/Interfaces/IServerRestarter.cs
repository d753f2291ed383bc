/*
 * The plug-in passes a BalticPosServerRestarter into ExecuteWithRetry.
 */
namespace Resto.Front.Api.Worldline.Interfaces
{
    internal interface IServerRestarter
    {
        void Restart();
    }
}
