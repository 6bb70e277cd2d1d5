/*
 * Holds one stored recurring-payment record: the card, the buyer, the merchant settings and the
 * billing id. The fields can be set one at a time, or all at once from a database row through
 * setBillKey. Any error during that fill is caught and shown in a dialog, so the caller never sees
 * an exception.
 */
using System;
using System.Data;

using AccompanyPC.Dialog;

namespace AccompanyPC.Models
{
    /// <summary>
    /// NID is the only number; every other field is kept as text.
    /// </summary>
    public class BillKey
    {
        private int m_NID;
        private string m_CardNo;
        private string m_CardName;
        private string m_BuyerName;
        private string m_BuyerTel;
        private string m_MasterCard;
        private string m_BuyerEmail;
        private string m_MID;
        private string m_EncodeKey;
        private string m_BID;
        private string m_CardCI;
        private string m_CancelPwd;

        public BillKey()
        {

        }

        /// <summary>
        /// 정기결제 NID
        /// </summary>
        public int NID
        {
            get { return m_NID; }
            set { m_NID = value; }
        }

        /// <summary>
        /// 카드번호
        /// </summary>
        public string CardNo
        {
            get { return m_CardNo; }
            set { m_CardNo = value; }
        }
        
        /// <summary>
        /// 카드명
        /// </summary>
        public string CardName
        {
            get { return m_CardName; }
            set { m_CardName = value; }
        }

        /// <summary>
        /// 구매자명
        /// </summary>
        public string BuyerName
        {
            get { return m_BuyerName; }
            set { m_BuyerName = value; }
        }

        /// <summary>
        /// 구매자 연락처
        /// </summary>
        public string BuyerTel
        {
            get { return m_BuyerTel; }
            set { m_BuyerTel = value; }
        }

        /// <summary>
        /// 마스터키
        /// </summary>
        public string MasterCard
        {
            get { return m_MasterCard; }
            set { m_MasterCard = value; }
        }

        /// <summary>
        /// 구매자 이메일
        /// </summary>
        public string BuyerEmail
        {
            get { return m_BuyerEmail; }
            set { m_BuyerEmail = value; }
        }
        /// <summary>
        ///  상점아이디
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
        /// 정기결제식별코드
        /// </summary>
        public string BID
        {
            get { return m_BID; }
            set { m_BID = value; }
        }

        /// <summary>
        /// 카드 인증값
        /// </summary>
        public string CardCI
        {
            get { return m_CardCI; }
            set { m_CardCI = value; }
        }

        /// <summary>
        /// 취소비밀번호
        /// </summary>
        public string CancelPwd
        {
            get { return m_CancelPwd; }
            set { m_CancelPwd = value; }
        }

        /// <summary>
        /// 정기결제 정보를 데이터베이스의 데이터로부터 생성합니다.
        /// </summary>
        /// <param name="billKey"></param>
        public void setBillKey(DataRow billKey)
        {
            // Fields are read by column name, in this order. A missing column or a bad NID stops
            // the fill part way, so the fields assigned before the failing read hold row values
            // and the rest keep whatever they held before. For example, if the row has no BID
            // column, NID, MID and EncodeKey are updated while BID and everything after it keep
            // their old values. A DBNull cell in a text column becomes an empty string through
            // ToString.
            try {
                // The column must hold integer text: "12" gives 12, while an empty or DBNull cell,
                // "12.0" or a value outside the int range throws. Because NID is read first, that
                // failure leaves every field unchanged.
                this.NID = int.Parse(billKey["NID"].ToString());
                this.MID = billKey["MID"].ToString();
                this.EncodeKey = billKey["EncodeKey"].ToString();
                this.BID = billKey["BID"].ToString();
                this.CancelPwd = billKey["CancelPwd"].ToString();
                this.CardCI = billKey["CardCI"].ToString();
                this.CardName = billKey["CardName"].ToString();
                this.CardNo = billKey["CardNo"].ToString();
                this.MasterCard = billKey["MasterCard"].ToString();
                this.BuyerName = billKey["BuyerName"].ToString();
                this.BuyerTel = billKey["BuyerTel"].ToString();
                this.BuyerEmail = billKey["BuyerEmail"].ToString();
            } catch(Exception e) {
                // The exception is swallowed after the dialog is shown, so a caller cannot tell a
                // full fill from a partial one.
                ShowError(e);
            }
        }

        // Kept out of setBillKey, so that reading a row does not load the window classes (WPF) until an error
        // is shown.
        private static void ShowError(Exception e)
        {
            new ShowInfoDialog("DB 정보 생성중 오류", e.Message, "닫기", true, "").Show();
        }
    }
}
