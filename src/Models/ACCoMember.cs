namespace AccompanyPC.Models
{
    /// <summary>
    /// 회사 트리의 회원사 단계
    /// </summary>
    public class ACCoMember : CoInfo
    {
    }
}
