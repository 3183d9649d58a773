using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.ComponentModel;
using System.Threading;
using System.Reflection;
using System.Runtime.CompilerServices;
namespace LxS_Library
{
    /// <summary>
    /// Object Sensor module. Interface between PC application and LxS devices.
    /// </summary>
    public class LxS_Device : LxS, IDisposable
    {
        private ushort _timeout = 1000;
        /// <summary>
        /// Defines a delay after sending COMMAND TRIGGER, to wait for the valid Input, then send Command GetZX
        /// </summary>
        private const int TRIGGER_DELAY = 250;
        #region Private fields
        private int _port = 5634;
        private ushort _status = 8192;
        #endregion
        #region Public handler
        private LxS_Event _dataHandler;
        public event LxS_Event DataHandler
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _dataHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _dataHandler -= value; }
        }
        #endregion
        #region Public properties
        /// <summary>
        /// Kind of hack: oneTlgSync gets incremented for every telegram received via LxS data interface.
        /// You can use it for synchronization, instead of the OneTlgMode - property.
        /// </summary>
        public int OneTlgSync
        {
            get { return _oneTlgSync; }
            set { _oneTlgSync = value; }
        }
        private int pkgnum = 1, _oneTlgSync = 2;
        private IPEndPoint _ip;
        /// <summary>
        /// Gets or Sets IP target device (IP target device include IP address + PORT)
        /// </summary>
        public IPEndPoint DeviceIP
        {
            get { return _ip; }
            // Changing the endpoint tears down the old socket and worker first. The new UdpClient
            // binds the same local port, which would fail while the old one is still open.
            set { 
                try { _bgw.CancelAsync(); } catch { }
                // Disconnect on a UDP socket is attempted repeatedly while it still reports
                // connected. Any exception ends the attempt.
                try { while(_serv.Client.Connected){ _serv.Client.Disconnect(false); } } catch { }
                try { _serv.Close(); } catch { }
                try { GC.SuppressFinalize(_bgw); } catch { }
                try { GC.SuppressFinalize(_serv); } catch {}
                _ip = value;
                // The socket is connected to the device, so Send needs no endpoint. The worker
                // starts listening immediately, before Connect() is called.
                _serv = new UdpClient(_port);
                _serv.Connect(_ip);

                _bgw = new BackgroundWorker();
                _bgw.WorkerSupportsCancellation = true;
                _bgw.DoWork += new DoWorkEventHandler(BGW_DoWork);
                _raw_cmd = false;
                _bgw.RunWorkerAsync();
            } // end set IP
        } // end IP

        /// <summary>
        /// Response time from device. Defined in milliseconds
        /// </summary>
        public ushort TimeOut
        {
            get { return _timeout; }
            set { _timeout = value; }
        }
        private ushort _scannumber;
        /// <summary>
        /// Sets or gets a scan counter.
        /// </summary>
        public ushort ScanNumber
        {
            get { return _scannumber; }
            set { _scannumber = value; setScanNumber(_scannumber); }
        }
        private uint _encoder;
        /// <summary>
        /// Sets or gets an encoder value.
        /// </summary>
        public uint EncoderValue
        {
            get { return _encoder; }
            set { _encoder = value; setEncoderValue(_encoder); }
        }
        /// <summary>
        /// Gets connection status. UDP!
        /// </summary>
        public bool IsConnected
        {
            get { return _connected; }
        }
        /// <summary>
        /// Gets current device status.
        /// </summary>
        public ushort Status
        {
            get { return _status; }
        }
        /// <summary>
        /// Return assembly version of current instance
        /// </summary>
        public string Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }
        #endregion
        #region Private variables
        // BackgroundWorker
        private BackgroundWorker _bgw;
        // UDP Client
        private UdpClient _serv;

        // RAW data transmission support
        private bool _raw_cmd;
        private LxS_RawData _raw_data;
        
        // Single overall LxS status
        private LxS_Mode _mode;
        private bool _activation;
        private bool _ack;
        private LxS_Cmd _resp;
        private ushort _u16Resp;
        private ushort[] _rets;
        private bool _connected, _connectedHi, _activationState;
        #endregion
        #region LxS_Device constructors, destructor
        /// <summary>
        /// Empty object LxS_Device constructor.
        /// </summary>
        private LxS_Device() { }

        /// <summary>
        /// Constructor LxS_Device class
        /// </summary>
        /// <param name="pc_port">Host computer port</param>
        public LxS_Device(int pc_port)
        {
            _port = pc_port;
            _raw_cmd = false;
        }

        /// <summary>
        /// Constructor of LxS_Device class
        /// </summary>
        /// <param name="pc_port">Host computer port</param>
        /// <param name="lxs_ip">LxS IP-address</param>
        public LxS_Device(int pc_port, IPEndPoint lxs_ip)
            : this(pc_port)
        {
            DeviceIP = lxs_ip;
        }

        /// <summary>
        /// Destructor LxS_Device class
        /// </summary>
        ~LxS_Device()
        {
            // The finalizer calls the public Dispose, which cancels the worker and closes the
            // socket.
            Dispose();
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            try { _bgw.CancelAsync(); } catch { };
            try { _serv.Close(); } catch { };
            try { GC.SuppressFinalize(_bgw); } catch { };
            try { GC.SuppressFinalize(_serv); } catch { };
            try { GC.SuppressFinalize(this); } catch { };
        }

        #endregion
        #region background Worker (listener)
        /// <summary>
        /// Background worker object defenition.
        /// Parsing external data.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BGW_DoWork(object sender, DoWorkEventArgs e)
        {
            IPEndPoint remEP = new IPEndPoint(IPAddress.Any, 0);
            byte[] data; // temporary storage
            while (!((BackgroundWorker)sender).CancellationPending)
            {
                try
                {
                    // Datagrams smaller than the 30-byte header are left waiting in the socket
                    // until enough bytes are available. Only packets from the configured device
                    // endpoint are parsed.
                    if (_serv.Available >= 30)
                    {
                        data = _serv.Receive(ref remEP);
                        if (_ip.Equals(remEP))
                        {
                            parsePacket(data);
                        }
                    }
                    else
                    {
                        Thread.Sleep(1);
                    }
                }
                catch
                {
                    data = null;
                }
            }

            data = null;
        }
        #endregion

        #region LxS_Device command execution methods

        /// <summary>
        /// Send a command to a device and receive raw data response.
        /// Waiting TimeOut.
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="data"></param>
        /// <returns>Object LxS_RawData or null</returns>
        public LxS_RawData ExecuteCommand(LxS_Cmd cmd, byte[] data)
        {
            return ExecuteCommand(cmd, data, 0);
        }

        /// <summary>
        /// Send a command to a device and receive raw data response.
        /// Waiting TimeOut.
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="data"></param>
        /// <returns>Object LxS_RawData or null</returns>
        public LxS_RawData ExecuteCommand(LxS_Cmd cmd, byte[] data, ushort allowedNACK_StateBit)
        {
            // The result is reset so that a timeout or an unconnected device returns null.
            // parsePacket fills _raw_data only while _raw_cmd is true, and clears the flag after
            // the first matching telegram.
            _raw_data = null;
            if (_connected)
            {
                _raw_cmd = true;
                executeCommand(cmd, ((data != null) ? data : new byte[0]), allowedNACK_StateBit);
                _raw_cmd = false;
            }

            return _raw_data;
        }
        #endregion

        #region SENSOR functions
        /// <summary>
        /// Connect to a LxS device.
        /// </summary>
        public bool Connect()
        {
            return Connect(false);
        }

        /// <summary>
        /// Connect to a LxI_H413 device.
        /// </summary>
        /// <param name="high">Create a high resolutiom connection (For H413).</param>
        /// <returns></returns>
        public bool Connect(bool high)
        {
            if (high)
            {
                // Connecting at high resolution sends CONNECT_TO_SENSOR with a data word of 1.
                // Afterwards _connectedHi makes EthernetTrigger request combined ZX coordinates
                // instead of separate Z and X.
                _connected = executeCommand(LxS_Cmd.CONNECT_TO_SENSOR, new byte[] { 0x01, 0x00 }, 1);
                _connectedHi = _connected;
            }
            else
                _connected = executeCommand(LxS_Cmd.CONNECT_TO_SENSOR, new byte[] { }, 1);

            return _connected;
        }
        /// <summary>
        /// Disconnecting from LxS device.
        /// </summary>
        public bool Disconnect()
        {
            bool res = false;
            // The flags are cleared before sending, so the object counts as disconnected even if
            // the command fails or throws.
            _connected = false;
            _connectedHi = false;
            try { res = executeCommand(LxS_Cmd.DISCONNECT_FROM_SENSOR); }
            catch { }
            
            return res;
        }
        /// <summary>
        /// Poll the current device status.
        /// </summary>
        /// <returns></returns>
        public ushort GetStatus()
        {
            return _status;
        }

        /// <summary>
        /// Set status (1 - activer / 0 - inactive)
        /// </summary>
        /// <param name="state">Activation</param>
        public bool SetActivation(bool state)
        {
            bool res = false;
            if (_connected)
            {
                byte act = (byte)(state ? 1 : 0);
                // Activation is sent without waiting for an acknowledgement. The cached state and
                // the true result therefore only show that the packet was sent.
                nonBlockableCommand(LxS_Cmd.ETHERNET_ACTIVATION, new byte[]{ act, 0x00 });
                res = true;
                _activationState = state;
            }
            return res;
        }

        public bool GetActivation()
        {
            return _activationState;
        }
        /// <summary>
        /// Laser Enabling (1 - laser on / 0 - laser off)
        /// </summary>
        /// <param name="state">Laser Enabling</param>
        public bool SetLaserGate(bool state)
        {
            bool res = false;
            if (_connected)
            {
                byte lsr_state = (byte)(state ? 1 : 0);
                res = executeCommand(LxS_Cmd.SET_LASER_GATE, new byte[] { lsr_state, 0x00 });
            }
            return res;
        }

        /// <summary>
        /// Perform a mode transition. Send a corresponding command.
        /// NOTE! SDK Handle all events if a plugin is set for throwing data.
        /// Command mode turns off the data plugin. 
        /// Measurement mode turns on the data plugin, if it is enabled.
        /// </summary>
        /// <param name="mode">Target mode.</param>
        /// <returns></returns>
        public bool SetSensorMode(LxS_Mode mode)
        {
            bool res = false;
            if (_connected)
            {
                if (mode == LxS_Mode.COMMAND)
                    res = executeCommand(LxS_Cmd.ENTER_COMMAND_MODE, new byte[] { }, (ushort)LxS_Mode.COMMAND);

                if (mode == LxS_Mode.MEASURE)
                    res = executeCommand(LxS_Cmd.EXIT_COMMAND_MODE, new byte[] { }, (ushort)LxS_Mode.MEASURE);
            }
            return res;
        }

        /// <summary>
        /// Poll sensor operating mode. Command or Measurements.
        /// </summary>
        /// <returns></returns>
        public LxS_Mode GetSensorMode()
        {
            return _mode;
        }

        /// <summary>
        /// Poll ID of current Inspection task.
        /// </summary>
        /// <returns></returns>
        public ushort GetInspectionTask()
        {
            ushort task = 0xFFFF;
            if (_connected)
            {
                if (executeCommand(LxS_Cmd.GET_INSPECTION_TASK) && _rets != null && _rets.Length == 1)
                {
                    task = _rets[0];
                }
            }
            return task;
        }

        /// <summary>
        /// Set a corresponding inspection task.
        /// </summary>
        /// <param name="task">Task Id.</param>
        /// <param name="permanent">Defines whether data will be saved in external memory (EEPROM).</param>
        /// <returns></returns>
        public bool SetInspectionTask(ushort task, bool permanent)
        {
            bool res = false;
            if (_connected)
            {
                // Only the low byte of the task id is sent. For example, task 0x0102 goes out as
                // task 2.
                byte[] userData = new byte[] { (byte)(task & 0xFF), 0x00, (byte)(permanent ? 1 : 0), 0x00 };

                res = executeCommand(LxS_Cmd.SET_INSPECTION_TASK, userData);
            }
            return res;
        }

        /// <summary>
        /// Poll of a general LxS type.
        /// </summary>
        /// <returns></returns>
        public LxS_Type GetDeviceType()
        {
            LxS_Type res = LxS_Type.GENERAL;
            if (_connected)
            {
                // The type is read as eight parameter words, each holding an ASCII digit. If the
                // first id does not return eight words, a second id is tried.
                byte[] userData = new byte[] { 0x01, 0x00, 0x08, 0x00 };
                bool ok = executeCommand(LxS_Cmd.GET_PARAMETER_BY_ID, userData);
                if (ok)
                {
                    if (_rets == null || _rets.Length != 8)
                    {
                        userData = new byte[] { 0x01, 0x00, 0x34, 0x08 };
                        executeCommand(LxS_Cmd.GET_PARAMETER_BY_ID, userData);
                    }
                    if (_rets != null && _rets.Length == 8)
                    {
                        int temp = 0;
                        for (int i = 0; i < 8; i++)
                        {
                            // These are ASCII digits turned into a decimal number. For example,
                            // the words for "00000413" yield 413, which is then cast to LxS_Type.
                            temp *= 10;
                            temp += (byte)(_rets[i] - 48);
                        }
                        // An enum cast never throws, so an undefined number becomes an unnamed
                        // LxS_Type value instead of GENERAL.
                        try { res = (LxS_Type)temp; }
                        catch { res = LxS_Type.GENERAL; }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Receives general sensor setting: task parameters, general system parameters,
        /// calibration parameters, menu settings, temperature settings
        /// </summary>
        /// <returns></returns>
        public LxS_Configuration GetDeviceConfiguration()
        {
            LxS_Configuration res = LxS_Configuration.CreateConfiguration();
            res.Device = GetDeviceType();

            if (_connected)
            {
                ushort[] mask;
                // Task parameters
                if (executeCommand(LxS_Cmd.GET_SUPPORTED_PARAMETERS, new byte[2]))
                {
                    // _rets still holds the mask from GET_SUPPORTED_PARAMETERS and must be copied to
                    // mask before the next command overwrites it.
                    if (_rets.Length > 0)
                    {
                        mask = _rets;
                        // Tasks 0 to 15 share one mask. A task whose read fails keeps whatever
                        // CreateConfiguration put in its slot.
                        for (byte task = 0x00; task <= 0x0F; task++)
                        {
                            if (executeCommand(LxS_Cmd.GET_PARAMETER_SET, new byte[] { task, 0x00 }))
                            {
                                res.Tasks[task] = LxS_ParameterSet.CreateParameterSet(task, 0x00, mask, _rets);
                            }
                        }
                    }
                    else
                        res.Tasks = null;
                }
                else
                    res.Tasks = null;


                // System parameters
                if (executeCommand(LxS_Cmd.GET_SUPPORTED_PARAMETERS, new byte[] { 0x01, 0x00 }))
                {
                    if (_rets.Length > 0)
                    {
                        mask = _rets;
                        // The system, calibration, menu and temperature sets use set ids 0x10 to
                        // 0x13 and mask indices 1 to 4.
                        if (executeCommand(LxS_Cmd.GET_PARAMETER_SET, new byte[] { 0x10, 0x00 }))
                        {
                            res.General = LxS_ParameterSet.CreateParameterSet(0x10, 0x01, mask, _rets);
                        }
                    }
                    else
                        res.General = null;
                }
                else
                    res.General = null;

                // Calibration parameters
                if (executeCommand(LxS_Cmd.GET_SUPPORTED_PARAMETERS, new byte[] { 0x02, 0x00 }))
                {
                    if (_rets.Length > 0)
                    {
                        mask = _rets;
                        if (executeCommand(LxS_Cmd.GET_PARAMETER_SET, new byte[] { 0x11, 0x00 }))
                        {
                            res.Calibration = LxS_ParameterSet.CreateParameterSet(0x11, 0x02, mask, _rets);
                        }
                    }
                    else
                        res.Calibration = null;
                }
                else
                    res.Calibration = null;

                // Menu prameter
                if (executeCommand(LxS_Cmd.GET_SUPPORTED_PARAMETERS, new byte[] { 0x03, 0x00 }))
                {
                    if (_rets.Length > 0)
                    {
                        mask = _rets;
                        if (executeCommand(LxS_Cmd.GET_PARAMETER_SET, new byte[] { 0x12, 0x00 }))
                        {
                            res.Menu = LxS_ParameterSet.CreateParameterSet(0x12, 0x03, mask, _rets);
                        }
                    }
                    else
                        res.Menu = null;
                }
                else
                    res.Menu = null;

                // Temperature parameters
                if (executeCommand(LxS_Cmd.GET_SUPPORTED_PARAMETERS, new byte[] { 0x04, 0x00 }))
                {
                    if (_rets.Length > 0)
                    {
                        mask = _rets;
                        if (executeCommand(LxS_Cmd.GET_PARAMETER_SET, new byte[] { 0x13, 0x00 }))
                        {
                            res.Temp = LxS_ParameterSet.CreateParameterSet(0x13, 0x04, mask, _rets);
                        }
                    }
                    else
                        res.Temp = null;
                }
                else
                    res.Temp = null;
            }

            return res;
        }

        /// <summary>
        /// Setting general sensor setting: task parameters, general system parameters,
        /// calibration parameters, menu settings, temperature settings
        /// </summary>
        /// <returns></returns>
        public bool SetDeviceConfiguration(LxS_Configuration config)
        {
            bool res = false;
            // A configuration is written only to a device of the same type, which costs extra
            // round trips to read the type.
            if ((_connected) && (config != null) && (config.Device == GetDeviceType()))
            {
                bool resTask = false, resSys = false, resTemp = false;

                // Task parameters
                ushort[] mask = null;
                if (executeCommand(LxS_Cmd.GET_SUPPORTED_PARAMETERS, new byte[2]) && _rets.Length > 0)
                {
                    mask = _rets;
                    resTask = true;
                    for (byte task = 0x00; task <= 0x0F; task++)
                    {
                        byte[] userdata = config.Tasks[task].getParameterField(mask);
                        // Once one task write fails, short-circuiting skips the sends for the
                        // remaining tasks.
                        resTask = resTask && executeCommand(LxS_Cmd.SET_PARAMETER_SET, userdata);
                    }
                }

                // System parameters
                if (executeCommand(LxS_Cmd.GET_SUPPORTED_PARAMETERS, new byte[] { 0x01, 0x00 }) && _rets.Length > 0)
                {
                    mask = _rets;
                    byte[] userdata = config.General.getParameterField(mask);
                    resSys = executeCommand(LxS_Cmd.SET_PARAMETER_SET, userdata);
                }

                // Temperature parameters
                if (executeCommand(LxS_Cmd.GET_SUPPORTED_PARAMETERS, new byte[] { 0x04, 0x00 }) && _rets.Length > 0)
                {
                    mask = _rets;
                    byte[] userdata = config.Temp.getParameterField(mask);
                    resTemp = executeCommand(LxS_Cmd.SET_PARAMETER_SET, userdata);
                }

                // Calibration and menu sets are never written back, so the result depends only on
                // tasks, system and temperature.
                res = (resTask && resSys && resTemp);
            }
            return res;
        }

        /// <summary>
        /// Get operating mode for selected task (0 - 15)
        /// </summary>
        /// <param name="task">Task Id</param>
        /// <returns></returns>
        public LxS_ParameterSet GetTaskSettings(ushort task)
        {
            LxS_ParameterSet res = null;
            if ((_connected) && ((task >= 0) && (task <= 15)))
            {
                ushort[] mask;
                if (executeCommand(LxS_Cmd.GET_SUPPORTED_PARAMETERS, new byte[2]) && _rets.Length > 0)
                {
                    mask = _rets;
                    if (executeCommand(LxS_Cmd.GET_PARAMETER_SET, new byte[] { (byte)task, 0x00 }))
                    {
                        res = LxS_ParameterSet.CreateParameterSet(task, 0x00, mask, _rets);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Set operating mode for selected task (0 - 15)
        /// </summary>
        /// <param name="task">Task Id</param>
        /// <param name="setting">Specify the task settings returned with LxS_GetTaskSetting().</param>
        /// <param name="permanent"></param>
        /// <returns></returns>
        public bool SetTaskSettings(ushort task, LxS_ParameterSet setting, bool permanent)
        {
            bool res = false;
            if ((_connected) && ((task >= 0) && (task <= 15)))
            {
                setting._id = task;
                ushort[] mask;
                byte[] userdata;
                if (executeCommand(LxS_Cmd.GET_SUPPORTED_PARAMETERS, new byte[2]) && _rets.Length > 0)
                {
                    mask = _rets;
                    userdata = setting.getParameterField(mask);
                    // Byte 2 of the parameter field is cleared for a non-permanent write. It is
                    // presumably the store-permanently flag produced by getParameterField.
                    if (!permanent) userdata[2] = 0x00;
                    res = executeCommand(LxS_Cmd.SET_PARAMETER_SET, userdata);
                }
            }

            return res;
        }

        /// <summary>
        /// Emulate ONE external trigger event with a usual event setup.
        /// NOTE! Ethernet trigger command internally executes the execute input.
        /// No profile or status telegram is sent. Sending the corresponding Ethernet telegrams is only initiated.
        /// 
        /// The function does not wait till the corresponding telegrams have been received and parsed.
        /// In non-blocking mode (default) then min_wait_non_blocking mode ms are waited to allow the
        /// device to process the request before retrieving further scan information.
        /// In non-blocking mode min_wait_non_blocking should be >= 30 ms.
        /// In blocking mode the method waits for incoming measurement telegrams by checking if the corresponding event has been raised.
        /// </summary>
        public void EthernetTrigger()
        {
            EthernetTrigger(false);
        }

        /// <summary>
        /// Emulate ONE external trigger event with a usual event setup.
        /// NOTE! Ethernet trigger command internally executes the execute input.
        /// No profile or status telegram is sent. Sending the corresponding Ethernet telegrams is only initiated.
        /// 
        /// The function does not wait till the corresponding telegrams have been received and parsed.
        /// In non-blocking mode (default) then min_wait_non_blocking mode ms are waited to allow the
        /// device to process the request before retrieving further scan information.
        /// In non-blocking mode min_wait_non_blocking should be >= 30 ms.
        /// In blocking mode the method waits for incoming measurement telegrams by checking if the corresponding event has been raised.
        /// </summary>
        public void EthernetTrigger(bool blocking)
        {
            EthernetTrigger(blocking, 2);
        }

        /// <summary>
        /// Emulate ONE external trigger event with a usual event setup.
        /// NOTE! Ethernet trigger command internally executes the execute input.
        /// No profile or status telegram is sent. Sending the corresponding Ethernet telegrams is only initiated.
        /// 
        /// The function does not wait till the corresponding telegrams have been received and parsed.
        /// In non-blocking mode (default) then min_wait_non_blocking mode ms are waited to allow the
        /// device to process the request before retrieving further scan information.
        /// In non-blocking mode min_wait_non_blocking should be >= 30 ms.
        /// In blocking mode the method waits for incoming measurement telegrams by checking if the corresponding event has been raised.
        /// </summary>
        /// <param name="blocking">Default - false (single-threaded)</param>
        /// <param name="numOfTelegrToWait">Wait for specefied number of measurements tlgns before return. Value range 0 to 3. 3: Wait for all. Значение по умолчанию: 2.</param>
        public void EthernetTrigger(bool blocking, int numOfTelegrToWait)
        {
            EthernetTrigger(blocking, numOfTelegrToWait, 0x07, 0x0031, 0x0014);
        }

        /// <summary>
        /// Emulate ONE external trigger event with a usual event setup.
        /// NOTE! Ethernet trigger command internally executes the execute input.
        /// No profile or status telegram is sent. Sending the corresponding Ethernet telegrams is only initiated.
        /// 
        /// The function does not wait till the corresponding telegrams have been received and parsed.
        /// In non-blocking mode (default) then min_wait_non_blocking mode ms are waited to allow the
        /// device to process the request before retrieving further scan information.
        /// In non-blocking mode min_wait_non_blocking should be >= 30 ms.
        /// In blocking mode the method waits for incoming measurement telegrams by checking if the corresponding event has been raised.
        /// </summary>
        /// <param name="blocking">Default - false (single-threaded)</param>
        /// <param name="numOfTelegrToWait">Wait for specefied number of measurements tlgns before return. Value range 0 to 3. 3: Wait for all. Значение по умолчанию: 2.</param>
        /// <param name="cmdTrigRespMask">Определяет, какие команды (Z, X, ZX и статус) следует срабатывать в командном режиме.</param>
        /// <param name="cmdTriggerWait">Определяет, время реакции устройства во время команды режим триггера.</param>
        /// <param name="minWaitNonBlockingMode">Минимальное время, чтобы выполнить команду триггера в асинхронном режиме.</param>
        public void EthernetTrigger(bool blocking, int numOfTelegrToWait, byte cmdTrigRespMask, ushort cmdTriggerWait, ushort minWaitNonBlockingMode)
        {
            // Only the upper bound is clamped. A value of 0 or below makes the blocking wait
            // return at once.
            if (numOfTelegrToWait > 3)
                numOfTelegrToWait = 3;

            if (_connected)
            {
                switch (_mode)
                {
                    case LxS_Mode.COMMAND: // COMMAND mode
                        // In command mode, the trigger has to be acknowledged with ACK_SUCCESS
                        // before the coordinates are read back.
                        if (executeCommand(LxS_Cmd.TRIGGER_SINGLE_MEASUREMENT) && (_resp == LxS_Cmd.ACK_SUCCESS ))
                        {
                            // There are options where the trigger get the values from the buffer.
                            // Need to wait a little, otherwise we get the values of the previous scan.
                            System.Threading.Thread.Sleep(cmdTriggerWait + 1);

                            if (_connectedHi)
                            {
                                // Bits 0 and 1 of the mask select Z and X, and bit 2 selects the
                                // status telegram. On a high-resolution connection, either of bits
                                // 0 or 1 requests ZX together.
                                if ((cmdTrigRespMask & 0x03) > 0)
                                    executeCommand(LxS_Cmd.GET_ZX_COORDINATES);
                            }
                            else
                            {
                                if ((cmdTrigRespMask & 0x01) > 0)
                                    executeCommand(LxS_Cmd.GET_Z_COORDINATES);
                                if ((cmdTrigRespMask & 0x02) > 0)
                                    executeCommand(LxS_Cmd.GET_X_COORDINATES);
                            }
                            if ((cmdTrigRespMask & 0x04) > 0)
                                executeCommand(LxS_Cmd.GET_STATUS_TELEGRAM);
                        }
                        break;
                    case LxS_Mode.MEASURE: // ETH TRIGGER in STREAM
                        if (blocking)
                        {
                            nonBlockableCommand(LxS_Cmd.ETHERNET_TRIGGER);
                            int timeout = 0;
                            // This waits until the telegram counter reaches the requested number
                            // or _timeout one-millisecond steps have passed, whichever comes
                            // first. No error is reported on timeout.
                            while (OneTlgSync < numOfTelegrToWait && timeout++ < _timeout)
                            {
                                System.Threading.Thread.Sleep(1);
                            }
                        }
                        else
                        {
                            nonBlockableCommand(LxS_Cmd.ETHERNET_TRIGGER);
                            // With the default of 0x0014 this sleeps 20 ms, below the 30 ms the
                            // summary recommends.
                            System.Threading.Thread.Sleep(minWaitNonBlockingMode);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Setting a single task parameter 
        /// </summary>
        /// <param name="param_id">Parameter Id</param>
        /// <param name="param_value">Parameter value</param>
        /// <param name="permanent">Specifies whether the value shoud be stored permanently in internal flash memory</param>
        /// <returns></returns>
        public bool SetSingleTaskParameter(ushort param_id, ushort[] param_value, bool permanent)
        {
            bool active = false;

            if (_connected && (param_value != null))
            {
                // Create a data array
                byte[] userdata = new byte[4 + param_value.Length * 2];
                userdata[0] = (byte)(permanent ? 1 : 0);
                userdata[1] = 0x00;
                userdata[2] = (byte)(param_id & 0xFF);
                userdata[3] = (byte)((param_id & 0xFF00) >> 8);

                for (int i = 0; i < param_value.Length; i++)
                {
                    userdata[4 + i * 2] = (byte)(param_value[i] & 0xFF);
                    userdata[5 + i * 2] = (byte)((param_value[i] & 0xFF00) >> 8);
                }

                active = executeCommand(LxS_Cmd.SET_SINGLE_INSPECTION_TASK_PARAMETER, userdata);
            }

            return active;
        }

        /// <summary>
        /// Setting a single task parameter
        /// </summary>
        /// <param name="param">Parameter object</param>
        /// <param name="permanent">Specifies whether the value shoud be stored permanently in internal flash memory</param>
        /// <returns></returns>
        public bool SetSingleTaskParameter(LxS_Parameter param, bool permanent)
        {
            bool active = false;
            if (param != null)
            {
                active = SetSingleTaskParameter(param.ID, param.GetField(), permanent);
            }
            return active;
        }

        /// <summary>
        /// Получить заданный параметр задачи.
        /// </summary>
        /// <param name="param_id">Parameter Id</param>
        /// <returns></returns>
        public LxS_Parameter GetSingleTaskParameter(ushort param_id)
        {
            LxS_Parameter res = null;
            if (_connected)
            {
                byte[] userdata = new byte[] { (byte)(param_id & 0x00FF), (byte)((param_id & 0xFF00) >> 8) };

                if (executeCommand(LxS_Cmd.GET_SINGLE_INSPECTION_TASK_PARAMETER, userdata))
                {
                    res = LxS_Parameter.CreateParameter(_rets);
                }
            }
            return res;
        }

        /// <summary>
        /// Установка значения пользовательского параметра.
        /// </summary>
        /// <param name="param_id"></param>
        /// <param name="param_value"></param>
        /// <param name="permanent">Specifies whether the value shoud be stored permanently in internal flash memory</param>
        /// <returns></returns>
        public bool SetSingleUserParameter(ushort param_id, ushort[] param_value, bool permanent)
        {
            bool active = false;

            if (_connected)
            {
                // Create a data array
                byte[] userdata = new byte[4 + param_value.Length * 2];
                userdata[0] = (byte)(permanent ? 1 : 0);
                userdata[1] = 0x00;
                userdata[2] = (byte)(param_id & 0xFF);
                userdata[3] = (byte)((param_id & 0xFF00) >> 8);

                for (int i = 0; i < param_value.Length; i++)
                {
                    userdata[4 + i * 2] = (byte)(param_value[i] & 0xFF);
                    userdata[5 + i * 2] = (byte)((param_value[i] & 0xFF00) >> 8);
                }

                active = executeCommand(LxS_Cmd.SET_USER_PARAMETER, userdata);
            }

            return active;
        }

        /// <summary>
        /// Установка значения пользовательского параметра.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="permanent">Specifies whether the value shoud be stored permanently in internal flash memory</param>
        /// <returns></returns>
        public bool SetSingleUserParameter(LxS_Parameter param, bool permanent)
        {
            bool active = false;
            if (param != null)
            {
                active = SetSingleUserParameter(param.ID, param.GetField(), permanent);
            }
            return active;
        }

        /// <summary>
        /// Получить значение пользовательского параметра.
        /// </summary>
        /// <param name="param_id"></param>
        /// <returns></returns>
        public LxS_Parameter GetSingleUserParameter(ushort param_id)
        {
            LxS_Parameter res = null;
            if (_connected)
            {
                // GET_SUPPORTED_PARAMETERS, index 1
                // Необходимо подчитать значения всего списка (буфера), 
                // т.к. в данном параметре нельзя указать ID параметра.
                // Т.о. нужно найти его в списке и прочитать его значения
                if (executeCommand(LxS_Cmd.GET_SUPPORTED_PARAMETERS, new byte[2] { 0x01, 0x00 }) && _rets.Length > 0)
                {
                    ushort[] userBuff = _rets;

                    List<ushort> param = new List<ushort>();
                    int i = 0;
                    bool find = false;
                    for (; (userBuff.Length > i) && userBuff[i] != 0; i += 8)
                    {
                        if (userBuff[i] == param_id)
                        {
                            for (int k = i; k < i + 8; k++)
                            {
                                param.Add(userBuff[k]);
                            }
                            find = true;
                            break;
                        }
                    }

                    if (find)
                    {
                        byte[] userdata = new byte[] { (byte)(param_id & 0x00FF), (byte)((param_id & 0xFF00) >> 8) };

                        if (executeCommand(LxS_Cmd.GET_USER_PARAMETER, userdata) && _rets != null)
                        {
                            foreach (ushort item in _rets)
                            {
                                param.Add(item);
                            }
                            res = LxS_Parameter.CreateParameter(param.ToArray());
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Getthe plain text, associated with a specific error
        /// </summary>
        /// <param name="err_no"></param>
        /// <returns>String</returns>
        public string GetErrorText(ushort err_no)
        {
            string res = null;
            byte[] userdata = new byte[] { (byte)(err_no & 0x00FF), (byte)((err_no & 0xFF00) >> 8) };

            if (executeCommand(LxS_Cmd.GET_ERROR_TEXT, userdata) && (_rets != null))
            {
                // Each returned word becomes one character, up to the terminating 0.
                res = "";
                foreach (ushort c in _rets)
                {
                    if (c == 0)
                        break;
                    res += (char)c;
                }
            }

            return res;
        }

        /// <summary>
        /// Sets the scan counter that is specified parameter of the LxS_Device class.
        /// </summary>
        /// <param name="scn">Scan counter</param>
        private void setScanNumber(ushort scn)
        {
            byte[] userData = new byte[2] { (byte)(scn & 0xFF), (byte)((scn & 0xFF00) >> 8) };

            executeCommand(LxS_Cmd.SET_SCAN_NUMBER, userData);
        }

        /// <summary>
        /// Sets the encoder value that is specified parameter of the LxS_Device class.
        /// </summary>
        /// <param name="enc">Encoder value</param>
        private void setEncoderValue(uint enc)
        {
            // The encoder value goes out as a high word followed by a low word, each
            // little-endian. For example, 0x12345678 becomes 34 12 78 56.
            byte[] userData = new byte[4] { (byte)((enc & 0xFF0000) >> 16), (byte)((enc & 0xFF000000) >> 24), 
                (byte)(enc & 0xFF), (byte)((enc & 0xFF00) >> 8) };

            executeCommand(LxS_Cmd.SET_ENCODER_VALUE, userData);
        }

        /// <summary>
        /// Executes a command without data
        /// </summary>
        /// <param name="cmd">Command</param>
        /// <returns>true or false</returns>
        private bool executeCommand(LxS_Cmd cmd)
        {
            return executeCommand(cmd, new byte[0], 0);
        }

        /// <summary>
        /// Executes the command taking data.
        /// </summary>
        /// <param name="cmd">Command</param>
        /// <param name="userData">Command data</param>
        /// <returns>true or false</returns>
        private bool executeCommand(LxS_Cmd cmd, byte[] userData)
        {
            return executeCommand(cmd, userData, 0);
        }

        /// <summary>
        /// Executes the command taking data.
        /// </summary>
        /// <param name="cmd">Command</param>
        /// <param name="userData">Command data</param>
        /// <param name="allowedNACK_StateBit">If specified is not acceptable status require any NACK</param>
        /// <returns>Очень часто нет смысла в статус NACK, однако есть исключения. </returns>
        private bool executeCommand(LxS_Cmd cmd, byte[] userData, ushort allowedNACK_StateBit)
        {
            // With a timeout of 0 the loop waits for the answer without a limit.
            bool startwork = _timeout == 0;
            int remaintime = 0;
            _ack = false;
            _resp = cmd;
            _u16Resp = (ushort)cmd;
            byte[] pkt = constructPacket(cmd, userData);
            _serv.Send(pkt, pkt.Length);
            // The loop polls once per millisecond, so _timeout counts roughly in milliseconds.
            // _ack is set from the background receive thread in parsePacket.
            while (!_ack && (remaintime++ < _timeout || startwork))
            {
                Thread.Sleep(1);
            }

            if (allowedNACK_StateBit == 0)
            {
                // This succeeds on an explicit ACK_SUCCESS or on a reply whose command number is
                // cmd+1. Some commands answer with the following command code instead of a generic
                // acknowledgement.
                return (startwork || remaintime < _timeout) && ((_resp == LxS_Cmd.ACK_SUCCESS) || 
                    (((int)cmd + 1) == (int)_resp));
            }
            else
            {
                // When a state bit is given, a NACK is also accepted, but only if every bit of the
                // mask is set in the latest status word. Connect passes 1, ENTER_COMMAND_MODE
                // passes 64 and EXIT_COMMAND_MODE passes 16.
                return (startwork || remaintime < _timeout) && ((_resp == LxS_Cmd.ACK_SUCCESS) ||
                    ((_resp == LxS_Cmd.ACK_FAILURE) && ((_status & allowedNACK_StateBit) == allowedNACK_StateBit)));
            }
        }

        /// <summary>
        /// Executes a command without data and has no delay and  without acknowledgment.
        /// </summary>
        /// <param name="cmd"></param>
        private void nonBlockableCommand(LxS_Cmd cmd)
        {
            nonBlockableCommand(cmd, new byte[0]);
        }

        /// <summary>
        /// Executes a command with data and has not delay and  without acknowledgment.
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="userData"></param>
        private void nonBlockableCommand(LxS_Cmd cmd, byte[] userData)
        {
            byte[] pkt = constructPacket(cmd, userData);
            // Resetting the telegram counter before sending lets the caller count the telegrams
            // that arrive in response to this send.
            _oneTlgSync = 0;
            _serv.Send(pkt, pkt.Length);
        }

        /// <summary>
        /// Creates a valid packet and advances the packet number.
        /// </summary>
        /// <param name="cmd">Command</param>
        /// <param name="userData">Parameter</param>
        private byte[] constructPacket(LxS_Cmd cmd, byte[] userData)
        {
            byte[] p = constructPacket((ushort)cmd, userData);
            // The packet number is read inside constructPacket(ushort, ...) before this increment.
            // So the first packet goes out with 1 and each later send goes out one higher. The
            // ushort overload alone never advances the counter.
            pkgnum += 1;
            return p;
        }

        /// <summary>
        /// Creates a valid packet.
        /// </summary>
        /// <param name="cmd">Command</param>
        /// <param name="userData">Parameter</param>
        private byte[] constructPacket(ushort cmd, byte[] userData)
        {
            int offset = 0;
            byte cmdHigh = (byte)(cmd >> 8);
            byte cmdLow = (byte)(cmd);
            byte pkgnumHigh = (byte)(pkgnum >> 8);
            byte pkgnumLow = (byte)(pkgnum );
            // The length field counts 16-bit words, not bytes, so the byte count is shifted right
            // by one more bit. For example, 6 payload bytes give a low byte of 3 and a high byte
            // of 0. An odd byte count loses its last half word in this field.
            byte userDHigh = (byte)(userData.Length >> 9);
            byte userDLow = (byte)(userData.Length >> 1);

            #region Header
            // Every packet is a fixed 30-byte header followed by the payload. With 4 payload bytes
            // the packet is 34 bytes long, and parsePacket expects the same 30-byte header layout
            // on replies.
            byte[] p = new byte[30 + userData.Length];
            // The first four bytes are 0xFF, the same value parsePacket checks as its magic word.
            // Bytes 4 and 5 stay zero.
            p[offset] = p[offset + 1] = p[offset + 2] = p[offset + 3] = 0xFF;
            offset += 6;

            p[offset + 1] = cmdHigh;
            p[offset] = cmdLow;
            offset += 4;

            p[offset + 1] = pkgnumHigh;
            p[offset] = pkgnumLow;
            offset += 4;

            // This copies the command number, written 8 and 7 bytes earlier, into the next field.
            // A request therefore carries its command in both slots, and parsePacket compares the
            // reply's transaction field against _resp, which is set to cmd before the send.
            p[offset + 1] = p[offset - 7];
            p[offset] = p[offset - 8];
            offset += 12;

            p[offset + 1] = 0x00;
            p[offset] = 0x10;
            offset += 2;

            p[offset + 1] = userDHigh;
            p[offset] = userDLow;
            offset += 2;
            #endregion

            #region Data
            Buffer.BlockCopy(userData, 0, p, offset, userData.Length);
            offset += userData.Length;
            #endregion

            return p;
        }

        /// <summary>
        /// Parsing external data.
        /// </summary>
        /// <param name="data">Data buffer</param>
        private void parsePacket(byte[] data)
        {
            int offset = 0;

            // check magic word
            uint magic_word = BitConverter.ToUInt32(data, offset);
            offset += 6;
            if (magic_word != 0xFFFFFFFF)
            {
                return;
            }

            // receive telegram header
            LxS_RawData lxs = new LxS_RawData();
            {
                lxs._cmdnum = BitConverter.ToUInt16(data, offset);
                offset += 4;
                lxs._pkgnum = BitConverter.ToUInt16(data, offset);
                offset += 4;
                lxs._trsnum = BitConverter.ToUInt16(data, offset);
                offset += 2;
                lxs._status = BitConverter.ToUInt16(data, offset);
                offset += 2;
                ushort high16 = BitConverter.ToUInt16(data, offset);
                offset += 2;
                ushort low16 = BitConverter.ToUInt16(data, offset);
                // Steps of 2 and then 4 mean the encoder value is split, high word first, across
                // the bytes from offset 18. Bytes 22 and 23 are skipped.
                offset += 4;
                lxs._encnum = ((uint)high16 << 16) + low16;
                lxs._scnnum = BitConverter.ToUInt16(data, offset);
                offset += 2;
                lxs._dtypes = BitConverter.ToUInt16(data, offset);
                offset += 2;
                lxs._dbytes = BitConverter.ToUInt16(data, offset);
                offset += 2;
                lxs._sdata = new ushort[lxs._dbytes];
                if (lxs._dbytes > 0)
                {
                    // When the declared count equals the bytes after the header, each payload byte
                    // is widened to its own ushort. Otherwise the payload is read as little-endian
                    // 16-bit words, limited to what the datagram actually holds, so a short
                    // datagram leaves the tail of _sdata at zero instead of overrunning.
                    if (lxs._dbytes == (data.Length - 30))
                        for (int i = 0; i < lxs._dbytes; i++)
                            lxs._sdata[i] = (ushort) data[offset + i];
                    else
                    {
                        int len = Math.Min((int)lxs._dbytes, (data.Length - offset) / 2);
                        for (int i = 0; i < len; i++)
                            lxs._sdata[i] = BitConverter.ToUInt16(data, offset + i * 2);
                    }
                }
            }

            // Single overall LxS status
            _mode = (LxS_Mode)(lxs._status & 0x00F0);
            _scannumber = lxs._scnnum;
            _encoder = lxs._encnum;
            _status = lxs._status;
            _activation = (lxs._status & 0x100) == 0x100;

            // Error
            if (_mode == LxS_Mode.ERROR)
            {
                if (_dataHandler != null)
                    _dataHandler.Invoke(this, new LxS_EventArgs("Sensor Error"));
            }
            else
            {
                // Every non-error telegram counts here. EthernetTrigger's blocking loop waits on
                // this counter after nonBlockableCommand has reset it to 0.
                _oneTlgSync++;

                // Event
                if ((lxs._trsnum == 0x0000) ||
                    (lxs._trsnum == (ushort)LxS_Cmd.GET_X_COORDINATES) ||
                    (lxs._trsnum == (ushort)LxS_Cmd.GET_Z_COORDINATES) ||
                    (lxs._trsnum == (ushort)LxS_Cmd.GET_STATUS_TELEGRAM) ||
                    (lxs._trsnum == (ushort)LxS_Cmd.GET_ZX_COORDINATES))
                {
                    // Scan, Status, Trigger
                    if ((lxs._cmdnum == (ushort)LxS_Cmd.ACK_X_COORDINATES) ||
                        (lxs._cmdnum == (ushort)LxS_Cmd.ACK_Z_COORDINATES) ||
                        (lxs._cmdnum == (ushort)LxS_Cmd.DATA_FIELD) ||
                        (lxs._cmdnum == 0x0060))
                    {
                        // A transaction number of 0 is a plain stream telegram and must not
                        // acknowledge a pending command. Only the trigger-response transactions
                        // set _ack.
                        if (lxs._trsnum != 0x0000 ) // overwritten status response
                        {
                            _ack = true;
                            // Stream mode is correct
                        }
                        if (_raw_cmd) { _raw_data = lxs; _raw_cmd = false; }
                    }

                    if (_dataHandler != null)
                        _dataHandler.Invoke(this, new LxS_EventArgs(lxs));
                }
                // exec
                else
                    if (lxs._trsnum == 0x1101) // request 
                    {
                        // _u16Resp holds the command that executeCommand awaits.
                        if (_u16Resp == lxs._trsnum) // and response
                        {
                            _ack = true;
                            _resp = (LxS_Cmd)lxs._cmdnum;
                            _rets = lxs._sdata;
                        }
                    }
                    else
                        if ((int)_resp == lxs._trsnum) // request and response
                        {

                            _ack = true;
                            _resp = (LxS_Cmd)lxs._cmdnum;
                            _rets = lxs._sdata;
                            if (_raw_cmd) { _raw_data = lxs; _raw_cmd = false; }
                        }
            }
        } // end parsePacket
        #endregion

    } // end LxS_Device

    /// <summary>
    /// Object for RAW response receiving.
    /// </summary>
    public class LxS_RawData
    {
        internal LxS_RawData() { }

        internal ushort _cmdnum;
        internal ushort _pkgnum;
        internal ushort _trsnum;
        internal ushort _status;
        internal uint _encnum;
        internal ushort _scnnum;
        internal ushort _dtypes;
        internal ushort _dbytes;
        internal ushort[] _sdata;

        /// <summary>
        /// Command number
        /// </summary>
        public ushort CmdNum
        {
            get { return _cmdnum; }
        }

        /// <summary>
        /// Package number
        /// </summary>
        public ushort PkgNum
        {
            get { return _pkgnum; }
        }

        /// <summary>
        /// Transmission number
        /// </summary>
        public ushort TrsNum
        {
            get { return _trsnum; }
        }

        /// <summary>
        /// Status
        /// </summary>
        public ushort Status
        {
            get { return _status; }
        }

        /// <summary>
        /// Encoder number
        /// </summary>
        public uint EncNum
        {
            get { return _encnum; }
        }

        /// <summary>
        /// Scan number
        /// </summary>
        public ushort ScnNum
        {
            get { return _scnnum; }
        }

        /// <summary>
        /// Datagram Types
        /// </summary>
        public ushort DTypes
        {
            get { return _dtypes; }
        }

        /// <summary>
        /// Size of data (bytes)
        /// </summary>
        public ushort DBytes
        {
            get { return _dbytes; }
        }

        /// <summary>
        /// Data of response
        /// </summary>
        public ushort[] SData
        {
            get { return _sdata; }
        }
    } // end LxS_RawData
}
