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

        /// <summary>
        /// 차지에서 수수료(차지 × 수수료율)와 원천세(차지 × 원천징수율)를 원 미만 버림으로 구하고,
        /// 최종입금 = 차지 - 수수료 - 원천세 - 기타지출. 예: 60000, 기본 요율 → 12000, 1980, 46020.
        /// </summary>
        public static ChargeData Calc(int charge, int otherExpense, SettingValue setting)
        {
            var commission = (int)System.Math.Floor(charge * (decimal)setting.commissionRate);
            var withholdingTex = (int)System.Math.Floor(charge * (decimal)setting.withHoldingTexRate);
            return new ChargeData
            {
                IsPass = true,
                Charge = charge,
                Commission = commission,
                WithholdingTex = withholdingTex,
                OtherExpense = otherExpense,
                FinalDeposit = charge - commission - withholdingTex - otherExpense
            };
        }

        /// <summary>
        /// 결제 분배: 켜진 수단의 금액 합이 total 이 되게 맞춘다. 꺼진 수단은 0, 방금 입력한 수단(edited, 없으면 -1)은
        /// total 까지의 입력값을 지키고, 그 밖의 첫 번째 켜진 수단이 남은 금액을 받는다. 남은 금액이 모자라면 나머지 수단을 비운다.
        /// 켜진 수단이 입력한 수단 하나뿐이면 그 수단이 total 전부를 받는다.
        /// </summary>
        public static int[] SplitPay(int total, int[] amounts, bool[] active, int edited)
        {
            var result = new int[amounts.Length];
            var rest = -1;
            for (var i = 0; i < amounts.Length; i++)
            {
                result[i] = active[i] ? System.Math.Max(0, amounts[i]) : 0;
                if (active[i] && i != edited && rest < 0)
                    rest = i;
            }

            var isEdited = edited >= 0 && active[edited];
            if (isEdited)
                result[edited] = System.Math.Min(result[edited], total);

            if (rest < 0)
            {
                if (isEdited)
                    result[edited] = total;
                return result;
            }

            var remain = total;
            for (var i = 0; i < result.Length; i++)
                if (i != rest)
                    remain -= result[i];

            if (remain < 0)
            {
                for (var i = 0; i < result.Length; i++)
                    if (i != rest && i != edited)
                        result[i] = 0;
                remain = total - (isEdited ? result[edited] : 0);
            }

            result[rest] = remain;
            return result;
        }
    }
}
