/*
 * Declares enums for order type, organisation level, manager state, payment action and card charge
 * type across two namespaces.
 */
namespace AccompanyPC.Models
{
    /**
     * 병원동행, 귀가동행, 팻케어, 기타 
     */
    public enum OrderType
    {
        /// <summary>
        /// Starts at 1, so a default zero matches no order type.
        /// </summary>
        병원동행 = 1,
        귀가동행 = 2,
        팻케어 = 3,
        기타 = 4,
    }

    public enum CoLevel
    {
        본사,
        센타,
        지사,
        회원사
    }

    public enum ManagerState
    {
        신청,
        인증,
        반려,
        대기,
        퇴사
    }
}

namespace AccompanyPC.Common
{
    public enum BillPayType
    {
        결제승인,
        승인취소
    }

    public enum PayCardType
    {
        기본요금,
        추가요금
    }
}
