using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;

namespace LxS_Library
{
	// Delegate Types for Instances
	public delegate void LxS_Event(object sender, LxS_EventArgs e);
	
	/// <summary>
	/// Available command codes
	/// </summary>
	public enum LxS_Cmd
	{
		/// <summary>no operation</summary>
		NOP = 0,
		/// <summary>Set laser gate on/off</summary>
		SET_LASER_GATE = 1,
		/// <summary>Execute single measurement</summary>
		TRIGGER_SINGLE_MEASUREMENT = 3,
		/// <summary>
		/// The requests listed here use odd codes, and each matching ACK is the next even code.
		/// </summary>
		GET_X_COORDINATES = 0x11,
		ACK_X_COORDINATES = 0x12,
		GET_Z_COORDINATES = 0x13,
		ACK_Z_COORDINATES = 0x14,
		GET_LASER_LINE_POS = 0x15,
		ACK_LASER_LINE_POS = 0x16,
		/// <summary>Set Encoder Value, 4 Params as UINT16, HIGHWORD first, LOWWORD second</summary>
		SET_ENCODER_VALUE = 0x29,
		/// <summary>Get supported Parameters</summary>
		GET_SUPPORTED_PARAMETERS = 0x43,
		/// <summary>Request Parameter-Set, 1 Param as Specifier: INPUT = Task:0-15, 16=General, 17=Calibration, 18=Menu, 19=Temp</summary>
		GET_PARAMETER_SET = 0x45,
		/// <summary> Set Parameter-Set, n Params with Specifier</summary>
		SET_PARAMETER_SET = 0x47,
		GET_INSPECTION_TASK = 0x49,
		SET_INSPECTION_TASK = 0x4b,
		/// <summary>Set configuration back to factory defaults</summary>
		SET_DEFAULT_CONFIGURATION = 0x4D,
		SET_PARAMETER_BY_ID = 0x4F,
		GET_PARAMETER_BY_ID = 0x51,
		SET_SCAN_NUMBER = 0x53,
		GET_STATUS_TELEGRAM = 0x55,
		/// <summary>Set User-Menu-Watch-List Parameter, 1 Param ID, then ValuesSet</summary>
		SET_USER_PARAMETER = 0x59,
		/// <summary>Request User-Menu-Watch-List Parameter, 1 Param ID</summary>
		GET_USER_PARAMETER = 0x5B,
		/// <summary>Get Coordinate Data (not used by LES)</summary>
		GET_ZX_COORDINATES = 0x5F,
		GET_ERROR_TEXT = 0x61,
		/// <summary>Request User-Access-Level</summary>
		GET_USER_ACCESS_LEVEL = 0x63,
		/// <summary>only for LRS: Set one sub-task of the currently configurated tasks with params: ID, Number, Name</summary>
		SET_SINGLE_INSPECTION_TASK_PARAMETER = 0x6D,
		/// <summary>only for LRS: get one sub-task of the currenlty configurated tasks with param: ID</summary>
		GET_SINGLE_INSPECTION_TASK_PARAMETER = 0x6F,
		/// <summary>only for LRS: Answer to Get SINGLE INSPECTION TASK-subtask-query</summary>
		GET_SINGLE_PARAMETER_RESPONSE = 0x70,
		/// <summary>Start scanning, the engine calculates a new laserline-intervall which is then set detected subject</summary>
		EXECUTE_AREA_SCAN_BASIC_TEACH = 0x71,
		/// <summary>not used yet - measure with specified width via traverse_length parameter </summary>
		EXECUTE_TRACK_SCAN_TEACH = 0x73,
		/// <summary>not used yet - measure with specified width via traverse_length parameterparameter and outside limits via teach_offset parameter</summary>
		EXECUTE_AREA_SCAN_ADVAN_TEACH = 0x75,
    	/// <summary>Set User-Access-Level</summary>
		SET_USER_ACCESS_LEVEL = 0x0101,
		/// <summary>
		/// From here on the codes are 16-bit values outside the single-byte range used by the
		/// commands above.
		/// </summary>
		ENTER_COMMAND_MODE = 0x3132,
		EXIT_COMMAND_MODE = 0x3133,
		ACK_SUCCESS = 0x4141,
		ACK_FAILURE = 0x414E,
		CONNECT_TO_SENSOR = 0x434E,
		DISCONNECT_FROM_SENSOR = 0x4443,
		ETHERNET_ACTIVATION = 0x4541,
		ETHERNET_TRIGGER = 0x4554,
		DATA_FIELD = 0x5354,
		X_COORDINATES = 0x5858,
		XZ_HIGH_DATA = 0x585A,
		Z_COORDINATES = 0x5A5A,
		ERROR_MESSAGE = 0xFFFF
	}

	/// <summary>
	/// Available DataTypes
	/// </summary>
	public enum LxS_Datatype
	{
		//identifiers of the parameter specific data types
		INVALID = 0,
		/// <summary>
		/// These numbers are the codes accepted as datatype "1"-"7" when a configuration is read
		/// from XML.
		/// </summary>
		UINT08 = 1,
		UINT16 = 2,
		UINT32 = 3,
		SINT08 = 4,
		SINT16 = 5,
		SINT32 = 6,
		CHAR = 7,
		ERROR = 0xFFFF
	}

	/// <summary>
	/// Available sensor operation modes, first bit
	/// </summary>
	public enum LxS_Mode
	{
		/// <summary>Invalid</summary>
		INVALID = 0x00,	
		/// <summary>Measure</summary>
		MEASURE = 0x10,	
		/// <summary>Menu</summary>	
		MENU = 0x20,		
		/// <summary>Command</summary>
		COMMAND = 0x40,	
		/// <summary>Error</summary>
		ERROR = 0x80		
	}

	/// <summary>
	/// Available device types aka. product-numbers
	/// </summary>
	public enum LxS_Type
	{
		/// <summary>
		/// GENERAL is the only value that is not a product number. Its name is "LxS" in the XML
		/// name lookups.
		/// </summary>
		GENERAL = 0x0,
		LPS_36_EN = 50111324,
		LPS_36 = 50111325,
		LES_36_VC = 50111326,
		LES_36_PB = 50111327,
		LES_36_EN_PB = 50111328,
		LES_36_HI_VC6 = 50111329,
		LRS_36_6 = 50111330,
		LES_36_HI_PB = 50111331,
		LRS_36_PB = 50111332,
		LPS_36_HI_EN = 50111334,
		LPS_36_HI = 50111335,
		LRS_36_EN_PB = 50114007,
		LPS_36_30 = 50114750,
		LRS_36_6_10 = 50115418,
		/// <summary>
		/// Not handled by either name lookup in LxS_Configuration, so it is written to XML as
		/// "Unknown".
		/// </summary>
		LES_36_VC6 = 50111333
	}

	/// <summary>
	/// Paramenter names
	/// </summary>
	public enum LxS_ParamName
	{
		/// <summary>
		/// Parameter identifiers as used with the BY_ID and single-parameter calls.
		/// </summary>
		INSP_TASK_NUM = 3000, // Select Inspection Task
		INSP_TASK_NAME = 3001, // Inspection Task Name
		OPERATION_MODE = 3002, // Operation Mode
		ACTIVATION_MODE = 3003, // Activation Mode
		CASCADE_MODE = 3004, // Cascade Mode
		EXPOSURE_MODE = 3005, // Exposure mode selection
		EXPOSURE_VALUE_MAN_SETTING = 3006// Exposure time
	}


	
	/// <summary>
	/// LxS Interface
	/// </summary>
	/// 
	public interface LxS : IDisposable
	{
		/// <summary>
		/// Responds to LxS_Events or Error Event
		/// </summary>
		event LxS_Event DataHandler;

		/// <summary>
		/// IP-Address
		/// </summary>
		IPEndPoint DeviceIP{get; set;}

		/// <summary>
		/// TimeOut in ms
		/// </summary>
		UInt16 TimeOut {get; set;}

		/// <summary>
		/// Scan Number since Powerup
		/// </summary>
		UInt16 ScanNumber {get; set;}

		/// <summary>
		/// Currently not used
		/// </summary>
		UInt32 EncoderValue {get; set;}

		/// <summary>
		/// Connection status
		/// </summary>
		bool IsConnected {get;}

		/// <summary>
		/// Status-Word
		/// </summary>
		UInt16 Status { get;}

		/// <summary>
		/// Version Information
		/// </summary>
		string Version { get;}

		
		/// <summary>
		/// Sends specific command on ethernet
		/// </summary>
		/// <param name="cmd">type of the command</param>
		/// <param name="data">command related data block</param>
		/// <param name="allowedNACK_StateBit">specific state bit, makes a response NACK acceptable</param>
		/// <returns></returns>
		LxS_RawData ExecuteCommand(LxS_Cmd cmd, byte[] data);
		/// <summary>
		/// A NACK response is still accepted when it carries the given state bit.
		/// </summary>
		LxS_RawData ExecuteCommand(LxS_Cmd cmd, byte[] data, UInt16 allowedNACK_StateBit);

		/// <summary>
		/// Connects to sensor
		/// </summary>
		/// <returns>success</returns>
		bool Connect();
		/// <summary>
		/// A call with no arguments binds to the parameterless Connect(), not to this one with its
		/// default.
		/// </summary>
		bool Connect(bool high = false);

		/// <summary>
		/// Disconnects from sensor
		/// </summary>
		/// <returns>success</returns>
		bool Disconnect();

		/// <summary>
		/// Queries the current state
		/// </summary>
		/// <returns></returns>
		UInt16 GetStatus();

		/// <summary>
		/// Set the Activation Mode
		/// </summary>
		/// <param name="state">Laser On/Off</param>
		/// <returns>success</returns>
		bool SetActivation(bool state);

		/// <summary>
		/// Get the Activation Mode
		/// </summary>
		/// <returns>State</returns>
		bool GetActivation();

		/// <summary>
		/// not supported by LES, switch controller on/off
		/// </summary>
		/// <param name="state">On/Off</param>
		/// <returns>success</returns>
		bool SetLaserGate(bool state);

		/// <summary>
		/// Set the sensor operation mode
		/// </summary>
		/// <param name="mode">operation mode</param>
		/// <returns>success</returns>
		bool SetSensorMode(LxS_Mode mode);

		/// <summary>
		/// Get the sesnor operation mode
		/// </summary>
		/// <returns>operation mode</returns>
		LxS_Mode GetSensorMode();

		/// <summary>
		/// Get the current insprection task number
		/// </summary>
		/// <returns>inspection task</returns>
		UInt16 GetInspectionTask();

		/// <summary>
		/// Set the current insprection task number
		/// </summary>
		/// <param name="task">number of the task</param>
		/// <param name="permanent">store value permanent to EEPROM</param>
		/// <returns>success</returns>
		bool SetInspectionTask(UInt16 task, bool permanent);

		/// <summary>
		/// Query the connected LxS device type
		/// </summary>
		/// <returns>device type</returns>
		LxS_Type GetDeviceType();

		/// <summary>
		/// Query the current configuration
		/// </summary>
		/// <returns>LxS_Configuration or NULL</returns>
		LxS_Configuration GetDeviceConfiguration();

		/// <summary>
		/// Set a current configuration
		/// </summary>
		/// <returns>success</returns>
		bool SetDeviceConfiguration(LxS_Configuration config);

		/// <summary>
		/// Query parameter-sets of a task
		/// </summary>
		/// <param name="task">number of the task</param>
		/// <returns>LxS_ParameterSet or NULL</returns>
		LxS_ParameterSet GetTaskSettings(UInt16 task);

		/// <summary>
		/// Set parameter-sets of a task
		/// </summary>
		/// <param name="task">number of the task</param>
		/// <param name="setting">parameter-set of the task</param>
		/// <param name="permanent">store value permanent to EEPROM</param>
		/// <returns></returns>
		bool SetTaskSettings(UInt16 task, LxS_ParameterSet setting, bool permanent);

		/// <summary>
		/// Trigger a measurement on LxS device
		/// </summary>
		void EthernetTrigger();

		/// <summary>
		/// Set a single parameter of  single task
		/// </summary>
		/// <param name="param_id">parameter id</param>
		/// <param name="param_value">parameter data block</param>
		/// <param name="permanent">store value permanent to EEPROM</param>
		/// <returns>success</returns>
		bool SetSingleTaskParameter(UInt16 param_id, UInt16[] param_value, bool permanent);

		/// <summary>
		/// Set a single parameter of a single task
		/// </summary>
		/// <param name="param">parameter</param>
		/// <param name="permanent">store value permanent to EEPROM</param>
		/// <returns>sucess</returns>
		bool SetSingleTaskParameter(LxS_Parameter param, bool permanent);

		/// <summary>
		/// Query a single parameter of a single task
		/// </summary>
		/// <param name="param_id">number of the parameter</param>
		/// <returns>LxS_Parameter or NULL</returns>
		LxS_Parameter GetSingleTaskParameter(UInt16 param_id);

		/// <summary>
		/// Set a single parameter on the device
		/// </summary>
		/// <param name="param_id">parameter id</param>
		/// <param name="param_value">parameter data block</param>
		/// <param name="permanent">store value permanent to EEPROM</param>
		/// <returns>sucess</returns>
		bool SetSingleUserParameter(UInt16 param_id, UInt16[] param_value, bool permanent);

		/// <summary>
		/// Set a single paramenter on the device
		/// </summary>
		/// <param name="param">parameter</param>
		/// <param name="permanent">store value permanent to EEPROM</param>
		/// <returns>success</returns>
		bool SetSingleUserParameter(LxS_Parameter param, bool permanent);

		/// <summary>
		/// Query a single parameter from the device
		/// </summary>
		/// <param name="param_id">number of parameter</param>
		/// <returns>LxS_Parameter or NULL</returns>
		LxS_Parameter GetSingleUserParameter(UInt16 param_id);

		/// <summary>
		/// Get the error text specified by its number
		/// </summary>
		/// <param name="err_no">error number</param>
		/// <returns>error string or "UNKNOWN"</returns>
		String GetErrorText(UInt16 err_no);
	}
}
