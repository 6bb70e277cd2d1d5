namespace AccompanyPC.Models
{
    /// <summary>
    /// 환경 설정값
    /// </summary>
    public class SettingValue
    {
        //요금
        public int BaseCharge { get; set; } = 30000;    //기본요금  
        public int BaseMinute { get; set; } = 30;       //기본분  
        public int OverCharge { get; set; } = 15000;    //추가요금
        public int OverMinute { get; set; } = 30;       //추가분


        /// <summary>
        /// Fractions, not percents: on 60000 the defaults give 60000 × 0.2 = 12000 and 60000 ×
        /// 0.033 = 1980.
        /// </summary>
        public double commissionRate { get; set; } = 0.2;         //중개수수료
        public double withHoldingTexRate { get; set; } = 0.033;   //원천징수
    }

    /// <summary>
    /// 계산 결과 모델
    /// </summary>
    public class ChargeCalcValue
    {
        public bool result { get; set; }        //결과
        public string msg { get; set; }        //결과
        
        public int totalMinutes { get; set; }   //총 분
        public int overMinute { get; set; }     //추가간 분
        public int overMinuteCount { get; set; } //추가 갯수
        /// <summary>
        /// Whole-number amounts, so any value derived from the double rates must be converted where
        /// it is calculated.
        /// </summary>
        public int totalPay { get; set; }       //총 결제 금액 
        public int basePay { get; set; }       //기본 금액
        public int addPay { get; set; }       //추가 금액
        public int commissionPay { get; set; }       //중개 금액
        public int withHoldingTex { get; set; }       //원천징수

        public int baseTime { get; set; }            //기본 시간
        public int baseCharge { get; set; }            //기본 요금
        public int overTime { get; set; }            //추가분 시간
        public int overCharge { get; set; }            //추가 요금

        /// <summary>
        /// Doubles, like the rate fields of SettingValue, unlike the int amounts above.
        /// </summary>
        public double commission { get; set; }        //중개
        public double with_holding_tex { get; set; }         //원천



    }




}
