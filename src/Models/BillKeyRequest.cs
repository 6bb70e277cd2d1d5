/*
 * Data for a bill-key payment request, made of identifier, order, amount and buyer fields. Each
 * field is bound by JsonProperty to a fixed JSON key, so Json.NET writes that exact name. Unlike
 * the cancel and register requests, it carries BID, GoodsName, Amt and CardQuota together.
 */
using Newtonsoft.Json;


namespace AccompanyPC.Models
{
    public class BillKeyRequest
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

        [JsonProperty("BID")]
        public string BID { get; set; }

        [JsonProperty("Moid")]
        public int Moid { get; set; }

        [JsonProperty("GoodsName")]
        public string GoodsName { get; set; }

        /// <summary>
        /// Declared as object, so the JSON type written follows whatever value is assigned.
        /// </summary>
        [JsonProperty("AmtType")]
        public object AmtType { get; set; }

        [JsonProperty("Amt")]
        public int Amt { get; set; }

        /// <summary>
        /// A string, so its text is sent as given rather than as a number.
        /// </summary>
        [JsonProperty("CardQuota")]
        public string CardQuota { get; set; }        

        [JsonProperty("CancelPwd")]
        public string CancelPwd { get; set; }        

        [JsonProperty("CardNo")]
        public string CardNo { get; set; }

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
