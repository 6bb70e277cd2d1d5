/*
 * Row of an all-managers account book: public fields hold raw values, and read-only properties
 * turn them into display strings, where money columns are grouped with N0 and left blank instead
 * of showing zero or less.
 */
using System;

namespace AccompanyPC.Models
{
	public class ManagerAllAccountBook
	{
		public int manager_id;
		public string name;
		public string type_string;
		public int amount;
		public string amount_dt;
		public int co_uid;
		public string remark;
		public string sub_type;
		public int sum_total;
		public string meeting;
		public string meeting_detail;
		public string hospital;
		public string hospital_detail;
		public int cost;
		public int commission;

		// Datagrid 출력용
		public int ManagerId { get { return manager_id; } }
		public string Name { get { return name; } }
		public string TypeString { get { return type_string; } }
		/// <summary>
		/// Positive amounts show here and negative ones under Withdrawal, so a row fills at most
		/// one of the two; e.g. -3000 gives Withdrawal "3,000" under comma grouping, and 0 leaves
		/// both blank.
		/// </summary>
		public string Deposit
		{
			get
			{
				if (amount > 0)
				{
					return amount.ToString("N0");
				}
				return "";
			}
		}
		public string Withdrawal
		{
			get
			{
				if (amount < 0)
				{
					// Math.Abs throws OverflowException for int.MinValue, which has no positive
					// int counterpart.
					int abs = Math.Abs(amount);
					return abs.ToString("N0");
				}
				return "";
			}
		}
		public string AmountDt { get { return amount_dt; } }
		public int CoUid { get { return co_uid; } }
		public string Remark { get { return remark; } }
		public string SubType { get { return sub_type; } }
		public string SumTotal
		{
			get
			{
				if (sum_total > 0)
				{
					return sum_total.ToString("N0");
				}
				return "";
			}
		}
		public string Meeting { get { return meeting; } }
		public string MeetingDetail { get { return meeting_detail; } }
		public string Hospital { get { return hospital; } }
		public string HospitalDetail { get { return hospital_detail; } }
		public string Cost
		{
			get
			{
				if (cost > 0)
				{
					return cost.ToString("N0");
				}
				return "";
			}
		}
		public string Commission
		{
			get
			{
				if (commission > 0)
				{
					return commission.ToString("N0");
				}
				return "";
			}
		}
	}
}
