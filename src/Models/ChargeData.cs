namespace AccompanyPC.Models
{
    // 요금계산 결과
    public class ChargeData
    {
        bool _is_pass;          // 정상실행 여부 true:성공 false:실패
        string _reason;         // 계산실패 이유
        /// <summary>
        /// Amounts are whole int values that start at 0. Nothing here checks that the four payment
        /// parts or the deductions add up to Charge or FinalDeposit.
        /// </summary>
        int _charge;            // 청구액
        int _commission;        // 수수료
        int _withholding_tex;   // 원천징수세
        string _other_expense_type; // 기타상담비 종류
        int _other_expense;     // 기타상담비
        int _final_deposit;     // 최종입금액
        int _cash_amt;          // 계산서사용액
        int _transfer_amt;      // 계좌이체금액
        int _card_amt;          // 카드사용금액
        int _point_amt;         // 포인트사용금액

        public ChargeData()
        {
            // A new result counts as failed until the calculation sets IsPass to true, so a result
            // left unfinished reads as a failure.
            _is_pass = false;
            // Strings start empty rather than null so Reason and OtherExpenseType can be shown
            // without null checks, though the setters still accept null.
            _reason = "";
            _other_expense_type = "";
        }

        ////////////////////////////////////////////////////////////////////////////////
        // Property (Method)
        ////////////////////////////////////////////////////////////////////////////////
        public bool IsPass { get => _is_pass; set => _is_pass = value; }
        public string Reason { get => _reason; set => _reason = value; }
        public int Charge { get => _charge; set => _charge = value; }
        public int Commission { get => _commission; set => _commission = value; }
        public int WithholdingTex { get => _withholding_tex; set => _withholding_tex = value; }
        public int OtherExpense { get => _other_expense; set => _other_expense = value; }
        public int FinalDeposit { get => _final_deposit; set => _final_deposit = value; }
        public int CashAmt { get => _cash_amt; set => _cash_amt = value; }
        public int TransferAmt { get => _transfer_amt; set => _transfer_amt = value; }
        public int CardAmt { get => _card_amt; set => _card_amt = value; }
        public int PointAmt { get => _point_amt; set => _point_amt = value; }
        public string OtherExpenseType { get => _other_expense_type; set => _other_expense_type = value; }
    }
}
