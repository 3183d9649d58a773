using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LxS_Library;
using LxS_Stubs;
using Xunit;

namespace LxS_Tests
{
    public class RecorderTests
    {
        [Fact]
        public void RecordsScansToOutCsv()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            using (LxS_Sensor sensor = new LxS_Sensor(9008, LxS_Type.LPS_36))
            {
                ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "LxS_Recorder.dll") + "\" 127.0.0.1");
                start.WorkingDirectory = folder;
                start.RedirectStandardInput = true;
                start.RedirectStandardOutput = true;
                using (Process recorder = Process.Start(start))
                {
                    recorder.StandardInput.Close();
                    Assert.Contains("out.csv", recorder.StandardOutput.ReadToEnd());
                    // Output is read to its end before the 30-second wait, so a full output pipe
                    // cannot stall the child.
                    Assert.True(recorder.WaitForExit(30000));
                }
            }

            string[] lines = File.ReadAllLines(Path.Combine(folder, "out.csv"));
            // The folder is removed before the checks, so a failing check below leaves no files
            // behind.
            Directory.Delete(folder, true);
            Assert.Equal("ScnNr;EncVal;Cmd;DATAs;", lines[0]);
            string[][] rows = lines.Skip(1).Select(line => line.Split(';')).ToArray();
            Assert.True(rows.Length > 40);
            Assert.Equal(new[] { "1", "0", "Z_COORDINATES" }, rows[0].Take(3));
            Assert.Equal(new[] { "1", "0", "X_COORDINATES" }, rows[1].Take(3));
            int[] scans = rows.Select(row => int.Parse(row[0])).ToArray();
            Assert.True(scans.Zip(scans.Skip(1), (a, b) => b >= a).All(up => up));
            Assert.Contains(rows.Where(row => row[2] == "X_COORDINATES").SelectMany(row => row.Skip(3)), v => v.StartsWith("-"));
        }
    }
}
