/*
 * Row of one manager's account book, with raw fields plus display properties that group positive
 * money values with N0.
 */
namespace AccompanyPC.Models
{
    public class ManagerIndividualAccountBook
    {
        public int manager_id;
        public string type_string;
        public int amount;
        public string amount_dt;
        public int co_uid;
		public string remark;
        public string sub_type;
		public int sum_total;

		// Datagrid 출력용
		public int ManagerId { get { return manager_id; } }
		public string TypeString { get { return type_string; } }
		/// <summary>
		/// Only positive amounts are shown; zero and negative amounts both give an empty string, as
		/// this row has no separate withdrawal column.
		/// </summary>
		public string Amount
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
	}
}
