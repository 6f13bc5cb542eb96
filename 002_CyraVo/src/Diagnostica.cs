/*
 * Gathers host diagnostics and returns most of them as printable text: time since boot, drive
 * capacity, network adapters, USB hubs, serial ports, the result of a single ping and the body of
 * a web page. Each text property starts from an empty string and appends lines made by
 * CyravoStrings.addLine, so line endings and spacing come from that helper. All members are static
 * and share no state, so they can be called in any order. Uptime and USB data come from WMI
 * queries through System.Management, and the USB path goes usbDevices → GetUSBDevices →
 * USBDeviceInfo objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace CyraVo
{
    public class Diagnostica
    {
        /// <summary>
        /// Definizione della property per la lettura del tempo trascorso da boot (kb:6470)
        /// </summary>
        public static string uptime
        {
            get
            {
                TimeSpan uptime = GetUptime();
                // Days is not capped while Hours, Minutes and Seconds wrap, so an uptime of 93784
                // seconds prints as "1 gg, 2 h, 3 min, 4 sec".
                return string.Format("{0} gg, {1} h, {2} min, {3} sec", uptime.Days, uptime.Hours, uptime.Minutes, uptime.Seconds);
            }
        }

        /// <summary>
        /// recupero tempo trascorso (KB:Q6648 kb:6470)
        /// </summary>
        public static TimeSpan GetUptime()
        {
            // Binds to the singleton Win32_OperatingSystem instance (key "@") in the local
            // root\cimv2 namespace.
            ManagementObject mo = new ManagementObject("\\\\.\\root\\cimv2:Win32_OperatingSystem=@");
            // LastBootUpTime arrives as a CIM datetime string, which ManagementDateTimeConverter
            // turns into a DateTime.
            DateTime lastBoot = ManagementDateTimeConverter.ToDateTime(mo["LastBootUpTime"].ToString());

            // Both sides are converted to UTC before subtracting, so the local time zone offset
            // does not change the difference.
            return DateTime.Now.ToUniversalTime() - lastBoot.ToUniversalTime();
        }

        public static string diskUsage
        {
            get
            {
                // Print out drive capacity information
                string tempString = "";
                DriveInfo[] drives = DriveInfo.GetDrives();

                // Every drive gets its name and type lines, even when it is not ready, such as an
                // empty optical drive.
                foreach (DriveInfo drive in drives)
                {
                    tempString += CyravoStrings.addLine(string.Format("Drive {0}", drive.Name));
                    tempString += CyravoStrings.addLine(string.Format("  File type: {0}", drive.DriveType));

                    // Reading label, format or sizes on a drive that is not ready throws, so those
                    // lines are written only for ready drives.
                    if (drive.IsReady == true)
                    {
                        tempString += CyravoStrings.addLine(string.Format("  Volume label: {0}", drive.VolumeLabel));
                        tempString += CyravoStrings.addLine(string.Format("  File system: {0}", drive.DriveFormat));
                        // Integer division by 1024 twice drops the remainder, so 5,368,709,120
                        // bytes prints as 5,120; because of the "#,###" format, a value under 1 MB
                        // prints nothing after the label.
                        tempString += CyravoStrings.addLine(string.Format("  Available space to current user:{0:#,###} Mb", drive.AvailableFreeSpace / 1024L / 1024L));
                        tempString += CyravoStrings.addLine(string.Format("  Total available space:          {0:#,###} Mb", drive.TotalFreeSpace / 1024L / 1024L));
                        tempString += CyravoStrings.addLine(string.Format("  Total size of drive:            {0:#,###} Mb ", drive.TotalSize / 1024L / 1024L));
                    }
                }
                return tempString;
            }
        }

        /// <summary>
        /// List net interfaces
        /// </summary>
        public static string networkInterfaces
        {
            get
            {
                // Print out adapter addresses
                string tempString = "";
                IPGlobalProperties computerProperties = IPGlobalProperties.GetIPGlobalProperties();
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
                // The header line is written first, even when no interfaces are found.
                tempString += CyravoStrings.addLine(string.Format("Interface information for {0}.{1}     ", computerProperties.HostName, computerProperties.DomainName));
                if (nics == null || nics.Length < 1)
                {
                    tempString += CyravoStrings.addLine(string.Format("  No network interfaces found."));
                }

                else
                {
                    tempString += CyravoStrings.addLine(string.Format("  Number of interfaces .................... : {0}", nics.Length));
                    foreach (NetworkInterface adapter in nics)
                    {
                        // Properties are fetched once per adapter here and reused for the DNS, MTU
                        // and dynamic DNS lines further down.
                        IPInterfaceProperties properties = adapter.GetIPProperties();
                        tempString += CyravoStrings.addLine("");
                        tempString += CyravoStrings.addLine(string.Format(adapter.Description));
                        // Underlines the description with as many '=' characters as it has.
                        tempString += CyravoStrings.addLine(string.Format(string.Empty.PadLeft(adapter.Description.Length, '=')));
                        tempString += CyravoStrings.addLine(string.Format("  Interface type .......................... : {0}", adapter.NetworkInterfaceType));
                        tempString += CyravoStrings.addLine(string.Format("  Physical Address ........................ : {0}", adapter.GetPhysicalAddress().ToString()));
                        tempString += CyravoStrings.addLine(string.Format("  Operational status ...................... : {0}", adapter.OperationalStatus));
                        string versions = "";

                        // Create a display string for the supported IP versions.
                        if (adapter.Supports(NetworkInterfaceComponent.IPv4))
                        {
                            versions = "IPv4";
                            IPInterfaceProperties ipProperties = adapter.GetIPProperties();
                            // Keeps only InterNetwork (IPv4) unicast addresses and drops IPv6
                            // ones, so each IPv4 address gets its own line.
                            List<IPAddress> v4Addresses = ipProperties.UnicastAddresses.Select(u => u.Address).Where(a => a.AddressFamily == AddressFamily.InterNetwork).ToList();
                            if (v4Addresses.Count > 0)
                            {
                                Console.WriteLine(adapter.Description);
                                foreach (IPAddress v4 in v4Addresses)
                                {
                                    tempString += CyravoStrings.addLine(string.Format("  IPv4 address ............................ : {0}", v4));
                                }
                            }
                        }
                        if (adapter.Supports(NetworkInterfaceComponent.IPv6))
                        {
                            if (versions.Length > 0)
                            {
                                versions += " ";
                            }
                            versions += "IPv6";
                        }
                        // The skip comes after the type, MAC, status and IPv4 lines were already
                        // added, so a loopback adapter still shows those but none of the DNS, MTU
                        // or multicast details and no trailing blank line.
                        if (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                        {
                            // N.B.: mi salto le loopback interfaces
                            continue;
                        }
                        tempString += CyravoStrings.addLine(string.Format("  DNS suffix .............................. : {0}", properties.DnsSuffix));
                        if (adapter.Supports(NetworkInterfaceComponent.IPv4))
                        {

                            // Guarded by the IPv4 check just above, since GetIPv4Properties is
                            // only meaningful for adapters that support IPv4.
                            IPv4InterfaceProperties ipv4 = properties.GetIPv4Properties();
                            tempString += CyravoStrings.addLine(string.Format("  MTU...................................... : {0}", ipv4.Mtu));
                        }

                        tempString += CyravoStrings.addLine(string.Format("  DNS enabled ............................. : {0}", properties.IsDnsEnabled));
                        tempString += CyravoStrings.addLine(string.Format("  Dynamically configured DNS .............. : {0}", properties.IsDynamicDnsEnabled));
                        tempString += CyravoStrings.addLine(string.Format("  Receive Only ............................ : {0}", adapter.IsReceiveOnly));
                        tempString += CyravoStrings.addLine(string.Format("  Multicast ............................... : {0}", adapter.SupportsMulticast));
                        tempString += CyravoStrings.addLine("");
                    }
                }
                return tempString;
            }
        }

        /// <summary>
        /// List USB devices
        /// </summary>
        public static string usbDevices
        {
            get
            {
                //see https://stackoverflow.com/questions/3739475/to-list-all-connected-usb-devices#30946539

                string tempString = "";
                // One line per device; with no USB hubs the result is an empty string.
                List<USBDeviceInfo> devices = GetUSBDevices();

                foreach (USBDeviceInfo device in devices)
                {
                    tempString += CyravoStrings.addLine(string.Format("Device ID: {0}, PNP Device ID: {1}, Description: {2}", device.DeviceID, device.PnpDeviceID, device.Description));
                }
                return tempString;
            }
        }

        /// <summary>
        /// Get USB devices
        /// </summary>
        /// <returns>Lista delle info dei device</returns>
        public static List<USBDeviceInfo> GetUSBDevices()
        {
            List<USBDeviceInfo> devices = new List<USBDeviceInfo>();

            ManagementObjectCollection collection;
            // Only Win32_USBHub instances are queried, so the list holds hubs as WMI reports them,
            // not every USB device class.
            using (var searcher = new ManagementObjectSearcher(@"Select * From Win32_USBHub"))
                collection = searcher.Get();

            foreach (var device in collection)
            {
                // Each WMI property is cast to string; a property without a value yields a null
                // field in the USBDeviceInfo.
                devices.Add(new USBDeviceInfo(
                (string)device.GetPropertyValue("DeviceID"),
                (string)device.GetPropertyValue("PNPDeviceID"),
                (string)device.GetPropertyValue("Description")
                ));
            }

            // The result collection is disposed explicitly because it is not wrapped in a using
            // block.
            collection.Dispose();
            return devices;
        }

        /// <summary>
        /// Get serial
        /// </summary>
        public static string serialPorts
        {
            get
            {
                // recupero serial ports
                string tempString = "";

                // Names come from the system's list of serial ports; with none present the
                // property returns an empty string.
                string[] serialPorts = SerialPort.GetPortNames();

                foreach (string serial in serialPorts)
                {
                    tempString += CyravoStrings.addLine(string.Format("Serial port: {0}", serial));
                }
                return tempString;
            }
        }

        /// <summary>
        /// Restituisce la disponibilità di PING dato l'host target
        /// </summary>
        /// <param name="target">IP da pingare</param>
        public static string pingIp(string target)
        {
            string retVal = "";
            // The first line is always written, so even a failed ping returns the target line.
            retVal += CyravoStrings.addLine($"ping to target: {target}");

            Ping pingSender = new Ping();

            // Use the default Ttl value and don't fragment.
            PingOptions v4Options = new PingOptions();
            // DontFragment is set so the 32-byte payload goes out as a single unfragmented packet.
            v4Options.DontFragment = true;

            // Create a buffer of 32 bytes of data to be transmitted when pinging ipV4.
            string pingV4Data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
            byte[] bufferV4 = Encoding.ASCII.GetBytes(pingV4Data);

            // wait 120 millis for reply...
            int timeout_ping = 120;

            // Send blocks for at most timeout_ping (120 ms); a reply slower than that comes back
            // with a non-success status.
            PingReply replyV4 = pingSender.Send(target, timeout_ping, bufferV4, v4Options);
            pingSender.Dispose();

            // Only a successful reply adds details; timeouts or other statuses leave just the
            // header line, with no status text.
            if (replyV4.Status == IPStatus.Success)
            {
                retVal += CyravoStrings.addLine($"Success!");
                retVal += CyravoStrings.addLine($" Address: {replyV4.Address.ToString()}");
                retVal += CyravoStrings.addLine($" RoundTrip time: {replyV4.RoundtripTime} ms");
                // Options is null for an IPv6 reply
                retVal += CyravoStrings.addLine($" Time to live: {replyV4.Options?.Ttl}");
                retVal += CyravoStrings.addLine($" Don't fragment: {replyV4.Options?.DontFragment}");
                retVal += CyravoStrings.addLine($" Buffer size: {replyV4.Buffer.Length}");
            }

            return retVal;
        }

        /// <summary>
        /// Restituisce contenuto (HTML) http da url  base
        /// </summary>
        public static string getPageContent(string targetUrl)
        {
            // Used to build entire input
            StringBuilder sb = new StringBuilder();

            // Any exception from creating the request, sending it or reading the response is
            // caught below, so this method does not throw for these steps.
            try
            {
                // prima request
                WebRequest req = WebRequest.Create(targetUrl);

                WebResponse resp = req.GetResponse();

                Stream respStream = resp.GetResponseStream();

                using (StreamReader reader = new StreamReader(respStream))
                {
                    // Reads the whole response body at once with the reader's default encoding.
                    sb.Append(reader.ReadToEnd());
                }
            }
            catch (Exception ex)
            {
                // Clearing drops any partial content, so on failure the caller gets only the
                // exception text, which it can tell apart from a page only by reading it.
                sb.Clear();
                sb.Append($"Exception in recupero pagina: {Environment.NewLine}{ex}");
            }

            return sb.ToString();
        }

    }

    /// <summary>
    /// Holds the three WMI values for one USB hub; the setters are private, so the values are fixed
    /// once the constructor has run.
    /// </summary>
    public class USBDeviceInfo
    {
        public USBDeviceInfo(string deviceID, string pnpDeviceID, string description)
        {
            this.DeviceID = deviceID;
            this.PnpDeviceID = pnpDeviceID;
            this.Description = description;
        }
        public string DeviceID { get; private set; }
        public string PnpDeviceID { get; private set; }
        public string Description { get; private set; }
    }
}
