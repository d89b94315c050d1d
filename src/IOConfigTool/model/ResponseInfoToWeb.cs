/*
 * Status and message for a reply, optionally tagged with an operateKey.
 */
namespace IOConfigTool.model
{
    public class ResponseInfoToWeb
    {
        public string operateKey { get; set; }
        public string status { get; set; }
        public string message { get; set; }

        public ResponseInfoToWeb() { }
        /// <summary>
        /// This form leaves operateKey null. The three-argument form below sets it first.
        /// </summary>
        public ResponseInfoToWeb(string status, string message)
        {
            this.status = status;
            this.message = message;
        }
        public ResponseInfoToWeb(string operateKey,string status, string message)
        {
            this.operateKey = operateKey;
            this.status = status;
            this.message = message;
        }
    }
}
