namespace AccompanyPC.UserControls
{
    /// <summary>
    /// All is the first member, so a default value allows any input.
    /// </summary>
    public enum InputFilterType
    {
        All,         // 모든 입력 허용
        DigitsOnly,  // 숫자만
        Decimal,     // 숫자와 . -
        Letters,     // 영문만
        Alphanumeric, // 영문 + 숫자
        Email,        // 이메일 허용 문자(영문, 숫자, @ . _ - +)
        NoKorean      // 한글 조립 문자열 차단 (영숫자/언더바만 허용 시 사용)
    }
}
