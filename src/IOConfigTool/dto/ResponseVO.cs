/*
 * Pairs a key with a status code held as a string, not a number.
 */
namespace IOConfigTool.dto
{
    public class ResponseVO
    {
        public string key { get; set; }
        public string statusCode { get; set; }

        public ResponseVO() { }

        public ResponseVO(string key, string statusCode) 
        {
            this.key = key;
            this.statusCode = statusCode;
        }
    }
}
