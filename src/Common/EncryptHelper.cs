using System;

namespace AccompanyPC.Common
{
    /// <summary>
    /// 로그인 요청마다 새로 만드는 임의값(pun)
    /// </summary>
    public class EncryptHelper
    {
        public string GetPunnyValue()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
