/*
 * Manager record model that holds raw field values and derives display strings from them. These
 * include a masked phone number, a masked resident number, a license summary, label-prefixed
 * insurance, branch and registration texts, and grouped mileage. The attributes set each
 * property's visibility, category, display name and description for components that read them,
 * such as a property grid. The int state and the ManagerState state_name share one stored value,
 * so setting either one changes the other.
 */
using System;
using System.ComponentModel;
using System.Text;
using AccompanyPC.Common;

namespace AccompanyPC.Models
{
	/// <summary>
	/// 매니저 정보 모델
	/// </summary>
	public class ACCoManager
    {
		// 매니저 고유번호
		[Browsable(false)]
        public int no { get; set; }

		// 지사 ID
		public int center_id { get; set; }
		// 지사 명
		public string center_name { get; set; }

		// 권역ID
		public int jisa_id { get; set; }
		// 권역 명
		public string jisa_name { get; set; }

		// 회원ID
		public int member_id { get; set; }
		// 회원 명
		public string member_name { get; set; }

		//매니저아이디
		public int manager_id { get; set; }

		// 상태 코드
		[Browsable(false)]
		public int state 
        { 
            // state has no storage of its own: reading it casts state_name to int, and writing it
            // casts the int back to ManagerState. An int with no named enum member is still
            // accepted and kept as that number.
            get => (int)state_name; 
            set => state_name = (ManagerState)value; 
        }

		//상태이름
		[Category("매니저정보"), DisplayName("인증상태"), Description("매니저의 인증상태 정보입니다.")]
		public ManagerState state_name { get; set; }

		//매니저-이름
		[Browsable(true), DisplayName("매니저이름"), Description("매니저 이름입니다."), Category("매니저정보")]
        public string name { get; set; }

		// 연락처
        [Browsable(true), Category("매니저정보"), Description("매니저의 연락처 정보 입니다."), DisplayName("연락처")]
		public string tel { get; set; }

		/// <summary>
		/// Unlike tel_star, this has no try/catch, so any exception from the phone formatting
		/// reaches the caller.
		/// </summary>
		public string Tel => tel.GetPhoneAsString();

		// 연락처
		[Browsable(false), Category("매니저정보"), Description("매니저의 연락처 정보 입니다."), DisplayName("연락처(별)")]
		public string tel_star
		{
			get
			{
				string s = string.Empty;
				// Any exception from the masking, such as one caused by tel being null, is
				// swallowed, and the getter returns the empty string.
				try
				{
					s = tel.GetPhoneAsStarString();
				}
				catch
				{
				}
				return s;
			}
		}


		// 성별
		[Browsable(true), Category("매니저정보"), Description("매니저의 성별 정보 입니다."), DisplayName("성별")]
		public string gender { get; set; }

		// 주민등록번호
		[DisplayName("주민등록번호"), Browsable(true), Category("매니저정보"), Description("매니저의 주민등록번호 정보 입니다.")]
		public string jumin_no { get; set; }

		// 주민등록번호
		[DisplayName("주민등록번호(별)"), Description("매니저의 주민등록번호 정보 입니다."), Category("매니저정보"), Browsable(false)]
		public string jumin_no_star
		{
			get
			{
				string s = string.Empty;
				try
				{
					s = jumin_no.Length > 6 ? $"{gender}/{jumin_no.Substring(0, 6)}/*******" : jumin_no + "/*******";
				}
				catch
				{
				}
				return s;
			}
		}

		// 주소
		[Browsable(true), Description("매니저 주소정보입니다."), Category("매니저정보"), DisplayName("주소")]
		public string address { get; set; }

		// 상세 주소
		[DisplayName("상세주소"), Browsable(true), Description("매니저의 주소정보입니다."), Category("매니저정보")]
		public string address_detail { get; set; }

		// 메일주소
		[Description("매니저의 이메일 정보 입니다."), DisplayName("이메일"), Category("매니저정보"), Browsable(true)]
		public string email { get; set; }

		// 동행자격증
		[DisplayName("동행자격증"), Browsable(true), Category("매니저정보"), Description("매니저의 이메일 정보 입니다.")]
		public bool license_self { get; set; } = false;

		// 간호사
		[Description("매니저의 간호사 정보 입니다."), DisplayName("간호사"), Browsable(true), Category("매니저정보")]
		public bool license_nurse { get; set; } = false;

		// 간호보조사
		[Description("매니저의 간호보조사 정보 입니다."), DisplayName("간호보조사"), Browsable(true), Category("매니저정보")]
		public bool license_nurse_assistant { get; set; } = false;

		// 사회복지사
		[Browsable(true), DisplayName("사회복지사"), Category("매니저정보"), Description("매니저의 사회복지사 정보 입니다.")]
		public bool license_social_worker { get; set; } = false;

		// 요양보호사
		[Browsable(true), DisplayName("요양보호사"), Category("매니저정보"), Description("매니저의 요양보호사 정보 입니다.")]
		public bool license_care_worker { get; set; } = false;

		// 자격증리스트
		public string license
        {
            get
            {
                // Builds a space-separated summary in a fixed order: self, nurse, nurse assistant,
                // social worker, care worker, then other. For example, only license_nurse and
                // license_care_worker set gives "간호사 요양보호사 ", with a trailing space.
                StringBuilder sb = new StringBuilder();

                if (license_self)
                    sb.Append("동행 ");
                if (license_nurse)
                    sb.Append("간호사 ");
                if (license_nurse_assistant)
                    sb.Append("간호보조사 ");
                if (license_social_worker)
                    sb.Append("사회복지사 ");
                if (license_care_worker)
                    sb.Append("요양보호사 ");
                // The other-license text is appended only if something remains after removing
                // every "없음". So "없음" alone adds nothing, but "없음 X" appends the whole original
                // string. A null license_other throws here, uncaught, because the initializer only
                // sets the default.
                if (this.license_other.Replace("없음", "").Length > 0)
                    sb.Append("기타: " + license_other);

                return sb.ToString() ?? "";
            }
        }

		// 기타자격증
		[Category("매니저정보"), Description("매니저의 기타자격증 정보 입니다."), DisplayName("기타자격증"), Browsable(true)]
		public string license_other { get; set; } = "";

		// 보험유형
		[Browsable(true), Category("매니저정보"), Description("매니저의 보험유형코드 정보 입니다."), DisplayName("보험유형")]
		public int insurance_type { get; set; }
		// 보험번호
		public string insurance_number { get; set; }
		// 계약시작일
		public string insurance_start { get; set; }
		// 계약종료일
		public string insurance_end { get; set; }
		// 보험이름
		[Browsable(true), DisplayName("보험유형"), Description("매니저의 보험유형 정보 입니다."), Category("매니저정보")]
		public string insurance_name { get; set; }

		/// <summary>
		/// Label text for display that prefixes the insurance name.
		/// </summary>
		public string insurance_name_show
		{
			get
			{
				// String concatenation treats a null insurance_name as empty, so a null name
				// yields the prefix alone rather than this fallback text.
				string insuranceName = "보험이력없음";
				try
				{
					insuranceName = "보험가입이력: " + this.insurance_name;
				}
				catch (Exception)
				{
				}
				return insuranceName;
			}
		}

		// 자기소개서
		[DisplayName("자기소개서"), Category("매니저정보"), Browsable(true), Description("매니저의 자기소개서 정보 입니다.")]
		public string introduce { get; set; }
		[Browsable(true), Description("이미지 URL 정보 입니다."), DisplayName("이미지URL"), Category("매니저정보")]
		public string photo_url { get; set; }
		[Description("매니저의 자기소개서 정보 입니다."), Browsable(true), Category("매니저정보"), DisplayName("신분증")]
		public string id_card_url { get; set; }
		[Category("매니저정보"), Browsable(true), Description("매니저의 자기소개서 정보 입니다."), DisplayName("자기소개서")]
		public string id_card_face_url { get; set; }
		[Category("매니저정보"), Description("매니저의 자기소개서 정보 입니다."), Browsable(true), DisplayName("자기소개서")]
		public string my_face_icon_url { get; set; }
		// 소속지부
		[Description("매니저의 소속지부코드 정보 입니다."), DisplayName("소속지부코드"), Browsable(true), Category("매니저정보")]
		public int branch_id { get; set; }
		[Description("매니저의 소속지부명 정보 입니다."), DisplayName("소속지부명"), Browsable(true), Category("매니저정보")]
		public string branch_name { get; set; }

		/// <summary>
		/// Label text for display. A null branch_name concatenates as empty, leaving only the
		/// prefix.
		/// </summary>
		public string branch_name_show
		{
			get => "소속지부: " + this.branch_name;
		}

		// 가상계좌번호 고유번호
		[DisplayName("가상계좌번호코드"), Browsable(true), Category("매니저정보"), Description("매니저의 가상계좌번호코드 정보 입니다.")]
		public int virtual_account_id { get; set; }
		// 어플리케이션페이 가상계좌번호
		[DisplayName("가상계좌번호"), Browsable(true), Category("매니저정보"), Description("매니저의 가상계좌번호 정보 입니다.")]
		public string virtual_account_name { get; set; }

		// 출금통장명
		[DisplayName("은행명"), Browsable(true), Category("매니저정보"), Description("매니저의 출금통장 은행명 정보 입니다.")]
		public string withdrawal_account_bank { get; set; }
		// 출금통장 계좌번호
		[DisplayName("계좌번호"), Category("매니저정보"), Browsable(true), Description("매니저의 출금통장  계좌번호 정보 입니다.")]
		public string withdrawal_account_no { get; set; }
		// 출금통장 예금주명
		[DisplayName("예금자명"), Browsable(true), Category("매니저정보"), Description("매니저의 출금통장 예금자명 정보 입니다.")]
		public string withdrawal_account_name { get; set; }

		// 마일리지
		[Category("매니저정보"), DisplayName("마일리지"), Description("매니저의 마일리지 정보 입니다."), Browsable(true)]
		public int mileage { get; set; }
		
		/// <summary>
		/// "N0" rounds to no decimals and adds the current culture's group separators; 1234567
		/// gives "1,234,567" where the comma is the separator.
		/// </summary>
		public string Mileage => this.mileage.ToString("N0");

		// 가입일
		[Description("매니저의 등록일 정보 입니다."), DisplayName("등록일"), Browsable(true), Category("매니저정보")]
		public DateTime reg_dt { get; set; }
		/// <summary>
		/// Label text for display built from reg_dt.
		/// </summary>
		public string reg_dt_show
		{
			get
			{
				string r = "등록일시정보 없음";
				try
				{
					// The format gives a four-digit year, a 24-hour clock and no seconds. reg_dt
					// is a value type, so an unset value formats as year 0001 rather than falling
					// back to the no-data text.
					r = "등록일시: " + this.reg_dt.ToString("yyyy-MM-dd HH:mm");
				}
				catch (Exception)
				{
				}
				return r;
			}
		}

		/// <summary>
		/// Same timestamp as reg_dt_show but with no label text, for places that need the bare
		/// value.
		/// </summary>
		public string reg_dt_show_lv
		{
			get
			{
				string r = "";
				try
				{
					// The format string is fixed, so ToString returns a non-null string here, and
					// the empty-string start value is only what remains if formatting throws.
					r = this.reg_dt.ToString("yyyy-MM-dd HH:mm") ?? "";
				}
				catch (Exception)
				{
				}
				return r;
			}
		}
	}
}
