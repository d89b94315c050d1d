/*
 * Static helpers that write integers into byte arrays and read them back, in little-endian order
 * (least significant byte first) and in big-endian order. Writers fill the first 2 or 4 elements
 * of an array the caller supplies. Readers combine the first 2 or 4 elements and ignore the rest.
 * A null array makes a writer do nothing and a reader return 0, while an array shorter than the
 * width throws IndexOutOfRangeException. The signed variants use the same bit layout as the
 * unsigned ones, so negative values round-trip as two's complement.
 */
namespace SCADAParser
{
    public class IndianTrans
    {
        /// <summary>
        /// uint类型数据转换为小端模式
        /// </summary>
        /// <param name="src">待转数据</param>
        /// <param name="dst">小端模式存放位置</param>
        public static void UIntToLE(uint src, byte[] dst)
        {
            if (dst == null)
            {
                return;
            }
            // Example: 0x12345678 gives dst = {0x78, 0x56, 0x34, 0x12}.
            dst[0] = (byte)(src & 0xFF);
            dst[1] = (byte)((src & 0xFF00) >> 8);
            dst[2] = (byte)((src & 0xFF0000) >> 16);
            dst[3] = (byte)((src & 0xFF000000) >> 24);
        }

        /// <summary>
        /// int类型数据转换为小端模式
        /// </summary>
        /// <param name="src">待转数据</param>
        /// <param name="dst">小端模式存放位置</param>
        public static void IntToLE(int src, byte[] dst)
        {
            if (dst == null)
            {
                return;
            }
            dst[0] = (byte)(src & 0xFF);
            dst[1] = (byte)((src & 0xFF00) >> 8);
            dst[2] = (byte)((src & 0xFF0000) >> 16);
            // 0xFF000000 is a uint literal, so src is widened to long for this mask, and bits
            // 24-31 are still kept. For example, -2 gives {0xFE, 0xFF, 0xFF, 0xFF}.
            dst[3] = (byte)((src & 0xFF000000) >> 24);
        }

        /// <summary>
        /// ushort类型数据转换为小端模式
        /// </summary>
        /// <param name="srcData">要转换的数据</param>
        /// <param name="des">转换后存放的字节数组</param>
        public static void UShortToLE(ushort srcData, byte[] des)
        {
            if (des == null)
            {
                return;
            }
            // Example: 0x1234 gives des = {0x34, 0x12}.
            des[0] = (byte)(srcData & 0x00FF);
            des[1] = (byte)((srcData & 0XFF00) >> 8);
        }

        /// <summary>
        /// short类型数据转换为小端模式
        /// </summary>
        /// <param name="srcData">要转换的数据</param>
        /// <param name="des">转换后存放的字节数组</param>
        public static void ShortToLE(short srcData, byte[] des)
        {
            if (des == null)
            {
                return;
            }
            // The short is sign-extended to int, but the masks keep only its 16 bits, so -1 gives
            // {0xFF, 0xFF}.
            des[0] = (byte)(srcData & 0x00FF);
            des[1] = (byte)((srcData & 0XFF00) >> 8);
        }

        /// <summary>
        /// 小端模式数据转换为uint类型
        /// </summary>
        /// <param name="src">小端模式数据</param>
        /// <returns>转换后数据</returns>
        public static uint LEToUInt(byte[] src)
        {
            if (src == null)
            {
                return 0;
            }
            uint dst = 0;
            // Example: {0x78, 0x56, 0x34, 0x12} gives 0x12345678.
            dst |= src[0];
            dst |= (uint)src[1] << 8;
            dst |= (uint)src[2] << 16;
            // Casting to uint before the shift keeps src[3] << 24 unsigned. As an int, 0x80 << 24
            // would be negative.
            dst |= (uint)src[3] << 24;
            return dst;
        }

        /// <summary>
        /// 小端模式数据转换为int类型
        /// </summary>
        /// <param name="src">小端模式数据</param>
        /// <returns>转换后数据</returns>
        public static int LEToInt(byte[] src)
        {
            if (src == null)
            {
                return 0;
            }
            uint data = 0;
            data |= src[0];
            data |= (uint)src[1] << 8;
            data |= (uint)src[2] << 16;
            data |= (uint)src[3] << 24;
            // In an unchecked context the cast keeps the bits, so {0xFF, 0xFF, 0xFF, 0xFF} gives
            // -1.
            return (int)data;
        }

        /// <summary>
        /// 小端模式数据转换为ushort类型
        /// </summary>
        /// <param name="src">小端模式数据</param>
        /// <returns>转换后数据</returns>
        public static ushort LEToUShort(byte[] src)
        {
            if (src == null)
            {
                return 0;
            }

            ushort dst = 0;
            dst |= src[0];
            // The shift is computed as int, so it must be cast back to ushort before it can be
            // combined with |=.
            dst |= (ushort)(src[1] << 8);
            return dst;
        }

        /// <summary>
        /// 小端模式数据转换为short类型
        /// </summary>
        /// <param name="src">小端模式数据</param>
        /// <returns>转换后数据</returns>
        public static short LEToShort(byte[] src)
        {
            if (src == null)
            {
                return 0;
            }

            ushort dst = 0;
            dst |= src[0];
            dst |= (ushort)(src[1] << 8);
            // Example: {0xFF, 0xFF} gives -1 once the ushort is cast to short.
            return (short)dst;
        }

        /// <summary>
        /// uint类型数据转换为大端模式
        /// </summary>
        /// <param name="src">待转数据</param>
        /// <param name="dst">大端模式存放位置</param>
        public static void UIntToBE(uint src, byte[] dst)
        {
            if (dst == null)
            {
                return;
            }
            // Big-endian reverses the order, so 0x12345678 gives dst = {0x12, 0x34, 0x56, 0x78}.
            dst[3] = (byte)(src & 0xFF);
            dst[2] = (byte)((src & 0xFF00) >> 8);
            dst[1] = (byte)((src & 0xFF0000) >> 16);
            dst[0] = (byte)((src & 0xFF000000) >> 24);
        }

        /// <summary>
        /// int类型数据转换为大端模式
        /// </summary>
        /// <param name="src">待转数据</param>
        /// <param name="dst">大端模式存放位置</param>
        public static void IntToBE(int src, byte[] dst)
        {
            if (dst == null)
            {
                return;
            }
            // Uses the same masking as IntToLE with the byte order reversed, so -2 gives {0xFF,
            // 0xFF, 0xFF, 0xFE}.
            dst[3] = (byte)(src & 0xFF);
            dst[2] = (byte)((src & 0xFF00) >> 8);
            dst[1] = (byte)((src & 0xFF0000) >> 16);
            dst[0] = (byte)((src & 0xFF000000) >> 24);
        }

        /// <summary>
        /// ushort类型数据转换为大端模式
        /// </summary>
        /// <param name="srcData">要转换的数据</param>
        /// <param name="des">转换后存放的字节数组</param>
        public static void UShortToBE(ushort srcData, byte[] des)
        {
            if (des == null)
            {
                return;
            }
            // Example: 0x1234 gives des = {0x12, 0x34}.
            des[1] = (byte)(srcData & 0x00FF);
            des[0] = (byte)((srcData & 0XFF00) >> 8);
        }

        /// <summary>
        /// short类型数据转换为大端模式
        /// </summary>
        /// <param name="srcData">要转换的数据</param>
        /// <param name="des">转换后存放的字节数组</param>
        public static void ShortToBE(short srcData, byte[] des)
        {
            if (des == null)
            {
                return;
            }
            // Example: -2 gives {0xFF, 0xFE}.
            des[1] = (byte)(srcData & 0x00FF);
            des[0] = (byte)((srcData & 0XFF00) >> 8);
        }

        /// <summary>
        /// 大端模式数据转换为uint类型
        /// </summary>
        /// <param name="src">大端模式数据</param>
        /// <returns>转换后数据</returns>
        public static uint BEToUInt(byte[] src)
        {
            if (src == null)
            {
                return 0;
            }
            uint dst = 0;
            // Example: {0x12, 0x34, 0x56, 0x78} gives 0x12345678.
            dst |= src[3];
            dst |= (uint)src[2] << 8;
            dst |= (uint)src[1] << 16;
            dst |= (uint)src[0] << 24;
            return dst;
        }

        /// <summary>
        /// 大端模式数据转换为int类型
        /// </summary>
        /// <param name="src">大端模式数据</param>
        /// <returns>转换后数据</returns>
        public static int BEToInt(byte[] src)
        {
            if (src == null)
            {
                return 0;
            }
            uint data = 0;
            data |= src[3];
            data |= (uint)src[2] << 8;
            data |= (uint)src[1] << 16;
            data |= (uint)src[0] << 24;
            // Example: {0xFF, 0xFF, 0xFF, 0xFE} gives -2 after the cast.
            return (int)data;
        }

        /// <summary>
        /// 大端模式数据转换为ushort类型
        /// </summary>
        /// <param name="src">大端模式数据</param>
        /// <returns>转换后数据</returns>
        public static ushort BEToUShort(byte[] src)
        {
            if (src == null)
            {
                return 0;
            }

            ushort dst = 0;
            // Example: {0x12, 0x34} gives 0x1234.
            dst |= src[1];
            dst |= (ushort)(src[0] << 8);
            return dst;
        }

        /// <summary>
        /// 大端模式数据转换为short类型
        /// </summary>
        /// <param name="src">大端模式数据</param>
        /// <returns>转换后数据</returns>
        public static short BEToShort(byte[] src)
        {
            if (src == null)
            {
                return 0;
            }

            ushort dst = 0;
            dst |= src[1];
            dst |= (ushort)(src[0] << 8);
            // Example: {0x80, 0x00} gives -32768.
            return (short)dst;
        }
    }
}
