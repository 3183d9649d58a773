/*
 * Wraps a data-field event and exposes its words as named, bit-masked results. The constructor
 * accepts only a DATA_FIELD event whose Data holds 74 or 75 words, and each property then reads
 * fixed word positions from that array on every access. EAWs passes the whole array to LES_EAW,
 * which picks out its own window's words and bits by index.
 */
using System;

namespace LxS_Library
{
    public class LES_Adapter
    {
        private LxS_EventArgs _data;

        public ushort ScanNumber { get { return (_data.ScanNumber); } }
        public uint EncoderValue { get { return (_data.EncoderValue); } }
        public ushort InspectionTask { get { return ((ushort)(_data.Data[0] & 0x000F)); } }
        public ushort Results { get { return ((ushort)(_data.Data[1] & 0x00FF)); } }

        public ushort[] Hits
        {
            get
            {
                // Words 2 to 9, each cut to its low nine bits, so every entry lies between 0 and
                // 511; a new array is built on each read.
                ushort[] res = new ushort[8];
                for (int i = 0; i < 8; i++)
                {
                    res[i] = (ushort)(_data.Data[2 + i] & 0x01FF);
                }
                return (res);
            }
        }
        public ushort[] LogicalResults
        {
            get
            {
                ushort[] res = new ushort[4];
                for (int i = 0; i < 4; i++)
                {
                    // Words 10 to 13, low four bits each; LES_EAW reads bit n of these same words
                    // as window n's flags.
                    res[i] = (ushort)(_data.Data[10 + i] & 0x000F);
                }
                return (res);
            }
        }
        public LES_EAW[] EAWs
        {
            get
            {
                System.Collections.Generic.List<LES_EAW> res = new System.Collections.Generic.List<LES_EAW>();
                for (int i = 0; i < 4; i++)
                {
                    // Window numbers 0 to 3; window 3 reads words up to index 45, well inside the
                    // 74 words the constructor demands.
                    res.Add(new LES_EAW(i, _data.Data));
                }
                return (res.ToArray());
            }
        }

        private LES_Adapter() { }

        public LES_Adapter(LxS_EventArgs datafield)
        {
            bool ok = false;
            this._data = null;
            if (datafield != null
                && datafield.Command == LxS_Cmd.DATA_FIELD
                && datafield.Data != null)
            {
                // Any other length throws, which also guards the fixed indexes the properties and
                // LES_EAW use.
                if (datafield.Data.Length == 74 ||
                    datafield.Data.Length == 75)
                {
                    this._data = datafield;
                    ok = true;
                }
            }
            if (!ok)
            {
                throw (new Exception("LES Adapter: Bad DataField"));
            }
        }
    }
}
