/*
 * Exposes the static PluginContext services through virtual instance properties behind
 * IPluginContextWrapper, so a subclass can override each one.
 */
namespace Resto.Front.Api.Worldline.Helper
{
    using Interfaces;
    internal class PluginContextWrapper : IPluginContextWrapper
    {
        public virtual ILog Log => PluginContext.Log;
        public virtual IOperationService OperationService => PluginContext.Operations;
        public virtual IPluginIntegrationService PluginIntegrationService => PluginContext.Integration;
        public virtual INotificationService NotificationService => PluginContext.Notifications;

    }
}
