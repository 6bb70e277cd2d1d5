using System.Linq;

namespace AccompanyPC.Common
{
    /// <summary>
    /// 문자열 변환, 전화번호 표시, 암복호화 확장 메서드
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Both parse methods throw on empty or non-numeric text and use the current culture.
        /// </summary>
        public static int intParse(this string value) => int.Parse(value);

        public static double DoubleParse(this string value) => double.Parse(value);

        public static string Encrypt(this string value) => AES.EncryptText(value);

        public static string cryptDecrypt(this string value) => AES.DecryptText(value);

        /// <summary>
        /// Uses the same decryption as cryptDecrypt.
        /// </summary>
        public static string cardNoDecrypt(this string value) => AES.DecryptText(value);

        /// <summary>
        /// 숫자만 남긴 전화번호를 01012345678 → 010-1234-5678, 0212345678 → 02-1234-5678 처럼 나눈다.
        /// </summary>
        public static string GetPhoneAsString(this string tel)
        {
            if (tel == null) return null;
            string d = new string(tel.Where(char.IsDigit).ToArray());
            // Fewer than 9 digits: the input is returned as given, with its non-digits kept.
            if (d.Length < 9) return tel;
            // The middle group is whatever lies between the area code and the last four digits.
            // For example, 0311234567 becomes 031-123-4567 and 021234567 becomes 02-123-4567.
            int head = d.StartsWith("02") ? 2 : 3;
            int tail = d.Length - 4;
            return d.Substring(0, head) + "-" + d.Substring(head, tail - head) + "-" + d.Substring(tail);
        }

        /// <summary>
        /// 가운데 자리를 *로 가린 전화번호 (010-****-5678)
        /// </summary>
        public static string GetPhoneAsStarString(this string tel)
        {
            // tel must not be null. Numbers that do not split into three groups, such as short
            // ones, come back unmasked.
            string[] parts = tel.GetPhoneAsString().Split('-');
            if (parts.Length != 3) return tel;
            return parts[0] + "-" + new string('*', parts[1].Length) + "-" + parts[2];
        }
    }
}
