using System;
using System.Security.Cryptography;
using System.Text;

namespace AccompanyPC.Common
{
    /// <summary>
    /// 주민번호, 전화번호 등 저장값의 AES 암복호화. 키는 로그인 시 서버가 내려주는 pw_pun 이다.
    /// </summary>
    public static class AES
    {
        /// <summary>
        /// Must be set before any encryption or decryption. Values encrypted under a different key
        /// will not decrypt and come back from DecryptText unchanged.
        /// </summary>
        public static string key;

        private static Aes Create()
        {
            // SHA-256 gives 32 bytes, which makes an AES-256 key. MD5 gives 16 bytes, which
            // matches the AES block size required for the IV.
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? ""));
            using (MD5 md5 = MD5.Create())
                aes.IV = md5.ComputeHash(Encoding.UTF8.GetBytes(key ?? ""));
            return aes;
        }

        public static string EncryptText(string text)
        {
            // null and "" are returned as given.
            if (string.IsNullOrEmpty(text)) return text;
            using (Aes aes = Create())
            using (ICryptoTransform enc = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(enc.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        /// <summary>
        /// 복호화할 수 없는 값(평문으로 저장된 값)은 그대로 돌려준다.
        /// </summary>
        public static string DecryptText(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            // Text that is not Base64 raises FormatException, and a wrong key or bad padding
            // raises CryptographicException. In both cases the input is returned unchanged.
            try
            {
                using (Aes aes = Create())
                using (ICryptoTransform dec = aes.CreateDecryptor())
                {
                    byte[] cipher = Convert.FromBase64String(text);
                    return Encoding.UTF8.GetString(dec.TransformFinalBlock(cipher, 0, cipher.Length));
                }
            }
            catch (FormatException) { return text; }
            catch (CryptographicException) { return text; }
        }

        public static string DecryptTel(string tel)
        {
            // A null tel stays null, because DecryptText and GetPhoneAsString both pass null
            // through.
            return DecryptText(tel).GetPhoneAsString();
        }
    }
}
