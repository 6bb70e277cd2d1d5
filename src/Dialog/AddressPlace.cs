/*
 * Looks up places by keyword through a configured web search service and turns each entry of the
 * reply's documents array into an AddressPlace. Search builds the URL, downloads the reply
 * synchronously and lets Json.NET fill the public properties, whose names match the reply's keys.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace AccompanyPC.Dialog
{
    public class AddressPlace
    {
        private string _id;
        private string _phone;
        private string _place_name;
        private string _address_name;
        private string _road_address_name;
        private double _y;
        private double _x;

        public AddressPlace() { }

        /// <summary>
        /// 장소 검색 서비스(App.config 의 AddressSearchUrl)에 키워드로 물어 결과 목록(documents)을 돌려준다.
        /// </summary>
        public static List<AddressPlace> Search(string keyword)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                // The configured base URL must not already have a query string, since "?query=" is
                // appended; UrlEncode turns "a b" into "a+b".
                string url = ConfigurationManager.AppSettings["AddressSearchUrl"] + "?query=" + WebUtility.UrlEncode(keyword);
                // Network and parse errors reach the caller, since nothing here catches them; an
                // empty documents array yields an empty list.
                return JObject.Parse(client.DownloadString(url))["documents"].ToObject<List<AddressPlace>>();
            }
        }

        public string id
        {
            get { return _id; }
            set { _id = value; }
        }
        public string phone
        {
            get { return _phone; }
            set { _phone = value; }
        }
        public string place_name
        {
            get { return _place_name; }
            set { _place_name = value; }
        }
        public string address_name
        {
            get { return _address_name; }
            set { _address_name = value; }
        }
        public string road_address_name
        {
            get { return _road_address_name; }
            set { _road_address_name = value; }
        }
        /// <summary>
        /// y and x keep the reply's numeric values unchanged.
        /// </summary>
        public double y
        {
            get { return _y; }
            set { _y = value; }
        }
        public double x
        {
            get { return _x; }
            set { _x = value; }
        }
    }
}
