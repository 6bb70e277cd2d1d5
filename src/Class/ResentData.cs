namespace AccompanyPC
{
    /// <summary>
    /// 최근 화면 설정 (시간 목록 창의 잠금/맨위/목록형 여부와 화면 배율)
    /// </summary>
    public class ResentData
    {
        public int TimeListLockFlg { get; set; } = 0;
        public int TimeListTopmostFlg { get; set; } = 1;
        public int TimeListItemDlgFlg { get; set; } = 1;
        public double _zoom { get; set; } = 1.0;
    }
}
