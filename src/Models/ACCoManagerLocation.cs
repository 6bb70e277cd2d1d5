/*
 * Carries one manager's last reported position: identity, center and branch names, gender, phone,
 * login flag, coordinates and timestamp.
 */
using System;

namespace AccompanyPC.Models
{
    public class ACCoManagerLocation
    {
        public int co_id { get; set; } = 0;
        public string center_name { get; set; }
        public string jisa_name { get; set; }
        public int manager_id { get; set; } = 0;
        public string name { get; set; }
        public string gender { get; set; }
        public string tel { get; set; }
        public bool login_state { get; set; } = false;
        /// <summary>
        /// lat and lng stay 0 unless assigned.
        /// </summary>
        public double lat { get; set; } = 0;
        public double lng { get; set; } = 0;
        public DateTime reg_dt { get; set; }
    }
}
