// Stand-in for the LxS sensor: its parameter structures, parameter sets and error texts.
using System;
using System.Collections.Generic;
using LxS_Library;

namespace LxS_Stubs
{
    public partial class LxS_Sensor
    {
        // Structures by index: 0 tasks, 1 general, 2 calibration, 3 menu, 4 temperature. A row
        // is identifier, datatype, count, minimum, maximum.
        private static readonly ushort[][] STRUCTURES = new ushort[][]
        {
            Structure(3000, 2, 1, 0, 15,  3001, 7, 8, 0, 127,  3002, 1, 1, 0, 3,  3003, 1, 1, 0, 2,
                      3004, 1, 1, 0, 1,  3005, 1, 1, 0, 1,  3006, 3, 2, 10, 1000000),
            Structure(1000, 2, 1, 0, 1000,  1001, 5, 1, -50, 50,  1002, 1, 1, 0, 9,  1003, 4, 1, -10, 10,
                      1004, 3, 2, 0, 100000),
            Structure(2000, 6, 2, -1000000, 1000000,  2001, 5, 1, -100, 100),
            Structure(4000, 1, 1, 0, 5,  4001, 2, 1, 0, 9999),
            Structure(5000, 5, 1, -40, 85)
        };

        private static readonly Dictionary<ushort, string> ERRORS = new Dictionary<ushort, string>
        {
            { 1, "Laser failure" },
            { 2, "Temperature out of range" },
            { 3, "Encoder input missing" }
        };

        // Values by set: 0-15 tasks, 0x10 general, 0x11 calibration, 0x12 menu, 0x13 temperature
        private readonly ushort[][] _sets = new ushort[20][];

        private void InitParameters()
        {
            for (int task = 0; task < 16; task++)
                _sets[task] = Words(task, 'T', 'A', 'S', 'K', '0' + task / 10, '0' + task % 10, 0, 0,
                    1, 0, 0, 1, (70000 + task) >> 16, (70000 + task) & 0xFFFF);
            _sets[0x10] = Words(500, -20, 2, -5, 0, 1000);
            _sets[0x11] = Words(-100000 >> 16, -100000 & 0xFFFF, -15);
            _sets[0x12] = Words(1, 1234);
            _sets[0x13] = Words(25);
        }

        private static ushort[] Words(params int[] values)
        {
            return Array.ConvertAll(values, v => (ushort)v);
        }

        /// <summary>
        /// Eight words a parameter: id, datatype, count, min high, min low, max high, max low, fields.
        /// </summary>
        private static ushort[] Structure(params int[] rows)
        {
            List<ushort> s = new List<ushort>();
            for (int i = 0; i < rows.Length; i += 5)
                s.AddRange(Words(rows[i], rows[i + 1], rows[i + 2], rows[i + 3] >> 16, rows[i + 3] & 0xFFFF,
                    rows[i + 4] >> 16, rows[i + 4] & 0xFFFF, 1));
            return s.ToArray();
        }

        private static ushort[] StructureOf(int set)
        {
            return STRUCTURES[set < 16 ? 0 : set - 15];
        }

        /// <summary>
        /// The structure entry of a parameter in a set and the offset of its values; -1 when the
        /// set has no such parameter.
        /// </summary>
        private static int Find(int set, ushort id, out int offset)
        {
            ushort[] s = StructureOf(set);
            offset = 0;
            for (int i = 0; i < s.Length; i += 8)
            {
                if (s[i] == id)
                    return i;
                offset += s[i + 2];
            }
            return -1;
        }

        /// <summary>
        /// SET_PARAMETER_SET: [set, permanent, every value in structure order]
        /// </summary>
        private bool SetParameterSet(ushort[] d)
        {
            bool ok = d[0] < _sets.Length && d.Length - 2 == _sets[d[0]].Length;
            if (ok)
                Array.Copy(d, 2, _sets[d[0]], 0, d.Length - 2);
            return ok;
        }

        /// <summary>
        /// A single parameter of a set: [permanent, id, values]
        /// </summary>
        private bool SetParameter(int set, ushort[] d)
        {
            int offset;
            int entry = Find(set, d[1], out offset);
            bool ok = entry >= 0 && d.Length - 2 == StructureOf(set)[entry + 2];
            if (ok)
                Array.Copy(d, 2, _sets[set], offset, d.Length - 2);
            return ok;
        }

        /// <summary>
        /// The values of a single parameter, behind its 8 structure words when withStructure is
        /// set; null for an unknown id.
        /// </summary>
        private ushort[] GetParameter(int set, ushort id, bool withStructure)
        {
            int offset;
            int entry = Find(set, id, out offset);
            if (entry < 0)
                return null;
            ushort[] s = StructureOf(set);
            List<ushort> res = new List<ushort>();
            if (withStructure)
                res.AddRange(new ArraySegment<ushort>(s, entry, 8));
            res.AddRange(new ArraySegment<ushort>(_sets[set], offset, s[entry + 2]));
            return res.ToArray();
        }

        /// <summary>
        /// One character a word, ending with 0; null for an unknown error number.
        /// </summary>
        private static ushort[] ErrorText(ushort number)
        {
            string text;
            if (!ERRORS.TryGetValue(number, out text))
                return null;
            return Array.ConvertAll((text + "\0").ToCharArray(), c => (ushort)c);
        }
    }
}
