using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading;
using LxS_Library;
using Xunit;

namespace LxS_Tests
{
    public class DeviceTests : StandInTest
    {
        [Fact]
        public void ConnectAndDisconnect()
        {
            Assert.True(device.IsConnected);

            // A new endpoint, set while the listener is in a handler, leaves one listener
            ManualResetEventSlim inHandler = new ManualResetEventSlim(), endpointSet = new ManualResetEventSlim();
            // This handler holds the listener thread until the endpoint is replaced, so the
            // replacement happens while that listener is busy.
            LxS_Event hold = (sender, e) => { inHandler.Set(); endpointSet.Wait(); };
            device.DataHandler += hold;
            Assert.True(inHandler.Wait(2000));
            device.DataHandler -= hold;
            device.DeviceIP = new IPEndPoint(IPAddress.Loopback, sensor.Port);
            endpointSet.Set();

            Assert.True(device.Disconnect());
            Assert.False(device.IsConnected);
            // A TimeOut of 0 waits for the answer
            device.TimeOut = 0;
            bool connected = false;
            Thread connect = new Thread(() => connected = device.Connect()) { IsBackground = true };
            connect.Start();
            Assert.True(connect.Join(5000) && connected);
            ConcurrentDictionary<int, bool> listeners = new ConcurrentDictionary<int, bool>();
            device.DataHandler += (sender, e) => listeners[Environment.CurrentManagedThreadId] = true;
            // About fifteen telegrams arrive in 1.5 s, and a single thread id among them means
            // only one listener runs.
            Thread.Sleep(1500);
            Assert.Single(listeners);
            // The new listener started in the test's body, so it ends in it: xunit waits for it.
            device.Dispose();
        }

        [Fact]
        public void HighResolutionTriggerReadsZX()
        {
            device.Disconnect();
            Assert.True(device.Connect(true));
            Assert.True(device.SetSensorMode(LxS_Mode.COMMAND));
            Events events = new Events(device);
            device.EthernetTrigger();
            Assert.Equal(80, events.Next((LxS_Cmd)0x60).Data.Length);
        }

        [Fact]
        public void SensorMode()
        {
            Assert.True(device.SetSensorMode(LxS_Mode.COMMAND));
            Assert.Equal(LxS_Mode.COMMAND, device.GetSensorMode());
            Assert.True(device.SetSensorMode(LxS_Mode.MEASURE));
            Assert.Equal(LxS_Mode.MEASURE, device.GetSensorMode());
        }

        [Fact]
        public void LaserGateOffGivesZeroDistances()
        {
            Assert.True(device.SetLaserGate(false));
            Events events = new Events(device);
            Assert.All(events.Next(LxS_Cmd.Z_COORDINATES).Data, z => Assert.Equal(0, z));
        }

        [Fact]
        public void ActivationShowsInStatus()
        {
            Assert.Equal(0, device.Status & 0x100);
            Assert.True(device.SetActivation(true));
            Assert.True(device.GetActivation());
            Events events = new Events(device);
            events.Next(LxS_Cmd.Z_COORDINATES);
            Assert.Equal(0x100, device.Status & 0x100);
        }

        [Fact]
        public void InspectionTask()
        {
            Assert.True(device.SetInspectionTask(7, false));
            Assert.Equal(7, device.GetInspectionTask());
            Assert.False(device.SetInspectionTask(16, false));
            Assert.Equal(7, device.GetInspectionTask());
        }

        [Fact]
        public void DeviceType()
        {
            Assert.Equal(LxS_Type.LPS_36, device.GetDeviceType());
        }

        [Fact]
        public void ScanNumberAndEncoderValueAreCarried()
        {
            device.ScanNumber = 1000;
            device.EncoderValue = 0x12345678;
            LxS_EventArgs e = new Events(device).Next(LxS_Cmd.Z_COORDINATES);
            // Each scan increments the number before it is sent, so the first scan after 1000 is
            // 1001. The upper bound allows for scans streamed in between.
            Assert.InRange(e.ScanNumber, 1001, 1010);
            Assert.Equal(0x12345678u, e.EncoderValue);
        }

        [Fact]
        public void CommandModeTriggerReadsZXAndStatus()
        {
            Assert.True(device.SetSensorMode(LxS_Mode.COMMAND));
            Events events = new Events(device);
            device.EthernetTrigger();
            Assert.NotNull(events.Next(LxS_Cmd.ACK_Z_COORDINATES));
            Assert.NotNull(events.Next(LxS_Cmd.ACK_X_COORDINATES));
            Assert.Equal(53, events.Next(LxS_Cmd.DATA_FIELD).Data.Length);
        }

        [Fact]
        public void BlockingTriggerWaitsForTheScan()
        {
            device.EthernetTrigger(true);
            Assert.True(device.OneTlgSync >= 2);
        }

        [Fact]
        public void MeasureModeStreamsProfiles()
        {
            Events events = new Events(device);
            LxS_EventArgs z = events.Next(LxS_Cmd.Z_COORDINATES);
            LxS_EventArgs x = events.Next(LxS_Cmd.X_COORDINATES);
            Assert.Equal(z.ScanNumber, x.ScanNumber);
            // X runs from (0 - 20) * 150 = -3000 to 2850, so some words are negative when read as
            // short, while Z lies from 2000 to 2499.
            Assert.Contains(x.Data, v => (short)v < 0);
            Assert.All(z.Data, v => Assert.True(v > 0));
        }

        [Fact]
        public void ExecuteCommandReturnsTheRawAnswer()
        {
            Assert.True(device.SetInspectionTask(3, false));
            LxS_RawData raw = device.ExecuteCommand(LxS_Cmd.GET_INSPECTION_TASK, null);
            Assert.Equal(new ushort[] { 3 }, raw.SData);
            device.Disconnect();
            Assert.Null(device.ExecuteCommand(LxS_Cmd.GET_INSPECTION_TASK, null));
        }
    }
}
