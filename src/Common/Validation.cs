using System.Text.RegularExpressions;

namespace Order.Common
{
    public static class Validation
    {
        /// <summary>
        /// 이메일 형식(공백 없는 이름@도메인.최상위도메인)인지 확인
        /// </summary>
        public static bool IsEmail(string value)
        {
            return value != null && Regex.IsMatch(value, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
