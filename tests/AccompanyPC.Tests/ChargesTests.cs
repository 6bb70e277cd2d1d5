using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using AccompanyPC.Common;
using AccompanyPC.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AccompanyPC.Tests
{
    /// <summary>
    /// ChargeDialog's jobs at the classes its handlers call: the charge lookup (SQLRepo.set_charge_info), the amounts
    /// and split (ChargeData), finishing an order (OrderCompleteReg), card pay and cancel as BillKeyManager and
    /// ChargeDialog send them (RestAPI against the billing stand-in) and the payment save (OrderPayChange/OrderAddPayChange).
    /// </summary>
    public class ChargesTests
    {
        private static readonly SQLHelper Sql = new SQLHelper();

        // An order as the board holds it after the visit: state 정산 (4).
        private static ACCoOrder NewOrder()
        {
            Sql.RunQueryEx("INSERT INTO ACCo_Order (co_id, state, guest_id, accompany_time_start, accompany_time_end) VALUES (4, 4, 0, '09:00', '11:00')");
            // Takes the highest id as the new row's id, which holds only while no other insert
            // into ACCo_Order lands between the two statements.
            var id = int.Parse(Sql.GetQueryToTable("SELECT MAX(order_id) AS id FROM ACCo_Order").Rows[0]["id"].ToString());
            // The card results start empty, so neither the base nor the added payment reads as
            // approved.
            return new ACCoOrder { co_id = 4, order_id = id, order_type_name = "병원동행", pay_card_result = "", add_pay_card_result = "" };
        }

        private static DataRow OrderRow(int orderId) => Sql.GetQueryToTable(
            "SELECT state, pay_cash, pay_card, add_pay_cash, add_pay_transfer, add_pay_card, add_pay_point FROM ACCo_Order WHERE order_id = " + orderId).Rows[0];

        /// <summary>
        /// 09:00 to 12:00 is 180 minutes, 60 over the 120 base, so two started 30-minute blocks:
        /// 30000 + 2 × 10000 = 50000. A span shorter than the base time still costs the full 30000.
        /// </summary>
        [Theory]
        [InlineData("09:00", "10:00", 60, 0, 0, 30000)]
        [InlineData("09:00", "12:00", 180, 60, 2, 50000)]
        public void ChargeForTheBookedSpanWithinAndOverTheBaseTime(string start, string end, int minutes, int over, int overCount, int total)
        {
            // As ChargeDialog's 차지 계산 looks it up, for the administrator's company (seeded: 30000 for 120 minutes,
            // then 10000 per started 30 minutes).
            TestDb.SignIn();
            var data = TestDb.Db.SQL.set_charge_info((int)TestDb.Db.SQL.CBranchInfo._id, start, end);

            Assert.True(data.result, data.msg);
            Assert.Equal(new[] { minutes, over, overCount, total, 30000, total - 30000 },
                new[] { data.totalMinutes, data.overMinute, data.overMinuteCount, data.totalPay, data.basePay, data.addPay });
            // Commission is a tenth of the total, and the tax is cut to an integer by the cast:
            // 30000 × 0.033 = 990 and 50000 × 0.033 = 1650.
            Assert.Equal(new[] { 120, 30000, 30, 10000, total / 10, (int)(total * 0.033m) },
                new[] { data.baseTime, data.baseCharge, data.overTime, data.overCharge, data.commissionPay, data.withHoldingTex });
            Assert.Equal(0.1, data.commission);
            Assert.Equal(0.033, data.with_holding_tex);
        }

        [Fact]
        public void ChargeLookupUsesTheSignedInUsersCompanyAndFailsWithoutSettings()
        {
            var user = TestDb.SignIn();

            Assert.Equal(user.co_id, TestDb.Db.SQL.CBranchInfo._id);
            // No charge row exists for company 999999, so the lookup reports failure with a
            // message instead of throwing.
            var data = TestDb.Db.SQL.set_charge_info(999999, "09:00", "11:00");
            Assert.False(data.result);
            Assert.Equal("요금 설정이 없습니다.", data.msg);
        }

        [Fact]
        public void CommissionTaxAndFinalDepositFromTheRates()
        {
            // The rates apply to the first amount only: 45000 × 0.1 = 4500 and 45000 × 0.033 =
            // 1485. The deposit is 45000 − 4500 − 1485 − 5000 = 34015.
            var data = ChargeData.Calc(45000, 5000, new SettingValue { commissionRate = 0.1, withHoldingTexRate = 0.033 });

            Assert.Equal(new[] { 4500, 1485, 34015 }, new[] { data.Commission, data.WithholdingTex, data.FinalDeposit });
        }

        // Order of the split: cash, transfer, point, card; edited -1 = the charge changed or a toggle moved.
        [Theory]
        [InlineData(60000, new[] { 0, 0, 0, 90000 }, new[] { true, false, false, true }, 3, new[] { 0, 0, 0, 60000 })]
        [InlineData(60000, new[] { 40000, 0, 0, 20000 }, new[] { false, false, false, true }, -1, new[] { 0, 0, 0, 60000 })]
        [InlineData(60000, new[] { 10000, 0, 0, 0 }, new[] { true, false, false, false }, 0, new[] { 60000, 0, 0, 0 })]
        [InlineData(40000, new[] { 10000, 20000, 30000, 0 }, new[] { true, true, true, false }, 2, new[] { 10000, 0, 30000, 0 })]
        public void SplitOfTheActiveMethodsAddsUpToTheCharge(int total, int[] amounts, bool[] active, int edited, int[] expected)
        {
            // The inactive methods get 0. A card edited to 90000 against a 60000 charge is cut to
            // 60000, and a single active method takes the whole charge even when it was edited. In
            // the last row, point keeps 30000 and cash keeps 10000, which leaves 0 for transfer.
            Assert.Equal(expected, ChargeData.SplitPay(total, amounts, active, edited));
        }

        [Fact]
        public void AddedPaymentThenFinishingTheOrder()
        {
            TestDb.SignIn();
            var order = NewOrder();
            // The amounts differ so that a swapped column shows up. OrderCompleteReg takes them in
            // the order cash, transfer, card, point, which is not the order of the fields here.
            order.add_pay_cash = 1000; order.add_pay_transfer = 2000; order.add_pay_point = 4000; order.add_pay_card = 3000;

            Assert.Equal(0, TestDb.Db.SQL.OrderAddPayChange(order));
            // 추가 계산 opens 완료 when the charge lookup for the booked span succeeds.
            Assert.True(TestDb.Db.SQL.set_charge_info((int)TestDb.Db.SQL.CBranchInfo._id, "09:00", "11:00").result);
            var done = TestDb.Db.SQL.OrderCompleteReg(order.co_id, order.order_id, 1000, 2000, 3000, 4000);
            // Completing the same order a second time is refused with its own message.
            var again = TestDb.Db.SQL.OrderCompleteReg(order.co_id, order.order_id, 1000, 2000, 3000, 4000);

            Assert.True(done.result, done.msg);
            Assert.Equal("완료되었습니다.", done.msg);
            var row = OrderRow(order.order_id);
            // The state is 5 after completion. The base card amount stays 0 because this order had
            // only added payments.
            Assert.Equal(new[] { 5, 1000, 2000, 3000, 4000, 0 }, new[] { row["state"], row["add_pay_cash"], row["add_pay_transfer"],
                row["add_pay_card"], row["add_pay_point"], row["pay_card"] }.AsInts());
            Assert.False(again.result);
            Assert.Equal("이미 완료된 건입니다.", again.msg);
        }

        [Fact]
        public async Task CardPayIsRefusedUntilApprovedThenStoredAndCancelled()
        {
            var user = TestDb.SignIn();
            var order = NewOrder();
            order.pay_cash = 5000; order.pay_card = 55000; order.pay_card_type = PayCardType.기본요금;
            // ExpYear is next year's two digits, so the card is not expired when it is registered.
            var register = await new RestAPI().PostAsync<JObject>(ApiType.BillkeyRegister, new BillKeyRegisterRequest
            {
                CoID = 4, UserID = user.login_id, CardNo = "9410123412341234", ExpMonth = "12",
                ExpYear = (DateTime.Now.Year % 100 + 1).ToString(), BuyerName = "김보호", BuyerTel = "01012345678",
            });
            Assert.True(register.IsSuccess, register.Message);
            // The body BillKeyManager sends for the chosen card and amount.
            var pay = new BillKeyRequest
            {
                CoID = 4, UserID = user.login_id, BID = register.Data["BID"].ToString(), Moid = order.order_id,
                GoodsName = order.order_type_name, AmtType = order.pay_card_type.ToString(), Amt = order.pay_card, CardQuota = "00",
            };

            var refused = await new RestAPI().PostAsync<JObject>(ApiType.BillPay, pay);
            JObject approved;
            try
            {
                await TestDb.ApproveCardPayments(true);
                approved = (await new RestAPI().PostAsync<JObject>(ApiType.BillPay, pay)).Data;
            }
            finally
            {
                await TestDb.ApproveCardPayments(false);
            }

            Assert.Equal("E299", refused.Data["ResultCode"].ToString());
            Assert.Equal("0000", approved["ResultCode"].ToString());
            // 0 means the save went through.
            Assert.Equal(0, TestDb.Db.SQL.OrderPayChange(order));
            var row = OrderRow(order.order_id);
            Assert.Equal(new[] { 5000, 55000 }, new[] { row["pay_cash"], row["pay_card"] }.AsInts());
            // The billing service keeps the result on the order: a re-save or reopening reads it as approved.
            var paid = TestDb.Db.SQL.OrderInfo(order.order_id);
            Assert.Equal(("0000", approved["TID"].ToString()), (paid.pay_card_result, paid.pay_card_tid));

            // ChargeDialog's cancel of the approved base payment, with the reason ShowPayCancel asked for.
            var cancel = await new RestAPI().PostAsync(ApiType.BillPayCancel, new BillKeyCancelRequest
            {
                CoID = 4, UserID = user.login_id, TID = approved["TID"].ToString(), Moid = order.order_id,
                AmtType = order.pay_card_type.ToString(), CancelAmt = order.pay_card, CancelMsg = "고객 요청",
            });
            Assert.Equal("CANCEL", cancel.Data["ResultCode"].ToString());
            Assert.Equal("CANCEL", TestDb.Db.SQL.OrderInfo(order.order_id).pay_card_result);
            // The registration row has no card result code, which gives the two spaces in its log
            // line. The refused attempt is logged too, with result False.
            var log = TestDb.Internal<List<object>>(TestDb.Db.SQL, "BillLogList", order.co_id, 0, order.order_id)
                .Select(l => $"{TestDb.Prop(l, "log_type")} {TestDb.Prop(l, "card_result_cd")} {TestDb.Prop(l, "result")}");
            Assert.Equal(new[] { "결제승인 E299 False", "결제승인 0000 True", "결제등록  True", "승인취소 CANCEL True" }, log);
        }
    }

    internal static class ChargesTestsExtensions
    {
        /// <summary>
        /// Convert.ToInt32 accepts whichever numeric type the DataRow boxes. A DBNull column throws
        /// InvalidCastException.
        /// </summary>
        public static int[] AsInts(this object[] values) => Array.ConvertAll(values, v => Convert.ToInt32(v));
    }
}
