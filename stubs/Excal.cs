// Stand-in for the host's network notices (Excal.Network): hands on to NetworkChange.NetworkAddressChanged.
using System.Net.NetworkInformation;

namespace Excal.Network
{
    public static class AddressChanged
    {
        public static void Subscribe(NetworkAddressChangedEventHandler handler)
        {
            NetworkChange.NetworkAddressChanged += handler;
        }

        public static void Unsubscribe(NetworkAddressChangedEventHandler handler)
        {
            NetworkChange.NetworkAddressChanged -= handler;
        }
    }
}
