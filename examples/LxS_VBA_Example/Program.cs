using System;
using LxS_VBA_Wrapper;

namespace LxS_VBA_Example
{
    /// <summary>
    /// Does with LxS_Device_Wrapper what a spreadsheet macro does. Arguments: [sensor IP] [sensor port].
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string ip = args.Length > 0 ? args[0] : "127.0.0.1";
            // A port argument that is not a number makes int.Parse throw before any connection is
            // tried.
            int port = args.Length > 1 ? int.Parse(args[1]) : 9008;

            LxS_Device_Wrapper lxs = new LxS_Device_Wrapper();
            if (!lxs.Connect(ip, port, 0))
            {
                Console.WriteLine("No sensor answers at " + ip + ":" + port);
                return;
            }
            Console.WriteLine("Version: " + lxs.getVersion());
            Console.WriteLine("Device type: " + lxs.getDeviceType());
            lxs.setInspectionTask(1);
            Console.WriteLine("Inspection task: " + lxs.getInspectionTask());
            lxs.setSensorMode(true);
            lxs.setLaserGate(true);
            lxs.ethernetTrigger();
            lxs.ethernetTrigger();
            Console.WriteLine("Data: " + lxs.getData());
            Console.WriteLine("Field: " + lxs.getField());
            // The sensor mode is set back to false before Disconnect, so the sensor is not left in
            // the mode set above.
            lxs.setSensorMode(false);
            lxs.Disconnect();
        }
    }
}
