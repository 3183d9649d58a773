using System;
using System.Linq;

namespace LxS_Library
{
	/// <summary>
	/// Class that represents the LRS specific data available in each EXECUTE_PROCESS command response telegram (= DATA_FIELD)
	/// </summary>
	public class LRS_Adapter
	{
		/// <summary>
		/// Set only by the public constructor, so every getter can index up to word 24 without a
		/// length check.
		/// </summary>
		LxS_EventArgs _data = null;

		/// <summary>
		/// number of scans since system startup
		/// </summary>
		public ushort ScanNumber
		{
			get { return _data.ScanNumber; }
		}

		/// <summary>
		/// not used by LRS
		/// </summary>
		public UInt32 EncoderValue
		{
			get { return _data.EncoderValue; }
		}

		/// <summary>
		/// inspection task used to produce available data
		/// </summary>
		public ushort InspectionTask
		{
			// The low 4 bits give 0-15, the same range as the 16 task slots.
			get { return (ushort)(_data.Data[0] & 0x000F); }
		}

		/// <summary>
		/// logical combination of task results
		/// </summary>
		public ushort Results
		{
			get { return _data.Data[1]; }
		}

		/// <summary>
		/// measured contour values aka hits
		/// </summary>
		public ushort[] Hits
		{
			// Words 2-17 hold one hit each in their low 9 bits (0-511). A new array is built on
			// every read.
			get { ushort[] hits = new ushort[16];
					for (int i = 0; i < 16; i++)
						hits[i] = (ushort)(_data.Data[i + 2] & 0x1FF);
					return hits;
				}
		}

		/// <summary>
		/// information from logical combinations
		/// </summary>
		public ushort LogicalAnalysis
		{
			get { return _data.Data[18]; }
		}

		/// <summary>
		/// LRS output pattern 
		/// </summary>
		public ushort Outputs
		{
			// Only the low 4 bits carry output states.
			get { return (ushort)(_data.Data[19] & 0xF); }
		}

		/// <summary>
		/// logical depth of LRS 
		/// </summary>
		public ushort[] LogicalDepth
		{
			// Words 20-23, low byte of each.
			get { ushort[] l_depth = new ushort[4];
					for (int i = 0; i < 4; i++)
						l_depth[i] = (ushort)(_data.Data[20 + i] & 0xFF);
					return l_depth;
				}
		}

		/// <summary>
		/// input pattern at the time of the DATA_FIELD
		/// </summary>
		public ushort Inputs
		{
			// Only the low 3 bits carry input states.
			get { return (ushort)(_data.Data[24] & 0x0007); }
		}

		private LRS_Adapter() { }
		/// <summary>
		/// Accepts only a DATA_FIELD telegram with exactly 53 data words; anything else throws. The
		/// getters read the stored event args on every call.
		/// </summary>
		public LRS_Adapter(LxS_EventArgs datafield)
		{
			bool ok = false;
			_data = null;
			if ((datafield != null) &&
				(datafield.Command == LxS_Cmd.DATA_FIELD) &&
				(datafield.Data != null) && 
				(datafield.Data.Length == 53))
			{
				_data = datafield;
				// Set when all checks pass.
				ok = true;
			}
			if (!ok)
				throw new Exception("LRS Adapter: Bad DataField");
		}
	}
}
