namespace AccompanyPC.Models
{
    /// <summary>
    /// 오더 진행단계 이력
    /// </summary>
    public class OrderStep
    {
        public int nid { get; set; }
        public int order_id { get; set; }
        public string step { get; set; }
        public int manager_id { get; set; }
        public string manager_name { get; set; }
        public string reg_dt { get; set; }
    }
}
