using AccompanyPC.Class;

namespace AccompanyPC
{
    /// <summary>
    /// 로그인한 사용자의 회사
    /// </summary>
    public static class GlobalCommon
    {
        /// <summary>
        /// A new object is built from the current "userSession" on every access, so changes made to
        /// it are not kept.
        /// </summary>
        public static CompanyData companyData => new CompanyData { Id = SessionManager.GetSession("userSession").co_id };

        public class CompanyData
        {
            public int Id { get; set; }
        }
    }
}
