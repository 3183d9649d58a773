using System;
using System.IO;
using System.Linq;
using LxS_Library;
using Xunit;

namespace LxS_Tests
{
    public class ConfigurationTests : StandInTest
    {
        /// <summary>
        /// The configuration as its XML file holds it, without the line that carries the time.
        /// </summary>
        private static string Xml(LxS_Configuration config)
        {
            string xml = Path.GetTempFileName();
            config.WriteConfigurationToXml(xml);
            // ReadLines drops each line end, so joining with "\n" makes the text independent of
            // the line ends the writer uses.
            string res = string.Join("\n", File.ReadLines(xml).Where(line => !line.Contains("AdditionalInfos")));
            File.Delete(xml);
            return res;
        }

        [Fact]
        public void DeviceConfigurationHoldsTheSensorsSets()
        {
            LxS_Configuration config = device.GetDeviceConfiguration();
            Assert.Equal(LxS_Type.LPS_36, config.Device);
            for (ushort task = 0; task < 16; task++)
                Assert.Equal(new ushort[] { task }, config.Tasks[task].GetParameterByName(LxS_ParamName.INSP_TASK_NUM).GetField());
            Assert.Equal(-20, (short)config.General.GetParameterByID(1001).GetField()[0]);
            // -100000 as 32 bits is 0xFFFE7960, held with the high word first.
            Assert.Equal(new ushort[] { 0xFFFE, 0x7960 }, config.Calibration.GetParameterByID(2000).GetField());
            Assert.Equal(new ushort[] { 1234 }, config.Menu.GetParameterByID(4001).GetField());
            Assert.Equal(new ushort[] { 25 }, config.Temp.GetParameterByID(5000).GetField());
        }

        [Fact]
        public void SavedConfigurationIsRestored()
        {
            string file = Path.GetTempFileName();
            LxS_Configuration saved = device.GetDeviceConfiguration();
            // A name with characters that XML escapes
            saved.Tasks[0].GetParameterByID(3001).SetField(new ushort[] { 'A', '&', '<', '>', 'B', 0, 0, 0 });
            saved.WriteConfigurationToXml(file);
            string savedXml = Xml(saved);

            // The sensor's 32-bit and signed values change, and a calibration value read afresh too
            LxS_ParameterSet task = device.GetTaskSettings(2);
            task.GetParameterByName(LxS_ParamName.EXPOSURE_VALUE_MAN_SETTING).SetField(new ushort[] { 0, 500 });
            Assert.True(device.SetTaskSettings(2, task, false));
            Assert.True(device.SetSingleUserParameter(1001, new ushort[] { 33 }, false));
            Assert.True(device.SetSingleUserParameter(1003, new ushort[] { 7 }, false));
            LxS_Configuration restored = device.GetDeviceConfiguration();
            // This is changed only locally, so the file read must overwrite calibration values
            // too.
            restored.Calibration.GetParameterByID(2000).SetField(new ushort[] { 0, 99 });
            Assert.NotEqual(savedXml, Xml(restored));

            restored.ReadConfigurationFromXml(file);
            Assert.Equal(savedXml, Xml(restored));
            Assert.True(device.SetDeviceConfiguration(restored));
            Assert.Equal(savedXml, Xml(device.GetDeviceConfiguration()));

            // Values written without whitespace between them
            File.WriteAllText(file, File.ReadAllText(file).Replace("</value>\n\t\t\t<value>", "</value><value>"));
            // The text is zeroed first, so only the read of the rewritten file can bring it back.
            restored.Tasks[0].GetParameterByID(3001).SetField(new ushort[8]);
            restored.ReadConfigurationFromXml(file);
            File.Delete(file);
            Assert.Equal(savedXml, Xml(restored));
        }

        [Fact]
        public void ConfigurationOfAnotherSensorIsRefused()
        {
            string file = Path.GetTempFileName();
            LxS_Configuration config = device.GetDeviceConfiguration();
            config.WriteConfigurationToXml(file);
            File.WriteAllText(file, File.ReadAllText(file).Replace("sensorType=\"LPS\"", "sensorType=\"LES\""));
            Assert.Throws<Exception>(() => config.ReadConfigurationFromXml(file));
            // Opening with FileShare.None fails while another handle is open on the file, so this
            // shows that the failed read closed its handle.
            new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();

            // A configuration of no known type reads its own file back
            config.Device = LxS_Type.GENERAL;
            config.WriteConfigurationToXml(file);
            config.ReadConfigurationFromXml(file);
            File.Delete(file);
            config.Device = LxS_Type.LES_36_VC;
            Assert.False(device.SetDeviceConfiguration(config));
        }

        [Fact]
        public void TaskSettings()
        {
            LxS_ParameterSet settings = device.GetTaskSettings(4);
            LxS_Parameter mode = settings.GetParameterByName(LxS_ParamName.OPERATION_MODE);
            mode.SetField(new ushort[] { 3 });
            Assert.True(device.SetTaskSettings(4, settings, false));
            Assert.Equal(new ushort[] { 3 }, device.GetTaskSettings(4).GetParameterByName(LxS_ParamName.OPERATION_MODE).GetField());
            Assert.Null(device.GetTaskSettings(16));
            Assert.Throws<Exception>(() => mode.SetField(new ushort[] { 4 }));
        }

        [Fact]
        public void SingleParameters()
        {
            Assert.True(device.SetSingleTaskParameter(3006, new ushort[] { 2, 0 }, false));
            LxS_Parameter exposure = device.GetSingleTaskParameter(3006);
            Assert.Equal(LxS_Datatype.UINT32, exposure.DATATYPE);
            Assert.Equal(new ushort[] { 2, 0 }, exposure.GetField());
            Assert.Null(device.GetSingleTaskParameter(9999));
            Assert.True(device.SetSingleUserParameter(1000, new ushort[] { 777 }, false));
            Assert.Equal(new ushort[] { 777 }, device.GetSingleUserParameter(1000).GetField());
            Assert.True(device.SetSingleUserParameter(1004, new ushort[] { 1, 2 }, false));
            Assert.Equal(new ushort[] { 1, 2 }, device.GetSingleUserParameter(1004).GetField());
        }

        [Fact]
        public void ErrorText()
        {
            Assert.Equal("Temperature out of range", device.GetErrorText(2));
            Assert.Null(device.GetErrorText(99));
        }
    }
}
