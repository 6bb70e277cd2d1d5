namespace AccompanyPC.Common
{
    public static class Commons
    {
        /// <summary>
        /// 저장된 전화번호를 화면 표시 형식(하이픈 포함)으로 바꾼다.
        /// </summary>
        public static string RepairingData(string tel) => tel.GetPhoneAsString();
    }
}
