namespace AccompanyPC.Class
{
    /// <summary>
    /// 이름으로 찾는 화면 문구 (NoticePage 의 확인 대화상자).
    /// </summary>
    public class I18n
    {
        public static I18n Instance { get; } = new I18n();

        public string info => "알림";
        public string registration_confirm => "등록하시겠습니까?";
        public string change_confirm => "변경하시겠습니까?";
        public string delete_confirm => "삭제하시겠습니까?";
    }
}
