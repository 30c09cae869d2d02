/*
 * Routed event arguments extended with a public ErrorException field so handlers receive the
 * exception behind the event.
 */
using System;
using System.Windows;

namespace PhoneBrowseUI.Controls
{
    public class GifImageExceptionRoutedEventArgs : RoutedEventArgs
    {
        public Exception ErrorException;

        public GifImageExceptionRoutedEventArgs(RoutedEvent routedEvent, object obj)
            : base(routedEvent, obj)
        {
        }
    }
}
