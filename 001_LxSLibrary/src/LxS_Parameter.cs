/*
 * Holds one typed parameter: identifier, datatype, a count of 16-bit value words, 32-bit minimum
 * and maximum bounds, and the values themselves. A parameter is built from a raw word record, from
 * separate header values with all values zero, or as a copy of another. SetField checks new words
 * against the bounds in the way the datatype reads them and stores them, GetField returns them as
 * a fresh array, and getXml renders them as an XML element. The 32-bit types keep each value as
 * two words, high word first.
 */
using System;

namespace LxS_Library
{
    public class LxS_Parameter
    {
        private LxS_Datatype _datatype;
        private ushort _identifier;
        private ushort _count;
        private uint _min;
        private uint _max;
        private ushort _field;
        /// <summary>
        /// Boxed ushort values, one per word; null when the count is zero, which makes GetField
        /// return null and SetField throw.
        /// </summary>
        private System.Collections.ArrayList _value;

        public ushort ID { get { return (this._identifier); } }
        public LxS_Datatype DATATYPE { get { return (this._datatype); } }
        public ushort COUNT { get { return (this._count); } }
        public ushort FIELDS { get { return (this._field); } }
        public uint MINIMUM { get { return (this._min); } }
        public uint MAXIMUM { get { return (this._max); } }

        internal static LxS_Parameter CreateParameter(ushort[] raw_field)
        {
            LxS_Parameter param = null;
            // Only the eight header words are checked here; the constructor also reads count value
            // words after them and throws IndexOutOfRangeException if the array is shorter.
            if (raw_field != null && raw_field.Length >= 8)
            {
                param = new LxS_Parameter(raw_field);
            }
            return (param);
        }

        internal static LxS_Parameter CreateParameter(ushort datatype, ushort identifier, ushort count, uint min, uint max, ushort fields)
        {
            return (new LxS_Parameter((LxS_Datatype)datatype, identifier, count, min, max, fields));
        }

        internal static LxS_Parameter CreateParameter(LxS_Parameter copy)
        {
            return (new LxS_Parameter(copy));
        }

        /// <summary>
        /// Default Constructor (not useable)
        /// </summary>
        private LxS_Parameter() { }

        private LxS_Parameter(LxS_Datatype datatype, ushort identifier, ushort count, uint min, uint max, ushort fields)
        {
            this._identifier = identifier;
            this._datatype = datatype;
            this._count = count;
            this._min = min;
            this._max = max;
            this._field = fields;
            // Any fields value other than 1 is replaced by 1, so parameters built here always
            // report FIELDS as 1.
            if (this._field != 0x0001)
            {
                this._field = 0x0001;
            }
            if (this._count > 0)
            {
                System.Collections.Generic.List<ushort> init = new System.Collections.Generic.List<ushort>();
                for (int i = 0; i < count; i++)
                {
                    init.Add(0);
                }
                // The values start as count zero words; SetField later overwrites them in place
                // through the ArrayList indexer.
                this._value = System.Collections.ArrayList.Adapter(init);
            }
        }

        private LxS_Parameter(LxS_Parameter copy)
        {
            this._datatype = copy._datatype;
            this._identifier = copy._identifier;
            this._count = copy._count;
            this._min = copy._min;
            this._max = copy._max;
            this._field = copy._field;
            // The values are copied into a new list, so changing one parameter's values does not
            // change the other's.
            if (copy._value != null)
            {
                this._value = new System.Collections.ArrayList();

                foreach (object o in copy._value)
                {
                    ushort d = (ushort)o;
                    this._value.Add(d);
                }
            }
        }

        private LxS_Parameter(ushort[] raw_field)
        {
            // Record layout: identifier, datatype, count, minimum high and low word, maximum high
            // and low word, fields, then count value words.
            this._identifier = raw_field[0];
            this._datatype = (LxS_Datatype)raw_field[1];
            this._count = raw_field[2];
            // High word first: words 0x0001 and 0x86A0 give 0x000186A0, which is 100000.
            this._min = ((Convert.ToUInt32(raw_field[3])) << 16) + raw_field[4];
            this._max = ((Convert.ToUInt32(raw_field[5])) << 16) + raw_field[6];
            this._field = raw_field[7];
            if (this._field != 0x0001)
            {
                this._field = 0x0001;
            }

            if (this._count > 0)
            {
                System.Collections.Generic.List<ushort> init = new System.Collections.Generic.List<ushort>();
                for (int i = 0; i < this._count; i++)
                {
                    // Raw values are taken as given, without the range check SetField applies.
                    init.Add(raw_field[8 + i]);
                }
                this._value = System.Collections.ArrayList.Adapter(init);
            }
        }

        public ushort[] GetField()
        {
            ushort[] tmp = null;
            if (this._count > 0)
            {
                // A new array each call, so callers may change it without touching the stored
                // values.
                tmp = new ushort[this._count];
                for (int i = 0; i < this._count; i++)
                {
                    tmp[i] = (ushort)(this._value[i]);
                }
            }
            return (tmp);
        }

        public bool SetField(ushort[] field)
        {
            // The method either returns true or throws; result is never returned as false.
            bool result = true;
            if (this._count > 0)
            {
                // The new data must match the word count exactly. Values are written as each one
                // passes, so an exception on a later value leaves earlier ones already replaced.
                if (field.GetLength(0) == this._count)
                {
                    switch (_datatype)
                    {
                        case LxS_Datatype.UINT32:
                            // Words are taken in pairs, high word first, so count must be even or
                            // field[i + 1] runs past the end.
                            for (int i = 0; i < this._count; i = i + 2)
                            {
                                // The product is int arithmetic, which in an unchecked context
                                // wraps for high words of 0x8000 and above; the cast to uint
                                // restores the bits, so 0xFFFF, 0xFFFF gives 4294967295.
                                uint n = (uint)(field[i] * 65536 + field[i + 1]);
                                if ((n >= this._min)
                                 && (n <= this._max))
                                {
                                    this._value[i] = field[i];
                                    this._value[i + 1] = field[i + 1];
                                }
                                else
                                {
                                    result = false;
                                    throw (new Exception("value out of range"));
                                }
                            }
                            break;
                        case LxS_Datatype.SINT32:
                            for (int i = 0; i < this._count; i = i + 2)
                            {
                                // Same pairing, then the bits and both bounds are read as signed:
                                // 0xFFFF, 0xFFFF gives -1, and a stored minimum of 0xFFFFFF9C
                                // means -100.
                                uint n = (uint)(field[i] * 65536 + field[i + 1]);
                                int m = (int)n;
                                if ((m >= ((int)this._min))
                                    && (m <= ((int)this._max)))
                                {
                                    this._value[i] = field[i];
                                    this._value[i + 1] = field[i + 1];
                                }
                                else
                                {
                                    result = false;
                                    throw (new Exception("value out of range"));
                                }
                            }
                            break;
                        default:
                            // All other types hold one value per word and are checked one word at
                            // a time.
                            for (int i = 0; i < this._count; i++)
                            {
                                switch (_datatype)
                                {
                                    case LxS_Datatype.UINT08:
                                    case LxS_Datatype.UINT16:
                                    case LxS_Datatype.CHAR:
                                        // Only the low 16 bits of each bound are compared, so
                                        // UINT08 words are limited to eight bits only as far as
                                        // the maximum limits them.
                                        if ((field[i] >= ((ushort)this._min))
                                            && (field[i] <= ((ushort)this._max)))
                                        {
                                            this._value[i] = field[i];
                                        }
                                        else
                                        {
                                            result = false;
                                            throw (new Exception("value out of range"));
                                        }
                                        break;
                                    case LxS_Datatype.SINT08:
                                        // The low byte of the word and of each bound is read as
                                        // signed: a word of 0x00FF counts as -1.
                                        if ((((sbyte)field[i]) >= ((sbyte)this._min))
                                            && (((sbyte)field[i]) <= ((sbyte)this._max)))
                                        {
                                            this._value[i] = field[i];
                                        }
                                        else
                                        {
                                            result = false;
                                            throw (new Exception("value out of range"));
                                        }
                                        break;
                                    case LxS_Datatype.SINT16:
                                        // The word and the low 16 bits of each bound are read as
                                        // short: a word of 0xFFFF counts as -1.
                                        if ((((short)field[i]) >= ((short)this._min))
                                            && (((short)field[i]) <= ((short)this._max)))
                                        {
                                            this._value[i] = field[i];
                                        }
                                        else
                                        {
                                            result = false;
                                            throw (new Exception("value out of range"));
                                        }
                                        break;
                                    default:
                                        // Any other datatype is rejected at the first word, before
                                        // anything is stored.
                                        result = false;
                                        throw (new Exception("wrong data type"));
                                }
                            }
                            break;
                    }
                }
                else
                {
                    result = false;
                    throw (new Exception("number of data is not correct"));
                }
            }
            else
            {
                result = false;
                throw (new Exception("parameter has no values"));
            }
            return (result);
        }


        internal string getXml()
        {
            string str = "\t\t<Parameter datatype=\"" + _datatype.ToString() + "\" identifier=\"" + _identifier.ToString() + "\">\n";
            ushort[] dat = GetField();
            // even flips only for the 32-bit types, so other types write every word, while UINT32
            // and SINT32 write one element after each second word.
            bool even = true;
            UInt32 ui32 = 0;
            Int32 i32 = 0;
            // dat is null when count is zero, and the parameter then has no value elements.
            foreach (ushort d in dat ?? new ushort[0])
            {
                string tmp = "";
                switch (_datatype)
                {
                    case LxS_Datatype.UINT08:
                        // Only the low byte of the word is shown.
                        tmp = ((byte)d).ToString();
                        break;
                    case LxS_Datatype.UINT16:
                        tmp = (d).ToString();
                        break;
                    case LxS_Datatype.UINT32:
                        if (even)
                        {
                            // Words 0x0001 then 0x86A0 give 65536, then 100000, written as one
                            // value.
                            ui32 = (UInt32)(d * 0x10000);
                        }
                        else
                        {
                            ui32 = ui32 + d;
                            tmp = ui32.ToString();
                        }
                        even = !even;
                        break;
                    case LxS_Datatype.SINT08:
                        tmp = ((sbyte)d).ToString();
                        break;
                    case LxS_Datatype.SINT16:
                        tmp = ((short)d).ToString();
                        break;
                    case LxS_Datatype.SINT32:
                        if (even)
                        {
                            // In an unchecked context 0xFFFF times 0x10000 wraps to -65536, and
                            // adding a second word of 0xFFFF gives -1.
                            i32 = d * 0x10000;
                        }
                        else
                        {
                            i32 = i32 + d;
                            tmp = i32.ToString();
                        }
                        even = !even;
                        break;
                    case LxS_Datatype.CHAR:
                        // Control characters below 0x20 give an empty value element; &, < and >
                        // are escaped.
                        if (d > 0x1F)
                        {
                            tmp = System.Security.SecurityElement.Escape(((char)d).ToString());
                        }
                        break;
                    default:
                        tmp = (d).ToString();
                        break;
                }
                if (even)
                {
                    str += "\t\t\t<value>" + tmp + "</value>\n";
                }
            }
            str += "\t\t</Parameter>\n";
            return (str);
        }
    }
}
