namespace AccompanyPC.Models
{
    /// <summary>
    /// 회사 트리의 한 단계(본사/센타/지사/회원사) 정보
    /// </summary>
    public class CoInfo
    {
        public int co_id { get; set; }
        public string co_name { get; set; }
    }
}
