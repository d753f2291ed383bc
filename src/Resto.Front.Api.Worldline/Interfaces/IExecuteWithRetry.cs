/*
 * Wraps a call that produces a Response; the plug-in builds its implementation with a server
 * restarter.
 */
using Resto.Front.Api.UI;
using Resto.Front.Api.Worldline.Models;
using System;

namespace Resto.Front.Api.Worldline.Interfaces
{
    internal interface IExecuteWithRetry
    {
        Response Execute(Func<Response> func, IViewManager viewManager);
    }
}
