/*
 * Extends Prism's INotification with an image URI, a timeout and a Show flag.
 */
using System;
using Prism.Interactivity.InteractionRequest;

namespace Client.Wpf.ViewModel
{
    public interface ISimpleUserNotification : INotification

    {
        Uri ImageUri { get; }
        int Timeout { get; }
        bool Show { get; }
    }
}
