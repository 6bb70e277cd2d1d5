namespace AccompanyPC
{
    public static class ConstantsList
    {
        /// <summary>
        /// 회원 목록 메뉴 Tag 값
        /// </summary>
        public enum USERS
        {
            USER_MODIFY = 0,
        }
    }
}
