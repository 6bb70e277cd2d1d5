namespace AccompanyPC
{
    /// <summary>
    /// 정산 화면에 쓰는 이름 붙은 문구
    /// </summary>
    public static class Strings
    {
        public const string DialogLangNotify = "알림";
        public const string SelectManagerFirst = "담당자를 선택해주세요.";
        public const string SelectDateFirst = "기간을 확인해주세요.";
        public const string ButtonOk = "확인";
    }

    /// <summary>
    /// 개발 모드: MainWindow.developMode 를 가리킨다.
    /// </summary>
    public static class Config
    {
        public static bool DevMode => MainWindow.developMode;
    }
}
