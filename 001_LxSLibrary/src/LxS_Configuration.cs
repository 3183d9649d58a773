/*
 * Holds one device's parameter sets (general, calibration, menu, temperature and sixteen task
 * sets) and moves them between the device model and an XML file. Reading makes one pass over the
 * XML nodes. An AdditionalInfos element is checked against Device, a ParameterSet element picks
 * which existing set receives values, and a Parameter element looks one up by identifier. Each
 * value element adds one or two 16-bit words, and SetField stores them once the next Parameter or
 * the end of file arrives. Reading only fills parameters that already exist in the sets. Writing
 * emits a header and then each non-null set's getXml text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace LxS_Library
{
	/// <summary>
	/// Class that represents a configuration aka a collection of parameter sets
	/// </summary>
	public class LxS_Configuration
	{
		/// <summary>
		/// Type of the device, this Configuration was created for
		/// </summary>
		public LxS_Type Device;

		/// <summary>
		/// General Paramter-Set aka device specific configuration data
		/// </summary>
		public LxS_ParameterSet General;

		/// <summary>
		/// Paramter-Set for calibration
		/// </summary>
		public LxS_ParameterSet Calibration;

		/// <summary>
		/// Paramter-Set menu
		/// </summary>
		public LxS_ParameterSet Menu;

		/// <summary>
		/// Paramter-Set temperature settings
		/// </summary>
		public LxS_ParameterSet Temp;

		/// <summary>
		/// Array of all parameter-sets of all inspection-tasks
		/// </summary>
		public LxS_ParameterSet[] Tasks = new LxS_ParameterSet[16];

		/// <summary>
		/// creates an empty configuration
		/// </summary>
		internal static LxS_Configuration CreateConfiguration()
		{
			return new LxS_Configuration();
		}
		private LxS_Configuration() { }

		public void ReadConfigurationFromXml(string file)
		{
			// These three carry state across loop passes: write is true while data holds words for
			// param that SetField has not yet received.
			LxS_ParameterSet set = null;
			LxS_Parameter param = null;
			bool write = false;
			
			List<ushort> data = new List<ushort>();

			string type = "Unknown";
			using XmlTextReader reader = new XmlTextReader(file);
			reader.XmlResolver = null;
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						switch (reader.Name)
						{
							case "Root":
								break;
							case "Configuration":
								break;
							case "AdditionalInfos":
								if (reader.AttributeCount > 0)
								{
									string sensorType = reader.GetAttribute("sensorType");

									// Only the first three letters are compared, so any model of
									// the same family passes. For example, sensorType "LPS"
									// matches LPS_36_EN, whose enum name starts "LPS". The name
									// that the writer gives the device, such as "LxS", passes too.
									String deviceType = Device.ToString().Trim();
									if (sensorType.Substring(0, 3) != deviceType.Substring(0, 3) && sensorType != ConvertDeviceTypeToSensorTypeName(Device))
										throw (new Exception("Current Device (" + deviceType + ") not support this XML-File (" + sensorType.Trim() + ")"));
								}
								break;
							case "ParameterSet":
								// Ids 0–15 pick a task set, 16 General, 17 Calibration and 18
								// Menu. Id 19 and any other id leave set null, so the parameters
								// under that element are skipped.
								int index = int.Parse(reader.GetAttribute("id"));
								int strucType = int.Parse(reader.GetAttribute("structType"));
								set = null;
								if (index >= 0 && index <= 15)
									set = Tasks[index];
								else if (index == 16)
									set = this.General;
								else if (index == 17)
									set = this.Calibration;
								else if (index == 18)
									set = this.Menu;
								else if (index == 19)
                                    set = null;
									
								break;
							case "Parameter":
								// The previous parameter's words are stored only here, when the
								// next Parameter element starts.
								if (write)
								{
									param.SetField(data.ToArray());
									write = false;
								}
								type = reader.GetAttribute("datatype");
								ushort id = ushort.Parse(reader.GetAttribute("identifier"));
								if (set != null)
								{
									param = set.GetParameterByID(id);
									// Each parameter gets a fresh list, so words never carry over
									// from one parameter to the next.
									data = new List<ushort>();
								}
								else
									param = null;
								break;
							case "value":
								if (param != null)
								{
									write = true;
									// This reads the value's text and leaves the reader on its
									// end tag, so the loop's next Read reaches the next value.
									String val = reader.ReadString();
									ushort cval = 0;
									uint tmp = 0;
									uint ui = 0;
									uint ui_2 = 0;
									int si = 0;
									switch (type)
									{
										case "1":
										case "UINT08":
											cval = byte.Parse(val);
											break;
										case "2":
										case "UINT16":
											cval = ushort.Parse(val);
											break;
										case "3":
										case "UINT32":
											// A 32-bit value becomes two words, high word first.
											// For example, 70000 (0x11170) adds 0x0001 and then
											// 0x1170.
											tmp = uint.Parse(val);
											ui = tmp >> 16;
											cval = (ushort)ui;
											data.Add(cval);
											ui_2 = tmp & 0xFFFF;
											cval = (ushort)ui_2;
											break;
										case "4":
										case "SINT08":
											// Negative values keep their two's complement bits.
											// For example, SINT08 "-1" becomes 0xFFFF, and SINT16
											// "-2" becomes 0xFFFE.
											cval = (ushort)sbyte.Parse(val);
											break;
										case "5":
										case "SINT16":
											cval = (ushort)short.Parse(val);
											break;
										case "6":
										case "SINT32":
											// A signed 32-bit value splits like UINT32. For
											// example, -1 gives 0xFFFF and then 0xFFFF.
											si = int.Parse(val);
											tmp = (uint)si;
											ui = tmp >> 16;
											cval = (ushort)ui;
											data.Add(cval);
											ui_2 = tmp & 0xFFFF;
											cval = (ushort)ui_2;
											break;
										case "7":
										case "CHAR":
											// Only the first character's UTF-16 code is kept, so
											// text takes one value element per character. An empty
											// element gives 0.
											if (val.Length > 0)
												cval = val.ToCharArray()[0];
											else
												cval = 0;
											break;
										// An unrecognised datatype still adds a 0 word, so the
										// word count stays the same.
										default:
											cval = 0;
											break;
									}
									// Every value ends by adding one word here. The 32-bit cases
									// have already added their high word above.
									data.Add(cval);
								}
								break;
						}
						break;
				}
			}
			// The last parameter has no following Parameter element to trigger its store, so it is
			// stored here.
			if(write)
				param.SetField(data.ToArray());
		}

        public void WriteConfigurationToXml(string file)
		{
			// StreamWriter replaces any existing file and writes UTF-8 by default, which matches
			// the declaration on the next line.
			StreamWriter writer = new StreamWriter(file);
			writer.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			writer.WriteLine("<!-- Generated by LxS_Library -->");
			writer.WriteLine("<Root>\n\t<Configuration type=\"user\" fileVersion=\"2.10\">");

			// Additional Informations
			writer.WriteLine("	<AdditionalInfos lastModification=\"" + DateTime.Now.ToString()
										  + "\" sensorSubType=\"" + ConvertDeviceTypeToSensorSubTypeName(Device)
										  + "\" sensorType=\"" + ConvertDeviceTypeToSensorTypeName(Device) + "\" swVersion=\"2.00\" />");

			string str = "";

			// Sets are written in a fixed order, General, Calibration, Menu and Temp, then tasks 0
			// to 15. Any null set is left out.
			if (General != null)
			{
				str = General.getXml();
				writer.WriteLine(str);
			}
			if (Calibration != null)
			{
				str = Calibration.getXml();
				writer.WriteLine(str);
			}
			if (Menu != null)
			{
				str = Menu.getXml();
				writer.WriteLine(str);
			}
			if (Temp != null)
			{
				str = Temp.getXml();
				writer.WriteLine(str);
			}

			if (Tasks != null)
				foreach (LxS_ParameterSet item in Tasks)
					if (item != null)
					{
						str = item.getXml();
						writer.WriteLine(str);
					}

			writer.WriteLine("</Configuration>\n</Root>");
			writer.Flush();
			writer.Close();

		}

		/// <summary>
		/// Gives the name written to sensorSubType. LPS_36_30 shares "LPS 36" and LRS_36_6_10
		/// shares "LRS 36/6", so that attribute does not tell them apart. LES_36_VC6 is not listed
		/// and gives "Unknown".
		/// </summary>
		internal String ConvertDeviceTypeToSensorSubTypeName(LxS_Type device)
		{
			switch(device)
			{
				case LxS_Type.GENERAL:
					return "LxS";
				case LxS_Type.LES_36_VC:
					return "LES 36/VC";
                case LxS_Type.LES_36_PB:
					return "LES 36/PB";
				case LxS_Type.LES_36_EN_PB:
					return "LES 36/EN-PB";
				case LxS_Type.LES_36_HI_VC6:
					return "LES 36HI/VC6";
                case LxS_Type.LPS_36_EN:
					return "LPS 36/EN";
					case LxS_Type.LPS_36:
					return "LPS 36";
					case LxS_Type.LPS_36_30:
					return "LPS 36";
					case LxS_Type.LPS_36_HI_EN:
					return "LPS 36HI/EN";
					case LxS_Type.LES_36_HI_PB:
					return "LES 36HI/PB";
					
					 case LxS_Type.LPS_36_HI:
					return "LPS 36HI";
					
					 case LxS_Type.LRS_36_6:
					return "LRS 36/6";
					
					 case LxS_Type.LRS_36_PB:
					return "LRS 36/PB";
					
					 case LxS_Type.LRS_36_EN_PB:
					return "LRS 36/EN-PB";
					 case LxS_Type.LRS_36_6_10:
					return "LRS 36/6";
				default:
					return "Unknown";
			}
		}

		/// <summary>
		/// Gives the family name written to sensorType, which reading also accepts as an exact
		/// match. For example, with Device GENERAL the prefixes "LxS" and "GEN" differ, but the
		/// file's "LxS" equals this method's result, so the file is accepted.
		/// </summary>
		internal String ConvertDeviceTypeToSensorTypeName(LxS_Type device)
		{
			switch(device)
			{
				case LxS_Type.GENERAL:
					return "LxS";
				case LxS_Type.LES_36_VC:
				case LxS_Type.LES_36_PB:
				case LxS_Type.LES_36_EN_PB:
				case LxS_Type.LES_36_HI_VC6:
				case LxS_Type.LES_36_HI_PB:
					return "LES";
				case LxS_Type.LPS_36_EN:
				case LxS_Type.LPS_36:
				case LxS_Type.LPS_36_30:
				case LxS_Type.LPS_36_HI_EN:
				case LxS_Type.LPS_36_HI:
					return "LPS";
				case LxS_Type.LRS_36_6:
				case LxS_Type.LRS_36_PB:
				case LxS_Type.LRS_36_EN_PB:
				case LxS_Type.LRS_36_6_10:
					return "LRS";
				default:
					return "Unknown";
			}
		}
	}
}
