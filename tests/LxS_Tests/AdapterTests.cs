using System;
using LxS_Library;
using LxS_Stubs;
using Xunit;

namespace LxS_Tests
{
    public class AdapterTests
    {
        /// <summary>
        /// The first DATA_FIELD or Z_COORDINATES telegram that a stand-in of that type streams
        /// after the inspection task is set to 5.
        /// </summary>
        private static LxS_EventArgs Stream(LxS_Type type)
        {
            using (LxS_Sensor sensor = new LxS_Sensor(0, type))
            using (LxS_Device device = StandIn.Open(sensor))
            {
                Assert.True(device.SetInspectionTask(5, false));
                // Events is created after the task is set, so every telegram it yields carries
                // task 5 in its first data word.
                Events events = new Events(device);
                return events.Next(type == LxS_Type.LPS_36 ? LxS_Cmd.Z_COORDINATES : LxS_Cmd.DATA_FIELD);
            }
        }

        [Fact]
        public void LesAdapterReadsDataField()
        {
            LxS_EventArgs e = Stream(LxS_Type.LES_36_VC);
            LES_Adapter les = new LES_Adapter(e);
            Assert.Equal(5, les.InspectionTask);
            Assert.Equal(8, les.Hits.Length);
            Assert.Equal(4, les.EAWs.Length);
            // An LPS streams 40-word Z_COORDINATES telegrams, not a DATA_FIELD, and the LES
            // adapter throws on them.
            Exception bad = Assert.Throws<Exception>(() => new LES_Adapter(Stream(LxS_Type.LPS_36)));
            Assert.Equal("LES Adapter: Bad DataField", bad.Message);
        }

        [Fact]
        public void LrsAdapterReadsDataField()
        {
            LxS_EventArgs e = Stream(LxS_Type.LRS_36_6);
            LRS_Adapter lrs = new LRS_Adapter(e);
            Assert.Equal(5, lrs.InspectionTask);
            Assert.Equal(16, lrs.Hits.Length);
            // An LES field has 74 words rather than the 53 that an LRS sends, so the LRS adapter
            // throws on it.
            Exception bad = Assert.Throws<Exception>(() => new LRS_Adapter(Stream(LxS_Type.LES_36_VC)));
            Assert.Equal("LRS Adapter: Bad DataField", bad.Message);
        }
    }
}
