using System;
using System.Net;
using System.Net.Sockets;
using LxS_Library;
using LxS_Stubs;
using LxS_VBA_Wrapper;
using Xunit;

namespace LxS_Tests
{
    public class WrapperTests : IDisposable
    {
        private readonly LxS_Sensor sensor = new LxS_Sensor(0, LxS_Type.LPS_36);
        private readonly LxS_Device_Wrapper wrapper = new LxS_Device_Wrapper();

        public WrapperTests()
        {
            Assert.True(wrapper.Connect("127.0.0.1", sensor.Port, 0));
        }

        public void Dispose()
        {
            wrapper.Disconnect();
            sensor.Dispose();
        }

        [Fact]
        public void DataAndFieldOfTheLastScan()
        {
            wrapper.setSensorMode(true);
            Assert.Equal("NULL", wrapper.getData());
            wrapper.ethernetTrigger();
            wrapper.ethernetTrigger();
            string data = wrapper.getData();
            // After the scan number and a zero, the data holds 40 colon-joined pairs and the field
            // holds 53 plain values, and both come from the same scan.
            Assert.Matches(@"^\d+:0;(-?\d+:\d+;){40}$", data);
            Assert.Contains(";-3000:", data);
            string field = wrapper.getField();
            Assert.Matches(@"^\d+:0;(\d+;){53}$", field);
            Assert.Equal(data.Split(';')[0], field.Split(';')[0]);
        }

        [Fact]
        public void InspectionTask()
        {
            wrapper.setInspectionTask(6);
            Assert.Equal(6, wrapper.getInspectionTask());
        }

        [Fact]
        public void DeviceType()
        {
            Assert.Equal("LPS_36", wrapper.getDeviceType());
        }

        [Fact]
        public void ConnectFailsWhereNoSensorAnswers()
        {
            // A bound UDP socket that never replies gives the connect a port where nothing
            // answers.
            using (UdpClient silent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                Assert.False(wrapper.Connect("127.0.0.1", ((IPEndPoint)silent.Client.LocalEndPoint).Port, 0));
            // A device made in a test's body must end in it: xunit waits for its listener to stop.
            wrapper.Disconnect();
        }
    }
}
