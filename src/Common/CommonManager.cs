namespace AccompanyPC.Common
{
    /// <summary>
    /// 프로시저 결과 행의 공통 컬럼 이름
    /// </summary>
    public static class CommonManager
    {
        public const string KEY_RESULT = "result";
        public const string KEY_MESSAGE = "msg";
    }
}
