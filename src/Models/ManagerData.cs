/*
 * Record for one manager: identity, contact, licence flags, insurance, image URLs, branch, virtual
 * and withdrawal account details, mileage and registration time, all held as public fields.
 */
using System;
using AccompanyPC.Common;

namespace AccompanyPC.Models
{
    public class ManagerData
    {
        public int no;
        public int co_id;
        public int manager_id;
        public int state;
        public string name;
		public string tel;

		/// <summary>
		/// Tel returns the number only after the Encrypt extension from AccompanyPC.Common is
		/// applied, while the tel field keeps the value as assigned.
		/// </summary>
		public string Tel { get { return tel.Encrypt(); } }
		public string jumin_no;
        public string gender;
        public string address;
        public string address_detail;
        public string email;
        public bool license_self;
        public bool license_nurse;
        public bool license_nurse_assistant;
        public bool license_social_worker;
        public bool license_care_worker;
        public string license_other;
        public int insurance_type;
        public string insurance_number;
        public string insurance_start;
        public string insurance_end;
        public string introduce;
        public string photo_url;
        public string id_card_url;
        public string id_card_face_url;
        public string my_face_icon_url;
        public int branch_id;
        public string branch_name;
        public int virtual_account_id;
        public string virtual_account_name;
        public string withdrawal_account_bank;
        public string withdrawal_account_no;
        public string withdrawal_account_name;
        public int mileage;
        public DateTime reg_dt;
    }
}
