namespace AccompanyPC.Common
{
    public static class ACStringUtil
    {
        /// <summary>
        /// 쉼표가 들어간 금액 문자열을 숫자로 바꾼다. 빈 값이나 숫자가 아니면 0.
        /// </summary>
        public static int GetFormatNumber(string text)
        {
            return int.TryParse((text ?? "").Replace(",", ""), out var result) ? result : 0;
        }
    }
}
