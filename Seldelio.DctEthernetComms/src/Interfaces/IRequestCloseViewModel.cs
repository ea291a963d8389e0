/*
 * Lets a view model ask its view to close through a routed event.
 */
using System.Windows;

namespace Seldelio.DctEthernetComms.Interfaces
{
    public interface IRequestCloseViewModel
    {        
        event RoutedEventHandler RequestClose;
    }
}
