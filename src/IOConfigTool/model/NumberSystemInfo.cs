/*
 * Holds one value as three strings: binary, decimal and hexadecimal. Nothing here converts between
 * them or checks that they agree.
 */
namespace IOConfigTool.model
{
    public class NumberSystemInfo
    {
        public string binaryNum { get; set; }
        public string decimalNum { get; set; }
        public string hexadecimalNum { get; set; }
        public NumberSystemInfo() { }
        public NumberSystemInfo(string binaryNum, string decimalNum, string hexadecimalNum)
        {
            this.binaryNum = binaryNum;
            this.decimalNum = decimalNum;
            this.hexadecimalNum = hexadecimalNum;
        }
    }
}
