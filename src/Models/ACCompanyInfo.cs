namespace AccompanyPC.Models
{
    /// <summary>
    /// 오더 작성/수정 정보 (수배정보 작성 화면과 ACCo_order_Register 사이)
    /// </summary>
    public class ACCompanyInfo
    {
        public int coId { get; set; }
        public int orderId { get; set; }
        public OrderType orderType { get; set; }
        public int state { get; set; }
        public ACCoGuest aCCoGuest { get; set; } = new ACCoGuest();
        public ACCoPatient aCCoPatient { get; set; } = new ACCoPatient();
        public bool PatientFall3month { get; set; }
        public bool PatientPastHistory { get; set; }
        public string PatientAssistiveDevice { get; set; }
        public string AccompanyDt { get; set; }
        public string AccompanyTimeStart { get; set; }
        public string AccompanyTimeEnd { get; set; }
        public Poi AccompanyHospital { get; set; } = new Poi();
        public Poi MeetingLocation { get; set; } = new Poi();
        public Poi ReturnLocation { get; set; } = new Poi();
        public bool TreatmentRoom { get; set; }
        public bool IsOneWay { get; set; }
        public string Significant { get; set; }
        public string ManagerGender { get; set; }
        public int ManagerId { get; set; }
        public string ManagerName { get; set; }
        public int Cost { get; set; }
        public int Commission { get; set; }
        public int WithholdingTex { get; set; }
        public string OtherExpenseType { get; set; }
        public int OtherExpense { get; set; }
        public int FinalDeposit { get; set; }
        public int CashAmt { get; set; }
        public int TransferAmt { get; set; }
        public int PointAmt { get; set; }
        public int CardAmt { get; set; }
        public int AddCost { get; set; }
        public int AddCommission { get; set; }
        public int AddWithholdingTex { get; set; }
        public string AddOtherExpenseType { get; set; }
        public int AddOtherExpense { get; set; }
        public int AddFinalDeposit { get; set; }
        public int AddCashAmt { get; set; }
        public int AddTransferAmt { get; set; }
        public int AddPointAmt { get; set; }
        public int AddCardAmt { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
    }
}
