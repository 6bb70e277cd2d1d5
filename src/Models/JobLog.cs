/*
 * Plain data holder for one job-log entry: number, job, memo, user name and registration time as
 * text.
 */
using System.Data.SqlClient;
using AccompanyPC.Common;

namespace AccompanyPC.Models
{
	public class JobLog
    {
		public int nid { get; set; }
		public string job { get; set; }
		public string memo { get; set; }
		public string user_name { get; set; }

		public string reg_dt { get; set; }
    }
}
