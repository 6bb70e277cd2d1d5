/*
 * Carries an operation outcome: a success flag, a message and an order id.
 */
namespace AccompanyPC.Models
{
    public class ResultState
    {
        public bool result { get; set; }
        public string message { get; set; }
        public int order_id { get; set; }

        public ResultState() { }
    }
}
