using System;
using System.Net;
using LxS_Library;

namespace LxS_Library_Example
{
    /// <summary>
    /// Saves the sensor's configuration to an XML file and writes it back from that file.
    /// Arguments: [sensor IP] [sensor port].
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string ip = args.Length > 0 ? args[0] : "127.0.0.1";
            // int.Parse throws on a port argument that is not a number.
            int port = args.Length > 1 ? int.Parse(args[1]) : 9008;

            using (LxS_Device lxs = new LxS_Device(0))
            {
                lxs.DeviceIP = new IPEndPoint(IPAddress.Parse(ip), port);
                if (!lxs.Connect())
                {
                    Console.WriteLine("No sensor answers at " + ip + ":" + port);
                    return;
                }
                Console.WriteLine("Connect: True");

                LxS_Configuration config = lxs.GetDeviceConfiguration();
                Console.WriteLine("GetDeviceConfiguration: " + config.Device);
                config.WriteConfigurationToXml("configuration.xml");
                Console.WriteLine("WriteConfigurationToXml: configuration.xml");
                config.ReadConfigurationFromXml("configuration.xml");
                Console.WriteLine("ReadConfigurationFromXml: configuration.xml");
                Console.WriteLine("SetDeviceConfiguration: " + lxs.SetDeviceConfiguration(config));
                Console.WriteLine("Disconnect: " + lxs.Disconnect());
            }
        }
    }
}
