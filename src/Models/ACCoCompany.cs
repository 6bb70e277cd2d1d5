/*
 * Holds one company record: its place in a four-tier hierarchy, contact details, charge and
 * commission settings, billing keys and audit fields. co_level works out the tier from which
 * hierarchy slot holds a positive id. copyFrom copies another record's data into this instance and
 * builds new objects for the four hierarchy slots.
 */
namespace AccompanyPC.Models
{
    public class ACCoCompany
    {
        /// <summary>
        /// copyFrom does not copy sql_result, sql_msg or isUserUpdated, so after a copy they keep
        /// this instance's values.
        /// </summary>
        public bool sql_result { get; set; }
        public string sql_msg { get; set; }
        public bool isUserUpdated { get; set; } = false;

        public int co_id { get; set; } = 0;
        /// <summary>
        /// Checks from the lowest tier upward and returns the first slot whose co_id is above zero,
        /// falling back to 본사 when none is. For example, coMember.co_id = 0 and coJisa.co_id = 7
        /// gives 지사, whatever coCenter holds. coMember must be non-null, since it is always read.
        /// coJisa and coCenter are read only when the earlier checks fail.
        /// </summary>
        public CoLevel co_level
        {
            get
            {
                if (coMember.co_id > 0)
                    return CoLevel.회원사;
                if (coJisa.co_id > 0)
                    return CoLevel.지사;
                if (coCenter.co_id > 0)
                    return CoLevel.센타;
                return CoLevel.본사;
            }
        }
        /// <summary>
        /// co_level never looks at coGroup; only copyFrom reads it.
        /// </summary>
        public CoInfo coGroup { get; set; }
        public CoInfo coCenter { get; set; }
        public CoInfo coJisa { get; set; }
        public CoInfo coMember { get; set; }
        public int call_group { get; set; } = 0;
        public string CenterName { get; set; }
        public int active { get; set; } = 0;
        public string active_name { get; set; }
        public string co_name { get; set; }
        public string business_number { get; set; }
        public string address { get; set; }
        public string address_detail { get; set; }
        public string ceo { get; set; }
        public string tel { get; set; }
        public string fax { get; set; }
        public string email { get; set; }
        public string photo_url { get; set; }
        public int call_money { get; set; } = 0;
        public int base_charge { get; set; } = 0;
        public int base_time { get; set; } = 0;
        public int over_charge { get; set; } = 0;
        public int over_time { get; set; } = 0;
        public int add_charge { get; set; } = 0;
        public int add_time { get; set; } = 0;
        public float manager_commission_rate { get; set; } = 0;
        public int commission { get; set; } = 0;
        public float with_holding_tex { get; set; } = 0;
        public string bill_encodekey { get; set; }
        public string bill_mid { get; set; }
        public string bill_cancelpwd { get; set; }
        public string reg_dt { get; set; }
        public string update_dt { get; set; }
        public int user_id { get; set; } = 0;
        public string user_name { get; set; }

        /// <summary>
        /// Copies every data field from a, but creates new CoInfo objects for the four hierarchy
        /// slots. Later edits to this instance's slots therefore leave a unchanged. All four of a's
        /// slots must be non-null, because each one is dereferenced.
        /// </summary>
        internal void copyFrom(ACCoCompany a)
        {
            this.co_id = a.co_id;
            // Only co_id and co_name move into the new CoInfo; any other members CoInfo may have
            // start at their defaults.
            this.coGroup = new Models.CoInfo { co_id = a.coGroup.co_id, co_name = a.coGroup.co_name };
            this.coCenter = new Models.CoInfo { co_id = a.coCenter.co_id, co_name = a.coCenter.co_name };
            this.coJisa = new Models.CoInfo { co_id = a.coJisa.co_id, co_name = a.coJisa.co_name };
            this.coMember = new Models.CoInfo { co_id = a.coMember.co_id, co_name = a.coMember.co_name };
            this.call_group = a.call_group;
            this.CenterName = a.CenterName;
            this.active = a.active;
            this.active_name = a.active_name;
            this.co_name = a.co_name;
            this.business_number = a.business_number;
            this.address = a.address;
            this.address_detail = a.address_detail;
            this.ceo = a.ceo;
            this.tel = a.tel;
            this.fax = a.fax;
            this.email = a.email;
            this.photo_url = a.photo_url;
            this.call_money = a.call_money;
            this.base_charge = a.base_charge;
            this.base_time = a.base_time;
            this.over_charge = a.over_charge;
            this.over_time = a.over_time;
            this.add_charge = a.add_charge;
            this.add_time = a.add_time;
            this.manager_commission_rate = a.manager_commission_rate;
            this.commission = a.commission;
            this.with_holding_tex = a.with_holding_tex;
            this.bill_encodekey = a.bill_encodekey;
            this.bill_mid = a.bill_mid;
            this.bill_cancelpwd = a.bill_cancelpwd;
            this.reg_dt = a.reg_dt;
            this.update_dt = a.update_dt;
            this.user_id = a.user_id;
            this.user_name = a.user_name;
        }
    }

}
