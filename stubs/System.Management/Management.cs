// Stand-in for WMI (System.Management): Mono's System.Management throws NotImplementedException.
// Only what ServerFunction.GetMAC calls: the Win32_NetworkAdapterConfiguration class, answered from
// this machine's real network interfaces (IPEnabled, MACAddress, IPAddress).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace System.Management
{
    /// <summary>
    /// A property name that is not in the dictionary throws KeyNotFoundException here, where
    /// System.Management throws ManagementException.
    /// </summary>
    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementClass
    {
        private readonly string path;

        public ManagementClass(string path)
        {
            this.path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            // Any class other than Win32_NetworkAdapterConfiguration throws NotSupportedException
            // here, unlike WMI, which lists the instances of whatever class is named.
            if (path != "Win32_NetworkAdapterConfiguration")
                throw new NotSupportedException(path);
            var adapters = new List<ManagementObject>();
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                string[] ips = ni.GetIPProperties().UnicastAddresses
                    .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                    .Select(a => a.Address.ToString()).ToArray();
                byte[] mac = ni.GetPhysicalAddress().GetAddressBytes();
                adapters.Add(new ManagementObject(new Dictionary<string, object>
                {
                    { "IPEnabled", ni.OperationalStatus == OperationalStatus.Up && ips.Length > 0 },
                    { "MACAddress", string.Join(":", mac.Select(b => b.ToString("X2"))) },
                    { "IPAddress", ips }
                }));
            }
            return new ManagementObjectCollection(adapters);
        }
    }
}
