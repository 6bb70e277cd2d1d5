/*
 * Holds one user account record: login details, contact fields, state and role, the four
 * organization tiers, and a few result flags. Most properties are plain get/set pairs over private
 * fields; the component-model attributes on some decide whether and how they show in a property
 * grid, and the rest show with default settings. co_level is the only derived value, worked out on
 * each read from the tier objects. setValue copies most fields from another instance onto this
 * one, so a single object can be refreshed in place.
 */
using System.Windows;
using System.ComponentModel;


using Newtonsoft.Json;

using System.Runtime.CompilerServices;
using AccompanyPC.Dialog;


namespace AccompanyPC.Models
{
    public class ACCoUser
    {
        /// <summary>
        /// Plain carriers with no logic in this class; setValue does not copy them, nor
        /// isUserUpdated.
        /// </summary>
        private bool m_sql_result;
        private string m_sql_msg;

        private bool m_isUserUpdated;

        private int m_no;
        private int m_user_id;

        private int m_co_id;
        /// <summary>
        /// The constructor leaves all four tiers null, so coMember, and then coJisa and coCenter as
        /// they are reached, must be assigned before co_level is read.
        /// </summary>
        private CoInfo m_coGroup;
        private CoInfo m_coCenter;
        private CoInfo m_coJisa;
        private CoInfo m_coMember;
        private string m_user_key;
        private string m_login_id;
        private string m_login_pw;
        private int m_state;
        private string m_state_name;

        private string m_user_name;
        private string m_address;
        private string m_address_detail;
        private string m_email;
        private string m_tel;

        private int m_role;
        private string m_role_name;

        private bool m_check_pw;

        private string m_reg_dt;

        public ACCoUser()
        {
        }



        public bool sql_result
        {
            get { return m_sql_result; }
            set { m_sql_result = value; }
        }
        public string sql_msg
        {
            get { return m_sql_msg; }
            set { m_sql_msg = value; }
        }

        public bool isUserUpdated
        {
            get { return m_isUserUpdated; }
            set { m_isUserUpdated = value; }
        }

        /// <summary>
        /// Hidden from the property grid, and not copied by setValue, so a refreshed object keeps
        /// its own number.
        /// </summary>
        [Browsable(false)]
        public int no
        {
            get { return m_no; }
            set { m_no = value; }
        }
        public int user_id
        {
            get { return m_user_id; }
            set { m_user_id = value; }
        }

        /// <summary>
        /// Read-only and computed on every read, so it follows any later change to the tier objects
        /// and needs no field of its own.
        /// </summary>
        public CoLevel co_level
        {
            get
            {
                CoLevel ret;
                
                // Checked deepest tier first: the first tier with co_id above zero wins. For
                // example, member 0, jisa 12, center 3 gives 지사. Zero or negative ids count as
                // unset, and coGroup is never read, so all unset gives 본사.
                if (this.coMember.co_id > 0)
                    ret = CoLevel.회원사;
                else if (this.coJisa.co_id > 0)
                    ret = CoLevel.지사;
                else if (this.coCenter.co_id > 0)
                    ret = CoLevel.센타;
                else
                    ret = CoLevel.본사;

                return ret;
            }
        }

        /// <summary>
        /// Separate from the tier objects: co_level never looks at it, and setValue does not copy
        /// it.
        /// </summary>
        public int co_id
        {
            get {return m_co_id;}
            set { m_co_id = value; }
        }
        public CoInfo coGroup
        {
            set { m_coGroup = value; }
            get { return m_coGroup; }
        }
        public CoInfo coCenter
        {
            set { m_coCenter = value; }
            get {return m_coCenter;}
        }
        public CoInfo coJisa
        {
            set { m_coJisa = value; }
            get { return m_coJisa; }
        }
        public CoInfo coMember
        {
            set { m_coMember = value; }
            get { return m_coMember; }
        }
        /// <summary>
        /// Not copied by setValue, so it keeps its earlier value after a refresh.
        /// </summary>
        public string user_key
        {
            set { m_user_key = value; }
            get { return m_user_key; }
        }
        /// <summary>
        /// ReadOnly only stops editing in the property grid; code can still set it.
        /// </summary>
        [Category("접수자정보")]
        [Description("사용자 로그인 ID입니다.")]
        [ReadOnly(true)]
        [Browsable(true)]
        [DisplayName("로그인ID")]
        public string login_id
        {
            set { m_login_id = value; }
            get { return m_login_id; }
        }
        /// <summary>
        /// Hidden from the grid but still copied by setValue along with the other login fields.
        /// </summary>
        [Browsable(false)]
        public string login_pw
        {
            set { m_login_pw = value; }
            get { return m_login_pw; }
        }
        [Browsable(false)]
        public int state
        {
            set { m_state = value; }
            get { return m_state; }
        }
        [DisplayName("인증상태")]
        [Description("접수자의 인증상태 정보입니다.")]
        [Category("접수자정보")]
        public string state_name
        {
            set { m_state_name = value; }
            get { return m_state_name; }
        }

        [Browsable(true)]
        [Description("접수자 이름입니다.")]
        [DisplayName("접수자이름")]
        [Category("접수자정보")]
        public string user_name
        {
            set { m_user_name = value; }
            get { return m_user_name; }
        }
        [Browsable(true)]
        [DisplayName("주소")]
        [Description("접수자의 주소정보입니다.")]
        [Category("접수자정보")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public string address
        {
            set { m_address = value; }
            get { return m_address; }
        }
        [DisplayName("상세주소")]
        [Browsable(true)]
        [Category("접수자정보")]
        [Description("접수자의 주소정보입니다.")]
        public string address_detail
        {
            set { m_address_detail = value; }
            get { return m_address_detail; }
        }
        [Description("접수자의 이메일 정보 입니다.")]
        [Browsable(true)]
        [Category("접수자정보")]
        [DisplayName("이메일")]
        public string email
        {
            get { return m_email; }
            set { m_email = value; }
        }
        [Category("접수자정보")]
        [DisplayName("연락처")]
        [Description("접수자의 연락처 정보 입니다.")]
        [Browsable(true)]
        public string tel
        {
            set { m_tel = value; }
            get { return m_tel; }
        }

        [Browsable(false)]
        public int role
        {
            set { m_role = value; }
            get { return m_role; }
        }
        public string role_name
        {
            set { m_role_name = value; }
            get { return m_role_name; }
        }

        /// <summary>
        /// Not copied by setValue.
        /// </summary>
        [Browsable(false)]
        public bool check_pw
        {
            get { return m_check_pw; }
            set { m_check_pw = value; }
        }

        [Description("접수자의 등록일 정보 입니다.")]
        [DisplayName("등록일")]
        [Browsable(true)]
        [Category("접수자정보")]
        public string reg_dt
        {
            get { return m_reg_dt; }
            set { m_reg_dt = value; }
        }

        /// <summary>
        /// Copies 17 values from value onto this object; no, co_id, user_key, check_pw, sql_result,
        /// sql_msg and isUserUpdated are left as they were. The tier values are assigned as they
        /// are, not rebuilt. A null argument returns at once and changes nothing.
        /// </summary>
        public void setValue(ACCoUser value)
        {
            if (value == null) return;

            this.coGroup = value.coGroup;
            this.coCenter = value.coCenter;
            this.coJisa = value.coJisa;
            this.coMember = value.coMember;

            this.user_id = value.user_id;
            this.login_id = value.login_id;

            this.login_pw = value.login_pw;
            this.user_name = value.user_name;

            this.state = value.state;
            this.state_name = value.state_name;

            this.role = value.role;
            this.role_name = value.role_name;

            this.address = value.address;
            this.address_detail = value.address_detail;

            this.email = value.email;
            this.tel = value.tel;

            this.reg_dt = value.reg_dt;
        }
    }
}
