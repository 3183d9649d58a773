// Stand-in for the LxS sensor, which these machines lack: it answers the sensor's UDP protocol, as
// 001_LxSLibrary/src/LxSDevice.cs sends and reads it, on 127.0.0.1 with a computed profile, so LxS_Device has a peer to talk to.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LxS_Library;

namespace LxS_Stubs
{
    public partial class LxS_Sensor : IDisposable
    {
        private const int POINTS = 40;
        private readonly object _lock = new object();
        private readonly UdpClient _udp;
        private readonly LxS_Type _type;
        private volatile bool _disposed;

        // State that requests change and telegrams report
        private IPEndPoint _client;
        private LxS_Mode _mode = LxS_Mode.MEASURE;
        private bool _activation, _laser = true;
        private ushort _task, _scan, _pkgnum;
        private uint _encoder;
        private ushort[] _z = new ushort[POINTS], _x = new ushort[POINTS];

        /// <summary>
        /// Binds 127.0.0.1:port (0 takes a free port) and answers every request to its sender.
        /// </summary>
        public LxS_Sensor(int port, LxS_Type type)
        {
            _type = type;
            InitParameters();
            _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            new Thread(Receive) { IsBackground = true }.Start();
            new Thread(Stream) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)_udp.Client.LocalEndPoint).Port; }
        }

        public void Dispose()
        {
            _disposed = true;
            _udp.Close();
        }

        private void Receive()
        {
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            while (!_disposed)
            {
                try
                {
                    byte[] p = _udp.Receive(ref from);
                    if (p.Length < 30 || BitConverter.ToUInt32(p, 0) != 0xFFFFFFFF)
                        continue;
                    ushort[] data = new ushort[Math.Min(BitConverter.ToUInt16(p, 28), (p.Length - 30) / 2)];
                    for (int i = 0; i < data.Length; i++)
                        data[i] = BitConverter.ToUInt16(p, 30 + i * 2);
                    lock (_lock)
                        Answer(from, BitConverter.ToUInt16(p, 6), data);
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }
        }

        /// <summary>
        /// A request that returns data is answered with its command + 1, others with ACK_SUCCESS
        /// or ACK_FAILURE; the transaction is the request's command.
        /// </summary>
        private void Answer(IPEndPoint to, ushort cmd, ushort[] d)
        {
            ushort[] reply = null;
            bool ok = true;
            try
            {
                switch ((LxS_Cmd)cmd)
                {
                    case LxS_Cmd.CONNECT_TO_SENSOR:
                        _client = to;
                        break;
                    case LxS_Cmd.DISCONNECT_FROM_SENSOR:
                        _client = null;
                        break;
                    case LxS_Cmd.ENTER_COMMAND_MODE:
                        _mode = LxS_Mode.COMMAND;
                        break;
                    case LxS_Cmd.EXIT_COMMAND_MODE:
                        _mode = LxS_Mode.MEASURE;
                        break;
                    case LxS_Cmd.SET_LASER_GATE:
                        _laser = d[0] != 0;
                        break;
                    case LxS_Cmd.ETHERNET_ACTIVATION:
                        _activation = d[0] != 0;
                        return;
                    case LxS_Cmd.ETHERNET_TRIGGER:
                        if (_mode == LxS_Mode.MEASURE)
                            SendScan(to);
                        return;
                    case LxS_Cmd.TRIGGER_SINGLE_MEASUREMENT:
                        ok = _mode == LxS_Mode.COMMAND;
                        if (ok)
                            TakeScan();
                        break;
                    case LxS_Cmd.GET_X_COORDINATES:
                        reply = _x;
                        break;
                    case LxS_Cmd.GET_Z_COORDINATES:
                        reply = _z;
                        break;
                    case LxS_Cmd.GET_ZX_COORDINATES:
                        reply = new ushort[POINTS * 2];
                        for (int i = 0; i < POINTS; i++)
                        {
                            reply[i * 2] = _z[i];
                            reply[i * 2 + 1] = _x[i];
                        }
                        break;
                    case LxS_Cmd.GET_STATUS_TELEGRAM:
                        Send(to, LxS_Cmd.DATA_FIELD, cmd, DataField());
                        return;
                    case LxS_Cmd.SET_ENCODER_VALUE:
                        _encoder = ((uint)d[0] << 16) + d[1];
                        break;
                    case LxS_Cmd.SET_SCAN_NUMBER:
                        _scan = d[0];
                        break;
                    case LxS_Cmd.GET_INSPECTION_TASK:
                        reply = new ushort[] { _task };
                        break;
                    case LxS_Cmd.SET_INSPECTION_TASK:
                        ok = d[0] <= 15;
                        if (ok)
                            _task = d[0];
                        break;
                    case LxS_Cmd.GET_PARAMETER_BY_ID:
                        // Id 8 is the product number, one ASCII digit a word
                        ok = d[1] == 8;
                        if (ok)
                            reply = Array.ConvertAll(((int)_type).ToString("D8").ToCharArray(), c => (ushort)c);
                        break;
                    case LxS_Cmd.GET_SUPPORTED_PARAMETERS:
                        ok = d[0] < STRUCTURES.Length;
                        if (ok)
                            reply = STRUCTURES[d[0]];
                        break;
                    case LxS_Cmd.GET_PARAMETER_SET:
                        ok = d[0] < _sets.Length;
                        if (ok)
                            reply = _sets[d[0]];
                        break;
                    case LxS_Cmd.SET_PARAMETER_SET:
                        ok = SetParameterSet(d);
                        break;
                    case LxS_Cmd.SET_SINGLE_INSPECTION_TASK_PARAMETER:
                        ok = SetParameter(_task, d);
                        break;
                    case LxS_Cmd.GET_SINGLE_INSPECTION_TASK_PARAMETER:
                        reply = GetParameter(_task, d[0], true);
                        ok = reply != null;
                        break;
                    case LxS_Cmd.SET_USER_PARAMETER:
                        ok = SetParameter(0x10, d);
                        break;
                    case LxS_Cmd.GET_USER_PARAMETER:
                        reply = GetParameter(0x10, d[0], false);
                        ok = reply != null;
                        break;
                    case LxS_Cmd.GET_ERROR_TEXT:
                        reply = ErrorText(d[0]);
                        ok = reply != null;
                        break;
                    default:
                        ok = false;
                        break;
                }
            }
            catch (IndexOutOfRangeException)
            {
                // A request without the data words it needs
                reply = null;
                ok = false;
            }
            if (reply != null)
                Send(to, (LxS_Cmd)(cmd + 1), cmd, reply);
            else
                Send(to, ok ? LxS_Cmd.ACK_SUCCESS : LxS_Cmd.ACK_FAILURE, cmd, new ushort[0]);
        }

        /// <summary>
        /// Every 100 ms while a client is connected in MEASURE mode, a scan is sent to it.
        /// </summary>
        private void Stream()
        {
            while (!_disposed)
            {
                Thread.Sleep(100);
                lock (_lock)
                {
                    if (_client != null && _mode == LxS_Mode.MEASURE && !_disposed)
                        SendScan(_client);
                }
            }
        }

        /// <summary>
        /// Advances the scan number and computes its profile: X from negative to positive, Z
        /// distances that move from scan to scan, all 0 while the laser gate is off.
        /// </summary>
        private void TakeScan()
        {
            _scan++;
            for (int i = 0; i < POINTS; i++)
            {
                _x[i] = (ushort)((i - POINTS / 2) * 150);
                _z[i] = (ushort)(_laser ? 2000 + (i * 37 + _scan * 11) % 500 : 0);
            }
        }

        /// <summary>
        /// A scan goes out as Z and X telegrams from an LPS, as one DATA_FIELD from an LES or LRS.
        /// </summary>
        private void SendScan(IPEndPoint to)
        {
            TakeScan();
            if (_type.ToString().StartsWith("LPS"))
            {
                Send(to, LxS_Cmd.Z_COORDINATES, 0, _z);
                Send(to, LxS_Cmd.X_COORDINATES, 0, _x);
            }
            else
                Send(to, LxS_Cmd.DATA_FIELD, 0, DataField());
        }

        /// <summary>
        /// 74 words from an LES, 53 from the others: the inspection task, then the profile's Z values.
        /// </summary>
        private ushort[] DataField()
        {
            ushort[] field = new ushort[_type.ToString().StartsWith("LES") ? 74 : 53];
            field[0] = _task;
            for (int i = 1; i < field.Length; i++)
                field[i] = _z[(i - 1) % POINTS];
            return field;
        }

        private void Send(IPEndPoint to, LxS_Cmd cmd, ushort transaction, ushort[] data)
        {
            ushort[] header = new ushort[15];
            header[0] = header[1] = 0xFFFF;
            header[3] = (ushort)cmd;
            header[5] = ++_pkgnum;
            header[7] = transaction;
            header[8] = (ushort)((int)_mode | (_activation ? 0x100 : 0));
            header[9] = (ushort)(_encoder >> 16);
            header[10] = (ushort)_encoder;
            header[12] = _scan;
            header[13] = 0x0010;
            header[14] = (ushort)data.Length;
            byte[] p = new byte[30 + data.Length * 2];
            Buffer.BlockCopy(header, 0, p, 0, 30);
            Buffer.BlockCopy(data, 0, p, 30, data.Length * 2);
            try { _udp.Send(p, p.Length, to); }
            catch (ObjectDisposedException) { }
        }
    }
}
