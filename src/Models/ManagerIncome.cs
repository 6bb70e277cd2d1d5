/*
 * Row of a manager's income summary whose properties render date, count, cost and receipts as text
 * with plain ToString, zeros included.
 */
namespace AccompanyPC.Models
{
	public class ManagerIncome
	{
		public string dt;
        public int count;
        public int cost;
        public int receipts;

		// Datagrid 출력용
		public string Date { get { return dt; } }
		public string Count { get { return count.ToString(); } }
		public string Cost { get { return cost.ToString(); } }
		public string Receipts { get { return receipts.ToString(); } }
	}
}
