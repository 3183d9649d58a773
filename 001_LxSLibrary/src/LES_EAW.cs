/*
 * Decodes one of four windows from a data-field word array. The window number selects a single bit
 * in the status words 1 and 10 to 13, and a block of eight consecutive words holding hit counts,
 * edge coordinates, width and height.
 */
namespace LxS_Library
{
    public class LES_EAW
    {
        public readonly bool ResultAnalysis;
        public readonly bool ResultLogicEdge;
        public readonly bool ResultLogicDepth;
        public readonly bool ResultDetection;
        public readonly bool ResultState;

        public readonly ushort CurrentHits;
        public readonly ushort SequentHitsLeft;
        public readonly ushort SequentHitsRight;
        public readonly ushort LeftEdgeX;
        public readonly ushort LeftEdgeZ;
        public readonly ushort RightEdgeX;
        public readonly ushort RightEdgeZ;
        public readonly ushort Width;
        public readonly ushort Height;

        private LES_EAW() { }

        internal LES_EAW(int number, ushort[] datafield)
        {
            // Window n tests bit n, so window 2 uses mask 0x0004 against words 1, 10, 11, 12 and
            // 13.
            ushort flag = 0x0001;
            flag <<= number;
            ResultAnalysis      = (datafield[1] & flag) == flag;
            ResultLogicEdge     = (datafield[10] & flag) == flag;
            ResultLogicDepth    = (datafield[11] & flag) == flag;
            ResultDetection     = (datafield[12] & flag) == flag;
            ResultState         = (datafield[13] & flag) == flag;

            CurrentHits       = (ushort)(datafield[2 + number]  & 0x01FF);
            // Window n owns words 14+8n to 21+8n, e.g. window 1 reads 22 to 29; the array must
            // reach index 21+8n or these reads throw.
            SequentHitsLeft   = datafield[14 + (8 * number)];
            SequentHitsRight  = datafield[15 + (8 * number)];
            LeftEdgeX         = datafield[16 + (8 * number)];
            LeftEdgeZ         = datafield[17 + (8 * number)];
            RightEdgeX        = datafield[18 + (8 * number)];
            RightEdgeZ        = datafield[19 + (8 * number)];
            Width             = datafield[20 + (8 * number)];
            Height            = datafield[21 + (8 * number)];
        }
    }
}
