using System.Text.RegularExpressions;

namespace AccompanyPC.Class
{
    public static class LibClass
    {
        /// <summary>
        /// 로그인 ID는 공백 없이 영문 소문자와 숫자만 허용
        /// </summary>
        public static bool checkUserId(string userId)
        {
            return userId != null && Regex.IsMatch(userId, "^[a-z0-9]+$");
        }
    }
}
