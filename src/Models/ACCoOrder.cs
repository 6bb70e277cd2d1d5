/*
 * Holds one order record as flat, settable properties, plus read-only properties that turn the raw
 * values into display text and flags. The integer state is read through the nested OrderState enum
 * in StateName and OrderDescription. The phone numbers go through the GetPhoneAsString extension
 * imported here. Nothing validates or links the stored fields, so each derived value reflects
 * whatever was last assigned.
 */
using AccompanyPC.Common;
namespace AccompanyPC.Models
{
    public class ACCoOrder
    {
        /// <summary>
        /// The derived text properties recognise only the values 0 through 7. The state property is
        /// a plain int, so any other number can still be assigned.
        /// </summary>
        public enum OrderState : int
        {
            대기 = 0,
            접수 = 1,
            배정 = 2,
            시작 = 3,
            정산 = 4,
            종료 = 5,
            취소 = 6,
            문의 = 7,
        }
        public ACCoOrder() { }
        public int co_id { get; set; }
        public string co_name { get; set; }
        public int order_id { get; set; }
        public int order_type { get; set; }
        public string order_type_name { get; set; }
        public int state { get; set; }
        /// <summary>
        /// Enum.GetName looks up the constant for the int, so state 3 yields "시작". An undefined
        /// value such as 8 yields null rather than throwing.
        /// </summary>
        public string StateName { get { return System.Enum.GetName(typeof(OrderState), this.state); } }
        public string order_step { get; set; }
        public string cancel_type { get; set; }
        public string OrderDescription
        {
            get
            {

                // Only four states produce text. State 0 passes order_step through, 2 and 3 return
                // fixed strings, and 6 passes cancel_type through. States 1, 4, 5, 7 and any
                // undefined value fall through to the empty string. For states 0 and 6 the result
                // is returned as stored, so it can be null.
                if (state == (int)OrderState.대기)
                    return order_step;
                else if (state == (int)OrderState.배정)
                    return "배정하러 가는 중";
                else if (state == (int)OrderState.시작)
                    return "출발하러 가는 중";
                else if (state == (int)OrderState.취소)
                    return cancel_type;
                return "";
            }
        }
        /// <summary>
        /// This is a separately stored value. Nothing here keeps it in step with StateName, which
        /// is always recomputed from state.
        /// </summary>
        public string state_name { get; set; }
        public string guest_name { get; set; }
        public string guest_tel { get; set; }
        /// <summary>
        /// Formatting is delegated to the GetPhoneAsString extension, and the stored guest_tel is
        /// left unchanged. PatientTel works the same way on patient_tel.
        /// </summary>
        public string GuestTel { get { return guest_tel.GetPhoneAsString(); } }
        public string patient_name { get; set; }
        public string patient_gender { get; set; }
        public int patient_age { get; set; }
        public int patient_birthyear { get; set; }
        public string patient_relationship { get; set; }
        public string patient_tel { get; set; }
        public string PatientTel { get { return patient_tel.GetPhoneAsString(); } }
        public string patient_weight { get; set; }
        public string patient_fall_3month { get; set; }
        public string patient_past_history { get; set; }
        public string patient_assistive_device { get; set; }
        public string significant { get; set; }
        public string accompany_dt { get; set; }
        public string accompany_time_start { get; set; }
        public string accompany_time_end { get; set; }
        public string hospital_address { get; set; }
        public string hospital_detail { get; set; }
        public double hospital_lat { get; set; }
        public double hospital_lng { get; set; }
        public string meeting_address { get; set; }
        public string meeting_detail { get; set; }
        public double meeting_lat { get; set; }
        public double meeting_lng { get; set; }
        public string return_address { get; set; }
        public string return_detail { get; set; }
        public double return_lat { get; set; }
        public double return_lng { get; set; }
        public bool treatment_room { get; set; }
        /// <summary>
        /// True maps to "입원" and false to "외래", with no third outcome.
        /// </summary>
        public string TreatmentRoom { get { return treatment_room ? "입원" : "외래"; } }
        public string manager_gender { get; set; }
        public int manager_id { get; set; }
        public string manager_name { get; set; }
        public string manager_tel { get; set; }
        public int cost { get; set; }
        /// <summary>
        /// Formats the integer with no grouping or currency mark, so a cost of 15000 becomes
        /// "15000".
        /// </summary>
        public string Cost { get { return string.Format("{0}", cost); } }
        public int commission { get; set; }
        public int withholding_tex { get; set; }
        public string other_expense_type { get; set; }
        public int other_expense { get; set; }
        public int final_deposit { get; set; }
        public int pay_cash { get; set; }
        /// <summary>
        /// Each IsPay flag is true only for a strictly positive amount, so zero and negative
        /// amounts both read as unused. The amounts are independent, so several flags can be true
        /// at once.
        /// </summary>
        public bool IsPayCash { get { return pay_cash > 0; } }
        public int pay_transfer { get; set; }
        public bool IsPayTransfer { get { return pay_transfer > 0; } }
        public int pay_card { get; set; }
        public bool IsPayCard { get { return pay_card > 0; } }
        public string pay_card_tid { get; set; }
        public string pay_card_result { get; set; }
        public string pay_card_result_msg { get; set; }
        public int pay_point { get; set; }
        public bool IsPayPoint { get { return pay_point > 0; } }
        public PayCardType pay_card_type { get; set; }
        /// <summary>
        /// The add_ fields repeat the cost, deduction and payment fields one for one but have no
        /// derived flags or formatted counterparts.
        /// </summary>
        public int add_cost { get; set; }
        public int add_commission { get; set; }
        public int add_withholding_tex { get; set; }
        public string add_other_expense_type { get; set; }
        public int add_other_expense { get; set; }
        public int add_final_deposit { get; set; }
        public int add_pay_cash { get; set; }
        public int add_pay_transfer { get; set; }
        public int add_pay_card { get; set; }
        public string add_pay_card_result { get; set; }
        public string add_pay_card_result_msg { get; set; }
        public string add_pay_card_tid { get; set; }
        public int add_pay_point { get; set; }
        public string date0 { get; set; }
        public string date1 { get; set; }
        public string date2 { get; set; }
        public string date3 { get; set; }
        public string date4 { get; set; }
        public string date5 { get; set; }
        public string date6 { get; set; }
        public string date7 { get; set; }
        public int user_id { get; set; }
        public string user_name { get; set; }
        public string update_dt { get; set; }
    }
}
