/*
 * Routed event arguments with a public exception field, which stays null until set after
 * construction.
 */
using System;
using System.Windows;


namespace PhoneBrowseUI.View.Controls.GifControl
{
    public class GifImageExceptionRoutedEventArgs: RoutedEventArgs
    {
        public Exception ErrorException;
         public GifImageExceptionRoutedEventArgs(RoutedEvent routedEvent, object obj)
            : base(routedEvent, obj)
        {
        }
       
    }
}
