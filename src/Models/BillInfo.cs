/*
 * Holds one center's merchant settings for card payment: the center id, the merchant id, the
 * encode key and the cancel password. Each is a plain get/set property with no checks.
 */
using AccompanyPC.Dialog;

namespace AccompanyPC.Models
{
    public class BillInfo
    {
        private int m_CoID;
        private string m_MID;
        private string m_EncodeKey;
        private string m_CancelPwd;

        /// <summary>
        /// Leaves CoID at 0 and the three strings null until they are set.
        /// </summary>
        public BillInfo()
        {

        }

        /// <summary>
        /// 센터 ID
        /// </summary>
        public int CoID
        {
            get { return m_CoID; }
            set { m_CoID = value; }
        }

        /// <summary>
        /// 상점아이디
        /// </summary>
        public string MID
        {
            get { return m_MID; }
            set { m_MID = value; }
        }

        /// <summary>
        /// 가맹점키
        /// </summary>
        public string EncodeKey
        {
            get { return m_EncodeKey; }
            set { m_EncodeKey = value; }
        }

        /// <summary>
        /// 취소비밀번호
        /// </summary>
        public string CancelPwd
        {
            get { return m_CancelPwd; }
            set { m_CancelPwd = value; }
        }
    }
}
