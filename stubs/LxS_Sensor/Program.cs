// Stand-in for the LxS sensor: starts LxS_Sensor on 127.0.0.1 and runs until Enter is pressed or
// the process is stopped. Arguments: [port] [product number], defaults 9008 and LPS_36.
using System;
using System.Threading;
using LxS_Library;

namespace LxS_Stubs
{
    class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 9008;
            LxS_Type type = args.Length > 1 ? (LxS_Type)int.Parse(args[1]) : LxS_Type.LPS_36;
            using (LxS_Sensor sensor = new LxS_Sensor(port, type))
            {
                Console.WriteLine("LxS sensor stand-in " + type + " on 127.0.0.1:" + sensor.Port + ", press ENTER to quit");
                // Without a console to read (standard input closed) it runs until it is stopped.
                if (Console.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
