using System;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace AccompanyPC.Tests
{
    /// <summary>
    /// Two managers, their orders over 2019-03 .. 2019-05 and their money-book entries, stored once for the
    /// settlement reports (rows straight into the shared tables, with parameters).
    /// </summary>
    public class ManagerCalcData
    {
        /// <summary>
        /// End leaves out the 2019-05-01 order. Every test reads this one range.
        /// </summary>
        public const string Start = "2019-03-01", End = "2019-04-30";
        public readonly int M1, M2;
        public readonly int[] Orders;

        public ManagerCalcData()
        {
            M1 = Insert("INSERT INTO CO_MANAGER (co_id, state, name) VALUES (4, 1, @p0)", "정산김");
            M2 = Insert("INSERT INTO CO_MANAGER (co_id, state, name) VALUES (4, 1, @p0)", "정산이");
            // manager, state, accompany_dt, end time, cost, add_cost, commission, add_commission, tax, add_tax, deposit, add_deposit
            object[][] orders =
            {
                new object[] { M1, 5, "2019-03-15", "11:00", 30000, 0, 6000, 0, 990, 0, 23010, 0 },
                new object[] { M1, 5, "2019-04-02", "11:00", 45000, 15000, 9000, 3000, 1485, 495, 34515, 11505 },
                new object[] { M1, 5, "2019-04-02", "15:00", 30000, 0, 6000, 0, 990, 0, 23010, 0 },
                new object[] { M1, 3, "2019-04-03", "11:00", 30000, 0, 6000, 0, 990, 0, 23010, 0 },
                new object[] { M1, 6, "2019-04-04", "11:00", 30000, 0, 6000, 0, 990, 0, 23010, 0 },
                new object[] { M2, 5, "2019-04-02", "13:00", 40000, 0, 8000, 0, 1320, 0, 30680, 0 },
                new object[] { M1, 5, "2019-05-01", "11:00", 30000, 0, 6000, 0, 990, 0, 23010, 0 },
            };
            // Orders keeps the ids in row order, and tests refer to them by index. Each deposit is
            // cost − 20% commission − 3.3% tax: 30000 − 6000 − 990 = 23010.
            Orders = orders.Select(o => Insert(
                "INSERT INTO ACCo_Order (co_id, manager_id, state, accompany_dt, accompany_time_start, accompany_time_end, cost, add_cost, "
                + "commission, add_commission, withholding_tex, add_withholding_tex, final_deposit, add_final_deposit, hospital_address, meeting_address) "
                + "VALUES (4, @p0, @p1, @p2, '09:00', @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, '정산병원', '정산집')", o)).ToArray();
            // the money book: one entry of each kind but order revenue (which the completed orders give)
            object[][] book =
            {
                new object[] { M1, 40, "충전", 50000, "2019-03-10" }, new object[] { M1, 0, "", 10000, "2019-03-20" },
                new object[] { M1, 10, "", -20000, "2019-04-05" }, new object[] { M1, 30, "", -5000, "2019-04-06" },
                new object[] { M1, 1, "", 1000, "2019-04-07" }, new object[] { M1, 11, "", -30000, "2019-04-08" },
                new object[] { M1, 21, "", -30000, "2019-04-09" }, new object[] { M1, 31, "", 2000, "2019-04-10" },
                new object[] { M1, 41, "", 3000, "2019-04-11" }, new object[] { M2, 40, "충전", 7000, "2019-04-05" },
            };
            // The book entries fall between the order dates, so the running totals interleave both
            // kinds by date.
            foreach (var b in book)
                Insert("INSERT INTO CO_MANAGER_SAVE_MONEY (manager_id, type, sub_type, amount, remark, reg_dt) VALUES (@p0, @p1, @p2, @p3, '', @p4)", b);
        }

        private static int Insert(string sql, params object[] args)
        {
            var conn = new SQLHelper().SQLCONN;
            using (conn)
            using (var cmd = new SqlCommand(sql + "; SELECT LAST_INSERT_ID()", conn))
            {
                for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i]);
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }
    }

    /// <summary>
    /// The settlement tabs' report calls (ManagerCalcTab's five sub-tabs and ManagerAccountBookTab) on the stored
    /// orders and money-book entries.
    /// </summary>
    public class ManagerCalcTests : IClassFixture<ManagerCalcData>
    {
        /// <summary>
        /// xUnit builds ManagerCalcData once for the class, so the rows are inserted once and
        /// shared by every test here.
        /// </summary>
        private readonly ManagerCalcData d;
        public ManagerCalcTests(ManagerCalcData d) { this.d = d; }

        [Fact]
        public void SettlementScreenListsEveryManager()
        {
            var list = TestDb.Db.Manager.GetManagerCalcList(center_id: 0, jisa_id: 0, co_id: 0, member_id: 0);

            Assert.Equal(new[] { "정산김", "정산이" }, list.Where(m => m.manager_id == d.M1 || m.manager_id == d.M2).Select(m => m.name));
        }

        /// <summary>
        /// State 3 is in progress, 5 is complete, and 6 matches neither box. With both boxes ticked
        /// the state-6 order drops out; with none, every order of the manager in range is listed.
        /// </summary>
        [Theory]
        [InlineData(false, false, new[] { 0, 1, 2, 3, 4 })]
        [InlineData(true, false, new[] { 3 })]
        [InlineData(false, true, new[] { 0, 1, 2 })]
        [InlineData(true, true, new[] { 0, 1, 2, 3 })]
        public void OrderListKeepsTheOrdersTheProgressAndCompleteBoxesAskFor(bool 진행, bool 완료, int[] orders)
        {
            var list = TestDb.Db.SQL.ReportOrderManager(d.M1, ManagerCalcData.Start, ManagerCalcData.End, 진행, 완료);

            Assert.Equal(orders.Select(i => d.Orders[i]), list.Select(o => o.order_id));
            Assert.All(list, o => Assert.Equal("정산병원", o.hospital_address));
        }

        [Fact]
        public void IncomeTabSumsTheCompletedOrdersByDay()
        {
            var rows = TestDb.Db.Manager.GetReportManagerIncome(d.M1, ManagerCalcData.Start, ManagerCalcData.End);

            // Cost includes add_cost, and receipts add both deposits: 45000 + 15000 + 30000 =
            // 90000 and 34515 + 11505 + 23010 = 69030. The state 3 and 6 orders are not counted.
            Assert.Equal(new[] { "2019-03-15/1/30000/23010", "2019-04-02/2/90000/69030" },
                rows.Select(r => $"{r.dt}/{r.count}/{r.cost}/{r.receipts}"));
        }

        [Fact]
        public void MonthTabSumsTheCompletedOrdersByMonth()
        {
            var rows = TestDb.Db.Manager.GetReportManagerMonthAccount(d.M1, ManagerCalcData.Start, ManagerCalcData.End);

            // For April, commission is 9000 + 3000 + 6000 = 18000 and tax is 1485 + 495 + 990 =
            // 2970.
            Assert.Equal(new[] { "2019-03/1/30000/23010/6000/990", "2019-04/2/90000/69030/18000/2970" },
                rows.Select(r => $"{r.month_dt}/{r.count}/{r.cost}/{r.income}/{r.commission}/{r.taxpay}"));
        }

        [Fact]
        public void CompleteCountTabCountsTheCompletedOrdersByDay()
        {
            var rows = TestDb.Db.Manager.GetReportManagerCompleteCount(d.M1, ManagerCalcData.Start, ManagerCalcData.End);

            // sum_total runs across days (1, then 1 + 2 = 3), and remark joins that day's order
            // ids.
            Assert.Equal(new[] { $"2019-03-15/1/1/{d.Orders[0]}", $"2019-04-02/2/3/{d.Orders[1]},{d.Orders[2]}" },
                rows.Select(r => $"{r.amount_dt}/{r.amount}/{r.sum_total}/{r.remark}"));
        }

        [Fact]
        public void AccountBookWithNoBoxTickedListsEveryEntryWithTheRunningTotal()
        {
            var all = TestDb.Db.Manager.GetReportManagerAllAccountBook(ManagerCalcData.Start, ManagerCalcData.End, 0,
                false, false, false, false, false, false, false, false, false, false);
            var one = TestDb.Db.Manager.GetReportManagerIndividualAccountBook(d.M1, ManagerCalcData.Start, ManagerCalcData.End,
                false, false, false, false, false, false, false, false);

            var mine = all.Where(r => r.manager_id == d.M1).ToList();
            // Nine book entries plus three completed orders. The running total goes 50000, + 23010
            // = 73010, + 10000 = 83010, + 46020 = 129030, + 23010 = 152040.
            Assert.Equal(12, mine.Count);
            Assert.Equal(new[] { 50000, 73010, 83010, 129030, 152040 }, mine.Take(5).Select(r => r.sum_total));
            // The kind (충전, 증정) too, which IndividualAccountBook's SubType column shows.
            Assert.Equal(mine.Select(r => r.type_string + r.sub_type + r.amount + "/" + r.sum_total), one.Select(r => r.type_string + r.sub_type + r.amount + "/" + r.sum_total));
            Assert.Equal("충전", one[0].SubType);
            var order = mine[3];
            // An order entry merges cost and add_cost (60000), both commissions (12000) and both
            // deposits (34515 + 11505 = 46020).
            Assert.Equal(("Order revenue", 46020, "정산집", "정산병원", 60000, 12000), (order.type_string, order.amount, order.meeting, order.hospital, order.cost, order.commission));
            Assert.Equal(("정산이", 7000), all.Where(r => r.manager_id == d.M2 && r.type_string == "Top-up").Select(r => (r.name, r.amount)).Single());
        }

        [Fact]
        public void DepositIsATopUpInTheAccountBook()
        {
            string today = DateTime.Today.ToString("yyyy-MM-dd");
            Assert.True(TestDb.Db.Manager.ManagerSaveMoney(d.M2, 0, 12000, "정산충전").result);

            var rows = TestDb.Db.Manager.GetReportManagerIndividualAccountBook(d.M2, today, today,
                false, false, false, false, true, false, false, false);

            // sum_total starts from M2's entries before the range, the completed order's 30680 and
            // the 7000 top-up, and then adds this 12000.
            Assert.Equal(("Top-up", 12000, "정산충전", 30680 + 7000 + 12000), rows.Select(r => (r.type_string, r.amount, r.remark, r.sum_total)).Single());
        }

        /// <summary>The same box (in the pages' order) keeps the same kind on the all-managers page and the individual tab.</summary>
        [Theory]
        [InlineData(0, "Income", 1)]
        [InlineData(1, "Expense", 1)]
        [InlineData(2, "Order revenue", 3)]
        [InlineData(3, "Order refund", 1)]
        [InlineData(4, "Top-up", 1)]
        [InlineData(5, "Adjustment", 1)]
        [InlineData(6, "Settlement application", 1)]
        [InlineData(7, "Settlement processed", 1)]
        [InlineData(8, "Goal revenue", 1)]
        [InlineData(9, "Goal flow", 1)]
        public void AccountBookBoxKeepsItsKindOnBothPages(int box, string kind, int count)
        {
            // Exactly one box is ticked per case. Order revenue lists the three completed orders
            // in range.
            var b = Enumerable.Range(0, 10).Select(i => i == box).ToArray();

            var all = TestDb.Db.Manager.GetReportManagerAllAccountBook(ManagerCalcData.Start, ManagerCalcData.End, 0,
                b[0], b[1], b[2], b[3], b[4], b[5], b[6], b[7], b[8], b[9]).Where(r => r.manager_id == d.M1).ToList();
            Assert.Equal(Enumerable.Repeat(kind, count), all.Select(r => r.type_string));
            // The individual tab takes only eight boxes, so boxes 8 and 9 are checked on the
            // all-managers page only.
            if (box >= 8) return;
            var one = TestDb.Db.Manager.GetReportManagerIndividualAccountBook(d.M1, ManagerCalcData.Start, ManagerCalcData.End,
                b[0], b[1], b[2], b[3], b[4], b[5], b[6], b[7]);
            Assert.Equal(all.Select(r => r.type_string + r.amount + "/" + r.sum_total), one.Select(r => r.type_string + r.amount + "/" + r.sum_total));
        }
    }
}
