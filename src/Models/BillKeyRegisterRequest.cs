/*
 * Data for a bill-key registration request, holding card, expiry and buyer details. JsonProperty
 * fixes every JSON key to the spelling shown, so Json.NET serialization does not depend on the C#
 * property names.
 */
using Newtonsoft.Json;

namespace AccompanyPC.Models
{
    public class BillKeyRegisterRequest
    {
        [JsonProperty("CoID")]
        public int CoID { get; set; }

        [JsonProperty("GuestID")]
        public int GuestID { get; set; }

        [JsonProperty("UserID")]
        public string UserID { get; set; }


        [JsonProperty("MID")]
        public string MID { get; set; }

        [JsonProperty("EncodeKey")]
        public string EncodeKey { get; set; }

        [JsonProperty("CardNo")]
        public string CardNo { get; set; }

        /// <summary>
        /// Month and year are strings, so any leading zero is sent exactly as assigned; an int
        /// would drop it.
        /// </summary>
        [JsonProperty("ExpMonth")]
        public string ExpMonth { get; set; }

        [JsonProperty("ExpYear")]
        public string ExpYear { get; set; }

        [JsonProperty("BuyerName")]
        public string BuyerName { get; set; }

        [JsonProperty("BuyerTel")]
        public string BuyerTel { get; set; }

        [JsonProperty("BuyerEmail")]
        public string BuyerEmail { get; set; }

        [JsonProperty("Dev")]
        public bool Dev { get; set; }
    }
}
