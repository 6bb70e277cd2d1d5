/// <summary>
/// Kinds of billing-key call: register the key, pay with it, cancel an approval.
/// </summary>
public enum ApiType
{
    BillkeyRegister, // 빌키 등록
    BillPay,         // 빌키 결제
    BillPayCancel    // 승인 취소
}
