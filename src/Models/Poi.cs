/*
 * Holds one place search result (id, name, lot and road addresses, coordinates) plus a second
 * coordinate pair, a memo and address fields for detail handling. A Poi is created empty, filled
 * from the six search fields by the constructor, or copied from another Poi with setPoi.
 */
namespace AccompanyPC.Models
{
    /// <summary>
    /// 장소검색 결과 모델
    /// </summary>
    public class Poi
    {

        public string place_id { get; set; }            // 장소ID
        public string place_name { get; set; }          // 장소명    
        public string address_name { get; set; }        // 지번주소    
        public string road_address_name { get; set; }   // 도로명주소    
        public double lat { get; set; }                 //위도    
        public double lng { get; set; }                 //경도   

        //상세처리용
        public double setlat { get; set; }                 //위도    
        public double setlng { get; set; }                 //경도   
        public string detail_memo { get; set; }             //메모
        public string address { get; set; }             //주소
        public string address_detail { get; set; }      //주소상세

        public Poi() { }

        /// <summary>
        /// setlat and setlng stay 0, and the memo and address detail strings stay null.
        /// </summary>
        public Poi(string place_id, string place_name, string address_name, string road_address_name, double lat, double lng)
        {
            this.place_id = place_id;
            this.place_name = place_name;
            this.address_name = address_name;
            this.road_address_name = road_address_name;
            this.lat = lat;
            this.lng = lng;
        }

        /// <summary>
        /// Copies the search fields plus setlat, setlng and detail_memo from poi, while address and
        /// address_detail keep their current values. A null poi throws NullReferenceException.
        /// </summary>
        public void setPoi(Poi poi)
        {
            this.place_id = poi.place_id;
            this.place_name = poi.place_name;
            this.road_address_name = poi.road_address_name;
            this.address_name = poi.address_name;
            this.lat = poi.lat;
            this.lng = poi.lng;

            //수정인 경우
            this.setlat = poi.setlat;
            this.setlng = poi.setlng;
            this.detail_memo = poi.detail_memo;
        }

        public override string ToString()
        {
            // Only place_name, the two addresses, lat and lng appear, one per line.
            return "place_name : " + place_name 
                    + "\nroad_address_name : " + road_address_name 
                    + "\naddress_name : " + address_name 
                    + "\nlat : " + lat
                    + "\nlng : " + lng;
        }

    }
}
