/*
 * Holds the parameters of one data field, keyed by identifier. A structure array of eight-word
 * records, ended by a zero identifier or the end of the array, describes each parameter in order.
 * Construction creates each parameter and fills it from a flat data array, and getParameterField
 * walks a structure the same way to pack the values back into bytes. The copy constructor
 * duplicates every parameter, and getXml renders the set as XML.
 */
using System;

namespace LxS_Library
{
    /// <summary>
    /// LxS class to store data of one IXL message
    /// </summary>
    public class LxS_ParameterSet
    {
        /// <summary>
        /// Data field id of the message
        /// </summary>
        internal int _id;

        /// <summary>
        /// Datafield structure of the message
        /// </summary>
        private int _stype;

        /// <summary>
        /// Dictionary of the single parameters
        /// </summary>
        private System.Collections.Generic.Dictionary<ushort, LxS_Parameter> _set;

        /// <summary>
        /// Creates a new data field
        /// </summary>
        /// <param name="id">data field id</param>
		/// <param name="struct_type">structure type of the data field</param>
        /// <returns>data field object</returns>
        internal static LxS_ParameterSet CreateParameterSet(int id, int struct_type, ushort[] structure, ushort[] data)
        {
            return new LxS_ParameterSet(id, struct_type, structure, data);
        }

        internal static LxS_ParameterSet CreateParameterSet(LxS_ParameterSet copy)
        {
            return new LxS_ParameterSet(copy);
        }

        /// <summary>
        /// Default Constructor (not useable)
        /// </summary>
        private LxS_ParameterSet() { }

        /// <summary>
        /// Constructor
        /// </summary>
        private LxS_ParameterSet(int id, int struct_type, ushort[] structure, ushort[] data)
        {
            this._id = id;
            this._stype = struct_type;
            // With an empty structure _set stays null, which the lookup methods and getXml treat
            // as an empty set.
            if (structure.Length > 0)
            {
                _set = new System.Collections.Generic.Dictionary<ushort, LxS_Parameter>();
                int i = 0;
                int j = 0;
                // Each record is identifier, datatype, count, minimum high and low word, maximum
                // high and low word, fields; a zero identifier ends the list early.
                for (; structure.Length > i && structure[i] != 0; i += 8)
                {
                    LxS_Parameter p = LxS_Parameter.CreateParameter(
                        structure[i + 1],//datatype
                        structure[i],//identifier
                        structure[i + 2],//count
                        ((Convert.ToUInt32(structure[i + 3])) << 16) + structure[i + 4],//min
                        ((Convert.ToUInt32(structure[i + 5])) << 16) + structure[i + 6],//max
                        structure[i + 7]);//fields
                    // A repeated identifier makes Dictionary.Add throw ArgumentException.
                    _set.Add(structure[i], p);//identifier

                    System.Collections.Generic.List<ushort> dat = new System.Collections.Generic.List<ushort>();
                    for (ushort d = 0; d < structure[i + 2]; d++)
                    {
                        // j is where this parameter's values begin in data: with counts 2 and 1,
                        // the first parameter takes data[0] and data[1], the second data[2].
                        dat.Add(data[j + d]);
                    }

                    // SetField checks each value against the record's bounds, so out-of-range data
                    // or a count of zero throws and ends construction.
                    p.SetField(dat.ToArray());
                    j += structure[i + 2];
                }
            }
        }

        private LxS_ParameterSet(LxS_ParameterSet copy)
        {
            this._id = copy._id;
            this._stype = copy._stype;
            if (copy._set != null)
            {
                _set = new System.Collections.Generic.Dictionary<ushort, LxS_Parameter>();
                foreach (System.Collections.Generic.KeyValuePair<ushort, LxS_Parameter> pair in copy._set)
                {
                    // Each parameter is copied, so the copy and the source can change
                    // independently.
                    LxS_Parameter p = LxS_Parameter.CreateParameter(pair.Value);
                    _set.Add(pair.Key, p);
                }
            }
        }

        public LxS_Parameter GetParameterByName(LxS_ParamName name)
        {
            ushort id = (ushort)name;
            if (_set != null && _set.ContainsKey(id))
            {
                // Returns the stored parameter itself, so SetField on it changes this set.
                return _set[id];
            }
            else
            {
                return (null);
            }
        }

        public LxS_Parameter GetParameterByID(ushort id)
        {
            if (_set != null && _set.ContainsKey(id))
            {
                return _set[id];
            }
            else
            {
                return (null);
            }
        }

        /// <summary>
        /// Returns the complete data field
        /// </summary>
        /// <param name="structure">Datafield structure</param>
        /// <returns>Data field</returns>
        internal byte[] getParameterField(ushort[] structure)
        {
            byte[] res = null;
            System.Collections.Generic.List<byte> tmp = new System.Collections.Generic.List<byte>();

            if (this._set != null && structure.Length > 0)
            {
                // Four header bytes: the low 16 bits of the id, low byte first, then 1 and 0; an
                // id of 0x0102 gives 02 01 01 00.
                tmp.Add((byte)(_id & 0xFF));
                tmp.Add((byte)((_id & 0xFF00) >> 8));
                tmp.Add((byte)(1));
                tmp.Add((byte)(0));

                int i = 0;
                for (; structure.Length > i && structure[i] != 0; i += 8)
                {
                    // Values follow structure order, not dictionary order; an identifier missing
                    // from the set makes the indexer throw KeyNotFoundException.
                    LxS_Parameter p = _set[structure[i]];
                    if (p != null)//identifiert
                    {
                        ushort[] dat = p.GetField();
                        if (dat != null)
                        {
                            foreach (ushort s in dat)
                            {
                                // Each word goes low byte first: 0x1234 becomes 34 12.
                                tmp.Add((byte)(s & 0xFF));
                                tmp.Add((byte)((s & 0xFF00) >> 8));
                            }
                        }
                        else
                        {
                            // A parameter with a count of zero has no values to write.
                            throw (new Exception("Parameter Field is Empty"));
                        }
                    }
                    else
                    {
                        throw (new Exception("Configuration corrupted"));
                    }
                }
            }
            // With no parameters or an empty structure the result is an empty array, not null.
            res = tmp.ToArray();
            return (res);
        }

        internal string getXml()
        {
            string str = "\t<ParameterSet id=\"" + _id.ToString() + "\" structType=\"" + _stype.ToString() + "\">\n";
            // Parameters follow the dictionary's enumeration order, and the closing tag has no
            // trailing newline.
            if (_set != null)
                foreach (ushort key in _set.Keys)
                {
                    str += _set[key].getXml();
                }
            str = str + "\t</ParameterSet>";
            return (str);
        }
    }
}
