using System;
using System.Collections.Concurrent;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using LxS_Library;
using LxS_Stubs;
using Xunit;

namespace LxS_Tests
{
    /// <summary>
    /// Joins an LxS_Device to a sensor stand-in as a user's program does, on a free PC port.
    /// </summary>
    internal static class StandIn
    {
        // Each LxS_Device listens on a pool thread of its own for as long as it lives, so tests that
        // run side by side need more pool threads at once than the pool starts with.
        [ModuleInitializer]
        internal static void MorePoolThreads()
        {
            ThreadPool.SetMinThreads(32, 32);
        }

        internal static LxS_Device Open(LxS_Sensor sensor)
        {
            LxS_Device device = new LxS_Device(0);
            device.DeviceIP = new IPEndPoint(IPAddress.Loopback, sensor.Port);
            device.TimeOut = 1000;
            Assert.True(device.Connect());
            return device;
        }
    }

    /// <summary>
    /// A test against an LPS 36 stand-in of its own, with a device connected to it.
    /// </summary>
    public abstract class StandInTest : IDisposable
    {
        protected readonly LxS_Sensor sensor = new LxS_Sensor(0, LxS_Type.LPS_36);
        protected readonly LxS_Device device;

        protected StandInTest()
        {
            device = StandIn.Open(sensor);
        }

        public void Dispose()
        {
            device.Dispose();
            sensor.Dispose();
        }
    }

    /// <summary>
    /// The DataHandler events of a device from the moment it is made.
    /// </summary>
    internal sealed class Events
    {
        private readonly BlockingCollection<LxS_EventArgs> _seen = new BlockingCollection<LxS_EventArgs>();

        internal Events(LxS device)
        {
            device.DataHandler += (sender, e) => _seen.Add(e);
        }

        /// <summary>
        /// The next event with that command, or null when none comes within two seconds.
        /// </summary>
        internal LxS_EventArgs Next(LxS_Cmd cmd)
        {
            LxS_EventArgs e;
            while (_seen.TryTake(out e, 2000))
                if (e.Command == cmd)
                    return e;
            return null;
        }
    }
}
