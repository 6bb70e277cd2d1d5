/*
 * Data for a bill-key cancellation request. Each JsonProperty fixes the JSON key to the spelling
 * shown, so Json.NET reads and writes that exact name even if a property is renamed.
 */
using Newtonsoft.Json;

namespace AccompanyPC.Models
{
    public class BillKeyCancelRequest
    {
        [JsonProperty("CoID")]
        public int CoID { get; set; }

        [JsonProperty("GuestID")]
        public int GuestID { get; set; }

        [JsonProperty("UserID")]
        public string UserID { get; set; }


        [JsonProperty("TID")]
        public string TID { get; set; }

        [JsonProperty("Moid")]
        public int Moid { get; set; }

        /// <summary>
        /// Declared as object, so whatever value is assigned is written in its own JSON form.
        /// </summary>
        [JsonProperty("AmtType")]
        public object AmtType { get; set; }

        [JsonProperty("CancelAmt")]
        public int CancelAmt { get; set; }

        [JsonProperty("CancelMsg")]
        public string CancelMsg { get; set; }

        [JsonProperty("CancelPwd")]
        public string CancelPwd { get; set; }

        [JsonProperty("Dev")]
        public bool Dev { get; set; }
    }
}
