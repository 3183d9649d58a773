/*
 * Carries one event from the library: either a decoded raw record with command, scan number,
 * encoder value and data words, or an error text under ERROR_MESSAGE. For an error event Data
 * stays null and ScanNumber and EncoderValue stay zero; for a raw record Message stays null.
 */
using System;

namespace LxS_Library
{
    public class LxS_EventArgs :EventArgs
    {
        private LxS_Cmd _cmd;
        private ushort _scan;
        private uint _enc;
        private ushort[] _data;
        private string _msg;

        public LxS_Cmd Command { get { return (this._cmd); } }
        public ushort ScanNumber { get { return (this._scan); } }
        public uint EncoderValue { get { return (this._enc); } }
        public ushort[] Data { get { return (this._data); } }
        public string Message { get { return (this._msg); } }

        internal LxS_EventArgs(LxS_RawData raw)
        {
            this._cmd = (LxS_Cmd)raw._cmdnum;
            this._scan = raw._scnnum;
            this._enc = raw._encnum;
            this._data = raw._sdata;            
        }
        internal LxS_EventArgs(string msg)
        {
            this._cmd = LxS_Cmd.ERROR_MESSAGE;
            this._msg = msg;
        }
    }
}
