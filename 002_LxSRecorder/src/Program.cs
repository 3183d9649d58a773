/*
 * Records sensor events for a fixed time and saves them as a semicolon-separated file. Main
 * connects to the address in the first argument, or a default, on port 9008. In command mode it
 * attaches the handler and zeroes the scan and encoder counters. During about five seconds of
 * measure mode, the handler appends each event to data_list, and every stored event then becomes
 * one row of out.csv.
 */
using System;
using LxS_Library;
using System.Net;
using System.Collections.Generic;
using System.Threading;
using System.IO;

namespace LxS_Recorder
{
    class Program
    {
        static List<LxS_EventArgs> data_list = new List<LxS_EventArgs>();


        /// <summary>
        /// The static field is read at call time, so events land in whichever list data_list holds
        /// when they arrive.
        /// </summary>
        static void lxs_DataHandler(object sender, LxS_EventArgs e)
        {
            data_list.Add(e);
        }

        static void Main(string[] args)
        {
            Console.Write("LxS_Recorder" + "\n1. Connecting to Sensor ");

            LxS lxs = new LxS_Device(0x1602);
            lxs.DeviceIP = new IPEndPoint(IPAddress.Parse(args.Length > 0 ? args[0] : "192.168.60.3"), 9008);
            lxs.TimeOut = 100;
            // Each failed attempt is disconnected and retried after 100 ms with no limit, so an
            // unreachable sensor keeps the loop printing dots.
            while (!lxs.Connect())
            {
                Console.Write(".");
                lxs.Disconnect();
                Thread.Sleep(100);
            }
            Console.WriteLine("\n2. Configuration");

            lxs.SetSensorMode(LxS_Mode.COMMAND);

            lxs.DataHandler += new LxS_Event(lxs_DataHandler);
            lxs.ScanNumber = 0;
            lxs.EncoderValue = 0;
            // Replaces the list just before measuring, so the file holds only events received from
            // here on.
            data_list = new List<LxS_EventArgs>();

            Console.Write("3. Measuring ");
            lxs.SetSensorMode(LxS_Mode.MEASURE);

            for (int i = 0; i < 5; i++)
            {
                Thread.Sleep(1000);
                Console.Write(".");
            }

            lxs.SetSensorMode(LxS_Mode.COMMAND);
            Console.WriteLine("\n4. Disconnect from Sensor");

            lxs.Disconnect();

            lxs.Dispose();

            Console.WriteLine("5. Write Datas to File: out.csv");

            StreamWriter sw = new StreamWriter(File.Create("out.csv"));
            sw.WriteLine("ScnNr;EncVal;Cmd;DATAs;");
            bool show_distance_as_signed_int;
            string out_str;

            foreach (LxS_EventArgs event_rx in data_list)
            {
                show_distance_as_signed_int = event_rx.Command.Equals(LxS_Cmd.X_COORDINATES);
                out_str = event_rx.ScanNumber.ToString() + ";";
                out_str += event_rx.EncoderValue.ToString() + ";";
                out_str += event_rx.Command.ToString() + ";";
                // A scan 12 at encoder 340 with words 5 and 7 becomes 12;340;<command>;5;7; with a
                // trailing semicolon.
                foreach (ushort datum in event_rx.Data)
                {
                    // Only X_COORDINATES scans are written as signed 16-bit values, so a raw 0xFFFF is
                    // written as -1; the other commands keep the unsigned value.
                    out_str += (show_distance_as_signed_int ? ((short)datum).ToString() : datum.ToString()) + ";";
                }
                sw.WriteLine(out_str);
            }
            sw.Flush();
            sw.Close();
            Console.WriteLine("Done, press ENTER for Quit");

            Console.In.Read();

        }
    }
}
