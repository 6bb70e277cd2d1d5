namespace AccompanyPC.Properties
{
    /// <summary>
    /// 화면에 쓰는 이름 붙은 문구
    /// </summary>
    public static class Language
    {
        public const string strNotificationTitle = "알림";
        public const string strClose = "닫기";
        public const string strIDReg = "로그인 ID를 입력하여 주시기 바랍니다.";
        public const string strIDEmailCheck = "로그인 ID는 이메일 형식으로 입력하여 주시기 바랍니다.";
        public const string strNickName = "사용자 이름을 입력하여 주시기 바랍니다.";
        public const string strHPDes = "연락처를 입력하여 주시기 바랍니다.";
    }
}
