namespace AccompanyPC.Models
{
    /// <summary>
    /// 회원사 인바운드(착신) 전화번호
    /// </summary>
    public class InboundTelItem
    {
        public int nid { get; set; }
        public string tel { get; set; }
        public string reg_dt { get; set; }
        public bool sql_result { get; set; }
        public string sql_msg { get; set; }
    }
}
