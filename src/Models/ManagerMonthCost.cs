/*
 * Row of a manager's monthly totals: month, count, cost, income, commission and tax paid.
 */
namespace AccompanyPC.Models
{
	public class ManagerMonthCost
	{
		public string month_dt;
        public int count;
        public int cost;
        public int income;
        public int commission;
        public int taxpay;

		// Datagrid 출력용
		public string MonthDt { get { return month_dt; } }
		/// <summary>
		/// Count stays an int, while each money property returns an N0-grouped string, or an empty
		/// one at zero or below, e.g. 1234567 gives "1,234,567" under comma grouping.
		/// </summary>
		public int Count { get { return count; } }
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
		public string Income
		{
			get
			{
				if (income> 0)
				{
					return income.ToString("N0");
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
		public string TaxPay
		{
			get
			{
				if (taxpay > 0)
				{
					return taxpay.ToString("N0");
				}
				return "";
			}
		}
	}
}
