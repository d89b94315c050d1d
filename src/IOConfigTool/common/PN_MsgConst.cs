/*
 * Byte offsets and widths of the header fields of a frame, which end at byte 12, followed by
 * offsets used inside each block.
 */
namespace IOConfigTool.common
{
    public class PN_MsgConst
    {
        public const int FrameID_POS = 0;//2
        public const int FrameID_Len = 2;//2

        public const int ServiceID_POS = 2;
        public const int ServiceType_POS = 3;

        public  const int Xid_POS = 4;
        public const int Xid_Len = 4;

        public const int ResponseDelay_POS = 8; //2
        public const int ResponseDelay_Len = 2;//2

        public const int DCPDataLen_POS = 10;  //2
        public const int DCPDataLen_Len = 2;//2

        /// <summary>
        /// Block offsets restart at zero and count from the start of each block, not from the start
        /// of the frame.
        /// </summary>
        public const int Block_Option_POS = 0;//1
        public const int Block_Suboption_POS = 1;//1

        public const int Block_Len_POS = 2;//2

        public const int BlockQualifier_POS = 4;

        public const int BlockDataLen_Len_POS = 2;
    }
}
