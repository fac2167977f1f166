/*
 * Carries the resource that raised the change, the URI passed in and a redirect flag; only
 * IsRedirect can be set after construction.
 */
using System;
using Client.Wpf.Navigator;

namespace Client.Wpf.ViewModel
{
    public class UriChangedEventArgs : EventArgs
    {
        public UriChangedEventArgs(IResource sender, Uri uri, bool isRedirect)
        {
            Sender = sender;
            Uri = uri;
            IsRedirect = isRedirect;
        }

        public IResource Sender { get; }
        public Uri Uri { get; }
        public bool IsRedirect { get; set; }
    }
}
