namespace AccompanyPC
{
    /// <summary>
    /// 걸려온 전화: 착신번호로 찾은 회원사와 발신자 번호
    /// </summary>
    public class CallReceiveData
    {
        public int co_id { get; set; }
        public string AniNumber { get; set; }
    }
}
