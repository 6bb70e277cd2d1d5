using System.Collections.Generic;
using AccompanyPC.Common;

namespace AccompanyPC.Models
{
    /// <summary>
    /// 보호자(고객) 정보 모델
    /// </summary>
    public class ACCoGuest
    {
        public int CoId { get; set; }
        public string CenterName { get; set; }
        public int GuestId { get; set; }
        public string Name { get; set; }
        public string tel { get; set; }
        public string Tel { get => tel; set => tel = value; }
        public string Gender { get; set; }
        public string Birth { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
        public string AddressDetail { get; set; }
        public string RegDt { get; set; }
        public List<BillKey> BillKey { get; set; } = new List<BillKey>();
    }
}
