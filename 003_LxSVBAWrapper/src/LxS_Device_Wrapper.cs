/*
 * Exposes an LxS laser sensor through a plain interface of bools, ints and strings. Connect builds
 * the device and subscribes a handler that keeps the newest Z, previous Z, X and field frames.
 * getData and getField turn those cached frames into semicolon-separated text. The other methods
 * pass straight through to the device and throw until Connect has set it.
 */
using System;
using System.Linq;
using System.Text;
using LxS_Library;
using System.Net;
using System.Runtime.CompilerServices;

namespace LxS_VBA_Wrapper
{
    public interface LxS_Wrapper
    {
        bool Connect(string lps_ip, int lps_port, int pc_port);
        void Disconnect();
        void setLaserGate(bool state);
        void setSensorMode(bool mode);
        int getInspectionTask();
        void setInspectionTask(int task);
        string getVersion();
        string getData();
        string getField();
        string getDeviceType();

        void ethernetTrigger();
    }

    public class LxS_Device_Wrapper : LxS_Wrapper
    {
        private LxS lxs;
        private LxS_EventArgs last_z_data;
        /// <summary>
        /// Holds the Z frame before the newest one, so an X frame that comes after a newer Z frame
        /// can still be paired with the Z frame of its own scan.
        /// </summary>
        private LxS_EventArgs old_z_data;
        private LxS_EventArgs last_x_data;
        private LxS_EventArgs last_field_data;

        public LxS_Device_Wrapper()
        {
            this.lxs = null;
            this.last_x_data = null;
            this.last_z_data = null;
            this.last_field_data = null;
        }

        /// <summary>
        /// Disconnects any earlier device first. Any exception, such as an unparsable IP string,
        /// gives false. The handler is attached even when the device's Connect returns false.
        /// </summary>
        public bool Connect(string lps_ip, int lps_port, int pc_port)
        {
            bool ret = false;
            try
            {
                this.Disconnect();

                lxs = new LxS_Device(pc_port);
                this.lxs.DeviceIP = new IPEndPoint(IPAddress.Parse(lps_ip), lps_port);
                this.lxs.TimeOut = 500;
                ret = this.lxs.Connect();

                this.lxs.DataHandler += new LxS_Event(lxs_DataHandler);
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Takes the same instance lock as getData, so the cached frames are never swapped while
        /// getData pairs them.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void lxs_DataHandler(object sender, LxS_EventArgs e)
        {
            // Frames are routed by command code.
            if (e.Command == LxS_Cmd.ACK_Z_COORDINATES || e.Command == LxS_Cmd.Z_COORDINATES)
            {
                // Shifts the newest Z frame into old_z_data before replacing it.
                this.old_z_data = this.last_z_data;
                this.last_z_data = e;
            }
            else if (e.Command == LxS_Cmd.ACK_X_COORDINATES || e.Command == LxS_Cmd.X_COORDINATES)
            {
                this.last_x_data = e;
            }
            else if (e.Command == LxS_Cmd.DATA_FIELD)
            {
                this.last_field_data = e;
            }
        }

        /// <summary>
        /// Each step has its own try, so a call with no device (lxs null, as on the first Connect)
        /// swallows the exceptions and still leaves lxs null.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                this.lxs.Disconnect();
            }
            catch
            {
            }
            try
            {
                this.lxs.Dispose();
            }
            catch { }
            try
            {
                GC.SuppressFinalize(this.lxs);
            }
            catch { }
            this.lxs = null;
        }

        public void setLaserGate(bool state)
        {
            this.lxs.SetLaserGate(state);
        }

        public void setSensorMode(bool mode)
        {
            // True selects COMMAND mode and false selects MEASURE mode.
            this.lxs.SetSensorMode(mode ? LxS_Mode.COMMAND : LxS_Mode.MEASURE);
        }

        public int getInspectionTask()
        {
            return this.lxs.GetInspectionTask();
        }

        public void setInspectionTask(int task)
        {
            // The cast truncates to 16 bits, so 65537 becomes 1.
            this.lxs.SetInspectionTask((UInt16)task, true);
        }
        
        public string getVersion()
        {
            return this.lxs.Version;
        }

        // Synchronized with the data handler, so the frames are not replaced while they are paired.
        [MethodImpl(MethodImplOptions.Synchronized)]
        public string getData()
        {
            // Stays "NULL" until at least two Z frames and one X frame have arrived.
            string ret = "NULL";
            if (this.last_z_data != null && this.last_x_data != null && this.old_z_data != null)
            {
                StringBuilder sb = new StringBuilder();
                
                LxS_EventArgs x_data = this.last_x_data;
                // For example, with X at scan 7, old Z at scan 7 and newest Z at scan 8, the old Z
                // is used. In any other case the newest Z is used, even if its scan number
                // differs.
                LxS_EventArgs z_data = (x_data.ScanNumber == this.old_z_data.ScanNumber) ? this.old_z_data : this.last_z_data;

                ushort[] xValues = x_data.Data;
                ushort[] zValues = z_data.Data;

                sb.AppendFormat("{0}:{1};", x_data.ScanNumber, x_data.EncoderValue);

                // Values past the shorter array are dropped.
                int n = Math.Min(x_data.Data.Length, z_data.Data.Length);
                for (int i = 0; i < n; i++)
                {
                    // X is read as signed 16-bit, so 65535 prints as -1, while Z prints unsigned.
                    sb.AppendFormat("{0}:{1};", (Int16)xValues[i], zValues[i]);
                }
                ret = sb.ToString();
            }
            return ret;
        }

        /// <summary>
        /// Not locked, but it reads the frame once into a local, so the header and values come from
        /// one frame. The output is "scan:encoder;" followed by each value and ";", or by "NULL;"
        /// when the frame has no data.
        /// </summary>
        public string getField()
        {
            string ret = "NULL";
            if (this.last_field_data != null)
            {
                StringBuilder sb = new StringBuilder();
                LxS_EventArgs field_data = this.last_field_data;
                ushort[] field = field_data.Data;

                sb.AppendFormat("{0}:{1};", field_data.ScanNumber, field_data.EncoderValue);

                if (field != null)
                {
                    foreach (ushort pix in field)
                    {
                        sb.Append(pix);
                        sb.Append(";");
                    }
                }
                else
                {
                    sb.Append("NULL;");
                }

                ret = sb.ToString();
            }
            return ret;
        }

        public string getDeviceType()
        {
            return this.lxs.GetDeviceType().ToString();
        }

        public void ethernetTrigger()
        {
            this.lxs.EthernetTrigger();
        }
    }
}
