/*
 * Carries a success flag and a message; the parameterless constructor starts as a failure with an
 * empty message.
 */
namespace AccompanyPC.Class
{
    public class ResultMsg
    {
        public ResultMsg()
        {
            this.result = false;
            this.message = string.Empty;
        }

        public ResultMsg(bool result, string message)
        {
            this.result = result;
            this.message = message;
        }

        public bool result{ get; set; }
        public string message{ get; set; }
    }
}
