/*
 * Holds one order's state and its accompaniment date, start time and end time, all kept as
 * strings.
 */
namespace AccompanyPC.Models
{
    public class ACCoManagerSchedule
    {
        public int order_id { get; set; } = 0;

        public string state { get; set; }

        public string accompany_dt { get; set; }

        public string accompany_time_start { get; set; }
        public string accompany_time_end { get; set; }
    }
}
