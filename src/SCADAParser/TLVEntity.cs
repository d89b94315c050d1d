/*
 * One tag-length-value item held as raw bytes. LengthValue reads a 2-byte Length as little-endian,
 * so {0x10, 0x01} gives 272, and any other width from its first byte.
 */
namespace SCADAParser
{
    public class TLVEntity
    {
        public TLVEntity()
        {

        }
        public byte[] Tag { get; set; }
        public byte[] Length { get; set; }

        public byte[] Value { get; set; }

        public int LengthValue
        {
            get
            {
                if (Length.Length == 2)
                    return IndianTrans.LEToUShort(Length);
                else
                    return Length[0];
            }
        }


    }
}
