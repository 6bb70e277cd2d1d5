/*
 * Runs the app's stored procedures and one plain SELECT through the iDB helper, and maps the
 * returned rows by column name into model objects, flags and counts. Most methods build the
 * command text by formatting or joining their arguments: text goes through SqlEscape or
 * SqlStringLiteral, while numbers and bools go in as their .NET string forms. Order rows from
 * several queries share one mapper, setOrderInfo, and each caller decides what a row that fails to
 * map means: stop with a placeholder, skip it, or keep a blank order. Many write methods start
 * from a failure result that only the first returned row can overwrite.
 */
using AccompanyPC.Class;
using AccompanyPC.Common;
using AccompanyPC.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace AccompanyPC.Sql {
    /// <summary>
    /// Wraps the stored-procedure calls made through SQLHelper, and each instance creates its own
    /// provider. Most methods read the signed-in user from SessionManager under the key "userSession" and
    /// send its id and name along. Without that session entry they throw, or report failure where
    /// the body is inside try.
    /// </summary>
    public class SQLRepo {
        /// <summary>
        /// Runs every command text built in this class. Only the constructor assigns it, so all
        /// calls on one repository go through the same helper instance.
        /// </summary>
        private SQLHelper iDB { get; set; }

        public SQLRepo() {
            iDB = new SQLHelper();
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted literal, for example
        /// O'Neil becomes O''Neil. A null comes back as null; joined with + or passed to
        /// string.Format, it then turns into an empty literal ''.
        /// </summary>
        private static string SqlEscape(string value) {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds a complete literal, quotes included. A null, or the text "null" in any casing
        /// such as "NULL", becomes the bare keyword NULL; anything else is escaped and wrapped, so
        /// ab'c becomes 'ab''c'.
        /// </summary>
        private static string SqlStringLiteral(string value) {
            if (value == null || value.Equals("null", StringComparison.OrdinalIgnoreCase)) {
                return "NULL";
            }
            return "'" + SqlEscape(value) + "'";
        }

        // sido
        public List<Sido> selectSido_Sigungu() {
            List<Sido> ret = new List<Sido>();
            string sql = "ACCo_Sido_Sigungu_Select";
            // Asks for two result sets, named result_data and result_data_sigungu, and both must
            // be present in the returned DataSet. A null DataSet simply yields an empty list.
            using (DataSet ds = iDB.GetQueryToDataSet(sql, "result_data", "result_data_sigungu")) {
                if (ds != null) {
                    DataTable sidoTable = ds.Tables["result_data"];
                    DataTable sigunguTable = ds.Tables["result_data_sigungu"];
                    // Runs one pass over the second table for each sido row, so the cost grows
                    // with the product of the two row counts. The sigungu lists keep the order of
                    // the second table.
                    foreach (DataRow row in sidoTable.Rows) {
                        Sido sido = new Sido(row["sido"].ToString());
                        foreach (DataRow row2 in sigunguTable.Rows) {
                            // Matching uses exact, case-sensitive string equality on the sido
                            // column. A sigungu row whose sido has no row in the first table is
                            // never attached to anything.
                            if (sido.sido.Equals(row2["sido"].ToString())) {
                                string sigun = row2["sigungu"].ToString();
                                sido.sigungu.Add(sigun);
                            }
                        }
                        ret.Add(sido);
                    }
                }
            }
            return ret;
        }

        // branch
        public List<Branch> GetBranchList() {
            List<Branch> ret = new List<Branch>();
            string sql = "ACCo_Branch_Select";
            using (DataSet ds = iDB.GetQueryToDataSet(sql, "result_data")) {
                if (ds != null) {
                    foreach (DataRow row in ds.Tables["result_data"].Rows) {
                        // The Branch constructor takes the address first and the name second;
                        // CBranchInfo below relies on the same order.
                        Branch branch = new Branch(row["address"].ToString(), row["name"].ToString());
                        ret.Add(branch);
                    }
                }
            }
            return ret;
        }

        public List<CommonCode> GetCodeList() {
            List<CommonCode> ret = new List<CommonCode>();
            string sql = "ACCo_CommonCode_Select";
            using (DataSet ds = iDB.GetQueryToDataSet(sql, "result_data")) {
                if (ds != null) {
                    foreach (DataRow row in ds.Tables["result_data"].Rows) {
                        CommonCode code = new CommonCode();
                        code.type = row["type"].ToString();
                        // Int32.Parse needs numeric text. A NULL seq becomes an empty string
                        // through DBNull's ToString, throws FormatException here, and the
                        // exception leaves the method, because nothing here catches it.
                        code.seq = Int32.Parse(row["seq"].ToString());
                        code.name = row["name"].ToString();
                        ret.Add(code);
                    }
                }
            }
            return ret;
        }

        public List<BankList> GetBankList() {
            List<BankList> ret = new List<BankList>();
            string sql = "ACCo_Bank_Select";
            // Added before the query runs, so the list always starts with this "000" entry and
            // still holds it when the query returns no DataSet.
            ret.Add(new BankList("000", "선택없음"));
            using (DataSet ds = iDB.GetQueryToDataSet(sql, "result_data")) {
                if (ds != null) {
                    foreach (DataRow row in ds.Tables["result_data"].Rows) {
                        BankList bank = new BankList(row["code"].ToString(), row["name"].ToString());
                        ret.Add(bank);
                    }
                }
            }
            return ret;
        }

        public List<ACCoOrder> OrderSelect(string update_dt) {
            ACCoUser user = SessionManager.GetSession("userSession");
            List<ACCoOrder> ret = new List<ACCoOrder>();
            // The company comes from the session user, not from a parameter. update_dt is passed
            // as a quoted literal after escaping.
            string sql = String.Format("ACCo_Order_Select {0},'{1}'", user.co_id, SqlEscape(update_dt));
            using (var reader = iDB.GetQueryToDataReader(sql)) {
                while (reader.Read()) {
                    try {
                        // If any field of a row fails to map, the catch adds one placeholder order
                        // stamped with the current time and stops reading, so later rows are
                        // dropped. Rows mapped before that point stay in the list.
                        ACCoOrder order = setOrderInfo(reader);
                        ret.Add(order);
                    } catch (Exception ex) {
                        ACCoOrder order = new ACCoOrder();
                        order.order_type_name = "정보없음";
                        // The placeholder uses the same yyyy-MM-dd HH:mm:ss format that
                        // setOrderInfo produces for real rows.
                        order.update_dt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        ret.Add(order);
                        break;
                    }

                }
            }
            return ret;
        }

        public ACCoOrder OrderInfo(int order_id) {
            ACCoOrder order = null;
            // Sends only the order id, unlike SelectOrderInfo, which calls the same procedure and
            // also passes the session user.
            string sql = string.Format("ACCo_Order_Select_one {0}", order_id);
            using (var reader = iDB.GetQueryToDataReader(sql)) {
                while (reader.Read()) {
                    // The fresh object is created before mapping is tried. If every row fails, the
                    // method therefore returns an empty ACCoOrder rather than null; it returns
                    // null only when there are no rows at all.
                    order = new ACCoOrder();
                    try {
                        order = setOrderInfo(reader);
                        // Stops at the first row that maps, so any later rows are ignored.
                        break;
                    } catch (Exception ex) {
                        continue;
                    }
                }
            }
            return order;
        }

        public List<ACCoOrder> ReportOrderManager(int manager_id, string start_dt, string end_dt, bool complete, bool cancel) {
            List<ACCoOrder> ret = new List<ACCoOrder>();
            // The dates are quoted, but complete and cancel are written by string.Format as the
            // bare words True or False. How they are read is left to the procedure.
            string sql = string.Format("ACCo_Report_Select2 {0},'{1}','{2}',{3},{4}", manager_id, SqlEscape(start_dt), SqlEscape(end_dt), complete, cancel);
            using (var reader = iDB.GetQueryToDataReader(sql)) {
                while (reader.Read()) {
                    try {
                        // Failure handling matches OrderSelect: the first failing row adds a
                        // placeholder and ends the read.
                        ACCoOrder order = setOrderInfo(reader);
                        ret.Add(order);
                    } catch (Exception ex) {
                        ACCoOrder order = new ACCoOrder();
                        order.order_type_name = "정보없음";
                        order.update_dt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        ret.Add(order);
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Maps one order row into an ACCoOrder and reads every listed column. Each int.Parse and
        /// float.Parse needs a non-empty value: a NULL column turns into empty text through
        /// ToString and throws. Text and bool columns are read through the name-based GetString,
        /// GetBoolean and GetDateTime calls. Any exception goes back to the caller, which decides
        /// whether the row is skipped or replaced. float.Parse uses the current culture's number
        /// format. patient_weight gets a unit suffix, so 65 becomes 65kg, while an empty value
        /// stays empty. update_dt is reformatted to yyyy-MM-dd HH:mm:ss.
        /// </summary>
        private ACCoOrder setOrderInfo(SqlDataReader reader) {
            return new ACCoOrder {

                co_id = int.Parse(reader["co_id"].ToString()),
                co_name = reader.GetString("co_name"),
                order_id = int.Parse(reader["order_id"].ToString()),
                order_type = int.Parse(reader["order_type"].ToString()),
                order_type_name = reader["order_type_name"].ToString(),
                state = int.Parse(reader["state"].ToString()),
                order_step = reader.GetString("order_step"),
                cancel_type = reader.GetString("cancel_type"),
                state_name = reader.GetString("state_name"),
                guest_name = reader.GetString("guest_name"),
                guest_tel = reader.GetString("guest_tel"),
                patient_name = reader.GetString("patient_name"),
                patient_gender = reader.GetString("patient_gender"),
                patient_relationship = reader.GetString("patient_relationship"),
                patient_weight = (reader["patient_weight"].ToString() == "" ? "" : reader["patient_weight"].ToString() + "kg"),
                patient_age = int.Parse(reader["patient_age"].ToString()),
                patient_birthyear = int.Parse(reader["patient_birthyear"].ToString()),
                patient_tel = reader.GetString("patient_tel"),
                patient_fall_3month = reader.GetString("patient_fall_3month"),
                patient_past_history = reader.GetString("patient_past_history"),
                patient_assistive_device = reader.GetString("patient_assistive_device"),
                significant = reader.GetString("significant"),
                accompany_dt = reader.GetString("accompany_dt"),
                accompany_time_start = reader.GetString("accompany_time_start"),
                accompany_time_end = reader.GetString("accompany_time_end"),
                hospital_address = reader.GetString("hospital_address"),
                hospital_detail = reader.GetString("hospital_detail"),
                hospital_lat = float.Parse(reader["hospital_lat"].ToString()),
                hospital_lng = float.Parse(reader["hospital_lng"].ToString()),
                meeting_address = reader.GetString("meeting_address"),
                meeting_detail = reader.GetString("meeting_detail"),
                meeting_lat = float.Parse(reader["meeting_lat"].ToString()),
                meeting_lng = float.Parse(reader["meeting_lng"].ToString()),
                return_address = reader.GetString("return_address"),
                return_detail = reader.GetString("return_detail"),
                return_lat = float.Parse(reader["return_lat"].ToString()),
                return_lng = float.Parse(reader["return_lng"].ToString()),
                treatment_room = reader.GetBoolean("treatment_room"),
                manager_gender = reader.GetString("manager_gender"),

                manager_id = int.Parse(reader["manager_id"].ToString()),
                manager_name = reader.GetString("manager_name"),
                cost = int.Parse(reader["cost"].ToString()),
                commission = int.Parse(reader["commission"].ToString()),
                withholding_tex = int.Parse(reader["withholding_tex"].ToString()),
                other_expense_type = reader["other_expense_type"].ToString(),
                other_expense = int.Parse(reader["other_expense"].ToString()),
                final_deposit = int.Parse(reader["final_deposit"].ToString()), // 송금액
                pay_cash = int.Parse(reader["pay_cash"].ToString()),
                pay_transfer = int.Parse(reader["pay_transfer"].ToString()),
                pay_card = int.Parse(reader["pay_card"].ToString()),
                pay_card_tid = reader.GetString("pay_card_tid"),
                pay_card_result = reader.GetString("pay_card_result"),
                pay_card_result_msg = reader.GetString("pay_card_result_msg"),
                pay_point = int.Parse(reader["pay_point"].ToString()),
                add_cost = int.Parse(reader["add_cost"].ToString()),
                add_commission = int.Parse(reader["add_commission"].ToString()),
                add_withholding_tex = int.Parse(reader["add_withholding_tex"].ToString()),
                add_other_expense_type = reader["add_other_expense_type"].ToString(),
                add_other_expense = int.Parse(reader["add_other_expense"].ToString()),
                add_final_deposit = int.Parse(reader["add_final_deposit"].ToString()),  //송금액
                add_pay_cash = int.Parse(reader["add_pay_cash"].ToString()),
                add_pay_transfer = int.Parse(reader["add_pay_transfer"].ToString()),
                add_pay_card = int.Parse(reader["add_pay_card"].ToString()),
                add_pay_card_tid = reader.GetString("add_pay_card_tid"),
                add_pay_card_result = reader.GetString("add_pay_card_result"),
                add_pay_card_result_msg = reader.GetString("add_pay_card_result_msg"),
                add_pay_point = int.Parse(reader["add_pay_point"].ToString()),
                date0 = reader.GetString("date0"),
                date1 = reader.GetString("date1"),
                date2 = reader.GetString("date2"),
                date3 = reader.GetString("date3"),
                date4 = reader.GetString("date4"),
                date5 = reader.GetString("date5"),
                date6 = reader.GetString("date6"),
                date7 = reader.GetString("date7"),
                user_id = int.Parse(reader["user_id"].ToString()),
                user_name = reader.GetString("user_name"),
                update_dt = reader.GetDateTime("update_dt").ToString("yyyy-MM-dd HH:mm:ss"),
            };
        }

        public List<ACCoOrder> PreviousOrders(int coId, string guest_tel) {
            ACCoUser user = SessionManager.GetSession("userSession");
            List<ACCoOrder> ret = new List<ACCoOrder>();
            // Looks up orders by the coId argument and the escaped guest phone text. The session
            // user is read but not sent.
            string sql = string.Format("ACCo_Order_Previous_Select1 {0},'{1}'", coId, SqlEscape(guest_tel));
            using (var reader = iDB.GetQueryToDataReader(sql)) {
                while (reader.Read()) {
                    try {
                        // A row that fails to map is skipped and the loop goes on, so the list may
                        // be shorter than the result set.
                        var order = setOrderInfo(reader);
                        ret.Add(order);
                    } catch (Exception ex) {
                        continue;
                    }
                }
            }
            return ret;
        }

        public List<ACCoOrder> OrdersByGuestId(int guestId) {
            List<ACCoOrder> ret = new List<ACCoOrder>();
            // Only the guest id is sent. Like PreviousOrders, the loop below skips rows that fail
            // to map instead of stopping.
            string sql = string.Format("ACCo_order_select_byGuestId {0}", guestId);
            using (var reader = iDB.GetQueryToDataReader(sql)) {
                while (reader.Read()) {
                    try {
                        var order = setOrderInfo(reader);
                        ret.Add(order);
                    } catch (Exception ex) {
                        continue;
                    }
                }
            }
            return ret;
        }

        public int OrderRegister(ACCompanyInfo orderInfo) {
            // The procedure's parameters are positional, so the order of the pieces below must
            // match the procedure's parameter list exactly. Adding or moving a value means
            // changing both sides. Text values are quoted and escaped; ids, amounts, coordinates
            // and bools are written unquoted with string.Format's current-culture text, and the
            // bools come out as True or False.
            string sql = "ACCo_order_Register "
                + string.Format("{0}, ", orderInfo.coId)
                + string.Format("{0}, ", orderInfo.orderId)
                + string.Format("{0}, ", (int) orderInfo.orderType)
                + string.Format("{0}, ", orderInfo.state)
                + string.Format("{0}, ", orderInfo.aCCoGuest.GuestId)
                + "'" + SqlEscape(orderInfo.aCCoGuest.Name)
                + "', '" + SqlEscape(orderInfo.aCCoGuest.Tel.Replace("-", ""))
                + "', " + string.Format("{0}, ", orderInfo.aCCoPatient.PatientId)

                + "'" + SqlEscape(orderInfo.aCCoPatient.Name)
                + "', '" + SqlEscape(orderInfo.aCCoPatient.Gender)
                + "', " + string.Format("{0}, ", orderInfo.aCCoPatient.Weight)
                + string.Format("{0}, ", orderInfo.aCCoPatient.BirthYear)
                + "'" + SqlEscape(orderInfo.aCCoPatient.Relationship)
                + "', '" + SqlEscape(orderInfo.aCCoPatient.Tel.Replace("-", ""))
                + "', " + string.Format("{0}, ", orderInfo.PatientFall3month)
                + string.Format("{0}, ", orderInfo.PatientPastHistory)
                + "'" + SqlEscape(orderInfo.PatientAssistiveDevice)
                + "', '" + SqlEscape(orderInfo.AccompanyDt)
                + "', '" + SqlEscape(orderInfo.AccompanyTimeStart)
                + "', '" + SqlEscape(orderInfo.AccompanyTimeEnd)
                + "', '" + SqlEscape(orderInfo.AccompanyHospital.address)
                + "', '" + SqlEscape(orderInfo.AccompanyHospital.address_detail)
                + "', " + string.Format("{0}, ", orderInfo.AccompanyHospital.lat)
                + string.Format("{0}, ", orderInfo.AccompanyHospital.lng)
                + "'" + SqlEscape(orderInfo.MeetingLocation.address)
                + "', '" + SqlEscape(orderInfo.MeetingLocation.address_detail)
                + "', " + string.Format("{0}, ", orderInfo.MeetingLocation.lat)
                + string.Format("{0}, ", orderInfo.MeetingLocation.lng)
                + "'" + SqlEscape(orderInfo.ReturnLocation.address)
                + "', '" + SqlEscape(orderInfo.ReturnLocation.address_detail)
                + "', " + string.Format("{0}, ", orderInfo.ReturnLocation.lat)
                + string.Format("{0}, ", orderInfo.ReturnLocation.lng)
                + string.Format("{0}, ", orderInfo.TreatmentRoom)
                + "'" + SqlEscape(orderInfo.Significant)
                + "', '" + SqlEscape(orderInfo.ManagerGender)
                + "', " + string.Format("{0}, ", orderInfo.ManagerId)
                + "'" + SqlEscape(orderInfo.ManagerName)
                + "', " + string.Format("{0}, ", orderInfo.IsOneWay)
                + string.Format("{0}, ", orderInfo.Cost)
                + string.Format("{0}, ", orderInfo.Commission)
                + string.Format("{0}, ", orderInfo.WithholdingTex)
                + "'" + SqlEscape(orderInfo.OtherExpenseType)
                + "', " + string.Format("{0}, ", orderInfo.OtherExpense)
                + string.Format("{0}, ", orderInfo.FinalDeposit)
                + string.Format("{0}, ", orderInfo.CashAmt)
                + string.Format("{0}, ", orderInfo.TransferAmt)
                + string.Format("{0}, ", orderInfo.PointAmt)
                + string.Format("{0}, ", orderInfo.CardAmt)

                + string.Format("{0}, ", orderInfo.AddCost)
                + string.Format("{0}, ", orderInfo.AddCommission)
                + string.Format("{0}, ", orderInfo.AddWithholdingTex)
                + "'" + SqlEscape(orderInfo.AddOtherExpenseType)
                + "', " + string.Format("{0}, ", orderInfo.AddOtherExpense)
                + string.Format("{0}, ", orderInfo.AddFinalDeposit)
                + string.Format("{0}, ", orderInfo.AddCashAmt)
                + string.Format("{0}, ", orderInfo.AddTransferAmt)
                + string.Format("{0}, ", orderInfo.AddPointAmt)
                + string.Format("{0}, ", orderInfo.AddCardAmt)

                + string.Format("{0}, ", orderInfo.UserId)
                + "'" + SqlEscape(orderInfo.UserName) + "'"
                ;

            // The id of the saved order is read from the first row's order_id. An empty result or
            // non-numeric text throws to the caller, because nothing here catches it.
            DataTable data = iDB.GetQueryToTable(sql);
            return int.Parse(data.Rows[0]["order_id"].ToString());
        }

        public SqlResult OrderCompleteReg(int co_id, int orderId, int addPayCash, int addPayTransfer, int addPayCard, int addPayPoint) {
            // Starts as a failure with a generic message. Only a successful read of the first row
            // replaces it, so a missing session, an empty result or a parse error all return this
            // default.
            SqlResult result = new SqlResult(false, "처리중오류입니다.");
            try {
                ACCoUser user = SessionManager.GetSession("userSession");
                // Payment amounts follow the sequence cash, transfer, card, point, which differs
                // from the sequence OrderRegister and OrderPayChange use.
                string sql = String.Format("ACCo_Order_Complete {0},{1},{2},{3},{4},{5},{6},'{7}'"
                    , co_id, orderId, addPayCash, addPayTransfer, addPayCard, addPayPoint, user.user_id, SqlEscape(user.user_name)
                    );
                DataTable data = iDB.GetQueryToTable(sql);

                // bool.Parse accepts True or False in any casing. A value such as 1 throws, and
                // that leaves the preset failure in place.
                result.result = bool.Parse(data.Rows[0]["result"].ToString());
                result.msg = data.Rows[0]["msg"].ToString();
            } catch (Exception ex) { }
            return result;
        }

        public ACCompanyInfo SelectOrderInfo(int order_id) {
            ACCompanyInfo orderInfo = null;
            ACCoUser user = SessionManager.GetSession("userSession");

            // Passes the session user's id and escaped name after the order id.
            string sql = String.Format("ACCo_Order_Select_one {0},{1},'{2}'", order_id, user.user_id, SqlEscape(user.user_name));
            using (var reader = iDB.GetQueryToDataReader(sql)) {
                // 데이터가 있다면
                while (reader.Read()) {
                    // A new object is built for every row, so with several rows the last one wins;
                    // with no rows the method returns null. The nested guest, patient and location
                    // objects must already exist on a new ACCompanyInfo for these assignments to
                    // work.
                    orderInfo = new ACCompanyInfo();
                    orderInfo.orderId = int.Parse(reader["order_id"].ToString());
                    orderInfo.orderType = (OrderType) int.Parse(reader["order_type"].ToString());
                    orderInfo.aCCoGuest.GuestId = int.Parse(reader["guest_id"].ToString());
                    orderInfo.aCCoGuest.Name = reader["guest_name"].ToString();
                    // Phone numbers are passed through the cryptDecrypt extension before use. The
                    // guest value goes to the lowercase tel member, the patient value to Tel.
                    orderInfo.aCCoGuest.tel = reader["guest_tel"].ToString().cryptDecrypt();

                    orderInfo.aCCoPatient.PatientId = int.Parse(reader["patient_id"].ToString());
                    orderInfo.aCCoPatient.Name = reader["patient_name"].ToString();
                    orderInfo.aCCoPatient.Gender = reader["patient_gender"].ToString();
                    // Weight is parsed as a plain integer here, while setOrderInfo keeps it as
                    // text with a kg suffix.
                    orderInfo.aCCoPatient.Weight = int.Parse(reader["patient_weight"].ToString());
                    orderInfo.aCCoPatient.BirthYear = int.Parse(reader["patient_birthyear"].ToString());
                    // Age is the current year minus the birth year. For a birth year of 1950 it is
                    // the current year minus 1950, whether or not the birthday has passed this
                    // year.
                    orderInfo.aCCoPatient.Age = (DateTime.Now.Year - orderInfo.aCCoPatient.BirthYear);
                    orderInfo.aCCoPatient.Relationship = reader["patient_relationship"].ToString();
                    orderInfo.aCCoPatient.Tel = reader["patient_tel"].ToString().cryptDecrypt();
                    // The bit columns come through as True or False text, which Boolean.Parse
                    // accepts.
                    orderInfo.PatientFall3month = Boolean.Parse(reader["patient_fall_3month"].ToString());
                    orderInfo.PatientPastHistory = Boolean.Parse(reader["patient_past_history"].ToString());
                    orderInfo.PatientAssistiveDevice = reader["patient_assistive_device"].ToString();
                    orderInfo.AccompanyDt = reader["accompany_dt"].ToString();
                    orderInfo.AccompanyTimeStart = reader["accompany_time_start"].ToString();
                    orderInfo.AccompanyTimeEnd = reader["accompany_time_end"].ToString();

                    orderInfo.AccompanyHospital.address = reader["hospital_address"].ToString();
                    orderInfo.AccompanyHospital.address_detail = reader["hospital_detail"].ToString();
                    orderInfo.AccompanyHospital.lat = double.Parse(reader["hospital_lat"].ToString());
                    orderInfo.AccompanyHospital.lng = double.Parse(reader["hospital_lng"].ToString());
                    orderInfo.MeetingLocation.address = reader["meeting_address"].ToString();
                    orderInfo.MeetingLocation.address_detail = reader["meeting_detail"].ToString();
                    orderInfo.MeetingLocation.lat = double.Parse(reader["meeting_lat"].ToString());
                    orderInfo.MeetingLocation.lng = double.Parse(reader["meeting_lng"].ToString());
                    orderInfo.ReturnLocation.address = reader["return_address"].ToString();
                    orderInfo.ReturnLocation.address_detail = reader["return_detail"].ToString();
                    orderInfo.ReturnLocation.lat = double.Parse(reader["return_lat"].ToString());
                    orderInfo.ReturnLocation.lng = double.Parse(reader["return_lng"].ToString());
                    orderInfo.TreatmentRoom = Boolean.Parse(reader["treatment_room"].ToString());
                    orderInfo.Significant = reader["significant"].ToString();
                    orderInfo.ManagerGender = reader["manager_gender"].ToString();
                    orderInfo.ManagerId = int.Parse(reader["manager_id"].ToString());
                    orderInfo.ManagerName = reader["manager_name"].ToString();

                    // Cost is the only money field read back. The other fees, amounts and payment
                    // fields keep whatever defaults ACCompanyInfo gives them.
                    orderInfo.Cost = int.Parse(reader["cost"].ToString());


                    orderInfo.UserId = int.Parse(reader["user_id"].ToString());
                    orderInfo.UserName = reader["user_name"].ToString();
                }
                // This method has no try, so any parse failure inside the loop leaves it as an
                // exception.
                return orderInfo;
            }
        }

        public SqlResult OrderStateUpdate(int order_id, int state) {
            SqlResult result = new SqlResult(false, "처리중오류입니다.");
            try {
                ACCoUser user = SessionManager.GetSession("userSession");
                // Every argument, numeric ones included, is wrapped in quotes. Order 15 set to
                // state 3 by user 7 named admin becomes ACCo_Order_State_Update '15', '3', '7',
                // 'admin'.
                string sql = "ACCo_Order_State_Update " + "'"
                    + order_id + "'"
                    + ", " + "'" + state + "'"
                    + ", " + "'" + user.user_id + "'"
                    + ", " + "'" + SqlEscape(user.user_name) + "'"

                    ;
                DataTable data = iDB.GetQueryToTable(sql);

                // Same result contract as OrderCompleteReg: a bool in the result column and text
                // in msg, and any failure keeps the preset error.
                result.result = bool.Parse(data.Rows[0]["result"].ToString());
                result.msg = data.Rows[0]["msg"].ToString();
            } catch (Exception ex) {
            }
            return result;
        }

        public SqlResult OrderStateStepUpdate(int order_id, int state, string step) {
            SqlResult result = new SqlResult(false, "처리중오류입니다.");
            try {
                ACCoUser user = SessionManager.GetSession("userSession");
                // Builds the same quoted layout as OrderStateUpdate, with the escaped step text
                // placed after the state.
                string sql = "ACCo_Order_State_Step_Update " + "'"
                    + order_id + "'"
                    + ", " + "'" + state + "'"
                    + ", '" + SqlEscape(step) + "'"
                    + ", " + "'" + user.user_id + "'"
                    + ", " + "'" + SqlEscape(user.user_name) + "'"
                    ;
                DataTable data = iDB.GetQueryToTable(sql);

                result.result = bool.Parse(data.Rows[0]["result"].ToString());
                result.msg = data.Rows[0]["msg"].ToString();
            } catch (Exception ex) { }
            return result;
        }

        public SqlResult OrderCancel(int order_id, int state, string reason) {

            // Uses its own cancel-specific default message, and the reason text is escaped before
            // it is quoted.
            SqlResult result = new SqlResult(false, "취소처리중오류입니다.");
            try {
                ACCoUser user = SessionManager.GetSession("userSession");
                string sql = "ACCo_Order_Cancel " + "'" + order_id + "'"
                    + ", " + "'" + state + "'"
                    + ", " + "'" + SqlEscape(reason) + "'"
                    + ", " + "'" + user.user_id + "'"
                    + ", " + "'" + SqlEscape(user.user_name) + "'"
                    ;
                DataTable data = iDB.GetQueryToTable(sql);

                result.result = bool.Parse(data.Rows[0]["result"].ToString());
                result.msg = data.Rows[0]["msg"].ToString();
            } catch (Exception ex) { }
            return result;
        }

        public ResultState OrderManagerAssignment(int order_id, int manager_id, string name) {
            ACCoUser user = SessionManager.GetSession("userSession");

            // Arguments are order id, manager id, manager name, then the session user's id and
            // name. The ids are unquoted and the names are escaped and quoted.
            string sql = "ACCo_Order_Manager_Assignment" +
                " " + string.Format("{0}, ", order_id) + string.Format("{0}, ", manager_id) + "'" + SqlEscape(name) + "', " + string.Format("{0}, ", user.user_id) + "'" + SqlEscape(user.user_name) + "'";
            ResultState result = new ResultState();
            // Without a try, a missing row or a bad value throws to the caller. This procedure's
            // text column is named message, not msg, and it also returns an order_id.
            DataTable data = iDB.GetQueryToTable(sql);
            result.result = bool.Parse(data.Rows[0]["result"].ToString());
            result.message = data.Rows[0]["message"].ToString();
            result.order_id = int.Parse(data.Rows[0]["order_id"].ToString());
            return result;
        }

        public List<OrderStep> GetOrderStepList(int order_id) {
            List<OrderStep> ret = new List<OrderStep>();
            ACCoUser user = SessionManager.GetSession("userSession");

            // Positional arguments come first and named ones after, which is the order T-SQL
            // requires when the two are mixed in one EXEC.
            string sql = string.Format("ACCo_Order_Step_Select {0}, @user_id = '{1}', @user_name = '{2}'", order_id, user.user_id, SqlEscape(user.user_name));
            using (var reader = iDB.GetQueryToDataReader(sql)) {
                // 데이터가 있다면
                while (reader.Read()) {
                    var step = new OrderStep();
                    // Every mapped column is required: nid, order_id and manager_id must be
                    // numeric, and a failure ends the whole call. reg_dt is kept as the database's
                    // text.
                    step.nid = int.Parse(reader["nid"].ToString());
                    step.order_id = int.Parse(reader["order_id"].ToString());
                    step.step = reader["step"].ToString();
                    step.manager_id = int.Parse(reader["manager_id"].ToString());
                    step.manager_name = reader["manager_name"].ToString();
                    step.reg_dt = reader["reg_dt"].ToString();
                    ret.Add(step);
                }
                return ret;
            }
        }

        public List<JobLog> JobLogSelect(int order_id, int nid) {
            List<JobLog> ret = new List<JobLog>();
            ACCoUser user = SessionManager.GetSession("userSession");

            // Order id and nid are positional; the session user follows as named @user_id and
            // @user_name parameters.
            string sql = String.Format("ACCo_Job_Log_Select {0},{1}, @user_id = '{2}', @user_name = '{3}'", order_id, nid, user.user_id, SqlEscape(user.user_name));
            using (var reader = iDB.GetQueryToDataReader(sql)) {
                // 데이터가 있다면
                while (reader.Read()) {
                    var job = new JobLog();
                    job.nid = int.Parse(reader["nid"].ToString());
                    job.job = reader["job"].ToString();
                    job.memo = reader["memo"].ToString();
                    job.user_name = reader["user_name"].ToString();
                    job.reg_dt = reader["reg_dt"].ToString();
                    ret.Add(job);
                }
                return ret;
            }
        }

        public List<Notice> GetNoticeList(int page_no) {
            List<Notice> ret = new List<Notice>();
            ACCoUser user = SessionManager.GetSession("userSession");

            // The page number is the only positional argument. Each row carries its own row_num
            // and max_page_no, which are mapped as they are.
            string sql = String.Format("ACCo_Notice_Select {0}, @user_id = '{1}', @user_name = '{2}'", page_no, user.user_id, SqlEscape(user.user_name));
            using (var reader = iDB.GetQueryToDataReader(sql)) {
                // 데이터가 있다면
                while (reader.Read()) {
                    var notice = new Notice();
                    notice.nid = int.Parse(reader["nid"].ToString());
                    notice.token = reader["token"].ToString();
                    notice.co_id = int.Parse(reader["co_id"].ToString());
                    notice.check_dt = reader["check_dt"].ToString();
                    notice.start_dt = reader["start_dt"].ToString();
                    notice.end_dt = reader["end_dt"].ToString();
                    notice.caption = reader["caption"].ToString();
                    notice.content = reader["content"].ToString();
                    notice.user_name = reader["user_name"].ToString();
                    notice.reg_dt = reader["reg_dt"].ToString();
                    notice.upt_user_name = reader["upt_user_name"].ToString();
                    notice.upt_dt = reader["upt_dt"].ToString();
                    notice.hit_count = int.Parse(reader["hit_count"].ToString());
                    notice.row_num = int.Parse(reader["row_num"].ToString());
                    notice.max_page_no = int.Parse(reader["max_page_no"].ToString());
                    ret.Add(notice);
                }
                return ret;
            }
        }

        public SqlResult NoticeSave(string token, string caption, string content, bool isChecked, string start_dt, string end_dt) {
            SqlResult result = new SqlResult(false, "처리중오류입니다.");
            try {
                ACCoUser user = SessionManager.GetSession("userSession");

                // A token of null or "null" goes in as the NULL keyword, and any other token goes
                // in as a quoted literal. isChecked is written unquoted as True or False. The
                // dates, caption and content are escaped and quoted in that fixed order.
                string sql = "ACCo_Notice_Save"
                             + " " + SqlStringLiteral(token) + " , " + string.Format("{0}", isChecked) + " , '" + SqlEscape(start_dt) + "', '" + SqlEscape(end_dt) + "', '" + SqlEscape(caption) + "', '" + SqlEscape(content) + "'"
                             + ", @user_id = " + string.Format("'{0}'", user.user_id)
                             + ", @user_name = " + string.Format("'{0}'", SqlEscape(user.user_name))
                             + "";
                DataTable data = iDB.GetQueryToTable(sql);
                // Reads the same result and msg columns as the other write methods; a failure
                // keeps the preset error.
                result.result = bool.Parse(data.Rows[0]["result"].ToString());
                result.msg = data.Rows[0]["msg"].ToString();
            } catch (Exception ex) { }
            return result;
        }

        public SqlResult NoticeDelete(string token) {
            SqlResult result = new SqlResult(false, "처리중오류입니다.");
            try {
                ACCoUser user = SessionManager.GetSession("userSession");

                // The token is built through SqlStringLiteral, so a null or "null" token is sent
                // as NULL.
                string sql = "ACCo_Notice_Delete " + SqlStringLiteral(token) +
                             ", @user_id = " + string.Format("'{0}'", user.user_id)
                             + ", @user_name = " + string.Format("'{0}'", SqlEscape(user.user_name))
                             + "";
                DataTable data = iDB.GetQueryToTable(sql);
                result.result = bool.Parse(data.Rows[0]["result"].ToString());
                result.msg = data.Rows[0]["msg"].ToString();
            } catch (Exception ex) { }
            return result;
        }

        public List<GraphStateData> GraphStateCount(string date) {
            List<GraphStateData> ret = new List<GraphStateData>();
            ACCoUser user = SessionManager.GetSession("userSession");

            // Only the escaped date is sent. The session user is read but not passed.
            string sql = "ACCo_Order_Select_State_Count '" + SqlEscape(date) + "'";
            using (var reader = iDB.GetQueryToDataReader(sql)) {
                // 데이터가 있다면
                while (reader.Read()) {
                    // Each row gives a text label from date0 and six counts from date1 to date6. A
                    // non-numeric count throws out of the method.
                    var graph = new GraphStateData(reader["date0"].ToString(), int.Parse(reader["date1"].ToString()), int.Parse(reader["date2"].ToString()), int.Parse(reader["date3"].ToString()), int.Parse(reader["date4"].ToString()), int.Parse(reader["date5"].ToString()), int.Parse(reader["date6"].ToString()));
                    ret.Add(graph);
                }
                return ret;
            }
        }

        public List<GraphRegData> GraphRegCount(string date) {
            List<GraphRegData> ret = new List<GraphRegData>();
            ACCoUser user = SessionManager.GetSession("userSession");

            string sql = "ACCo_Order_Count_Reg '" + SqlEscape(date) + "'";
            using (var reader = iDB.GetQueryToDataReader(sql)) {
                // 데이터가 있다면
                while (reader.Read()) {
                    // Each row pairs its date0 label with a manager count and a guest count.
                    var graph = new GraphRegData(reader["date0"].ToString(), int.Parse(reader["managerCnt"].ToString()), int.Parse(reader["guestCnt"].ToString()));
                    ret.Add(graph);
                }
                return ret;
            }
        }

        /// <summary>
        /// Holds the two totals returned by DataInfoCount. Both are plain int fields that stay 0
        /// unless a row sets them.
        /// </summary>
        public class DataTotalCount {
            public int guestCount;
            public int managerCount;
        }

        public DataTotalCount DataInfoCount() {
            DataTotalCount ret = new DataTotalCount();
            try {
                ACCoUser user = SessionManager.GetSession("userSession");
                string sql = "ACCo_Guest_Count_Select " + string.Format("{0}, ", user.user_id)
                    + "'" + SqlEscape(user.user_name) + "'";
                DataTable data = iDB.GetQueryToTable(sql);
                // With no rows, or when anything in the try throws, both counts stay at 0.
                if (data.Rows.Count > 0) {
                    ret.guestCount = int.Parse(data.Rows[0]["guestCount"].ToString());
                    ret.managerCount = int.Parse(data.Rows[0]["managerCount"].ToString());
                }
            } catch (Exception ex) { }
            return ret;
        }

        public SqlResult MemoReg(MemoData data) {
            SqlResult result = new SqlResult(false, "처리중오류입니다.");
            try {
                ACCoUser user = SessionManager.GetSession("userSession");
                // Memo id and company id are unquoted numbers, and date, title and contents are
                // escaped and quoted, followed by the named user parameters.
                string sql = "ACCo_Memo_Reg " + string.Format("{0}", data.Id) + ", " + string.Format("{0}", data.CoId) + ", '" + SqlEscape(data.Date) + "', '" + SqlEscape(data.Title) + "', '" + SqlEscape(data.Contents) + "'"
                    + ", @user_id = " + string.Format("'{0}'", user.user_id)
                    + ", @user_name = " + string.Format("'{0}'", SqlEscape(user.user_name));
                DataTable dataTable = iDB.GetQueryToTable(sql);
                // Success means only that at least one row came back; the row's content is never
                // inspected. The success text is set here, not read from the database.
                if (dataTable.Rows.Count > 0) {
                    result.result = true;
                    result.msg = "저장완료";
                }
            } catch (Exception ex) { }
            return result;
        }

        public SqlResult MemoDelete(int id) {
            SqlResult result = new SqlResult(false, "처리중오류입니다.");
            try {
                ACCoUser user = SessionManager.GetSession("userSession");
                string sql = "ACCo_Memo_Delete " + string.Format("{0}", id)
                    + ", @user_id = " + string.Format("'{0}'", user.user_id)
                    + ", @user_name = " + string.Format("'{0}'", SqlEscape(user.user_name));
                DataTable dataTable = iDB.GetQueryToTable(sql);
                // The preset failure is overwritten only when a row exists and its result and msg
                // columns parse.
                if (dataTable.Rows.Count > 0) {
                    result.result = bool.Parse(dataTable.Rows[0]["result"].ToString());
                    result.msg = dataTable.Rows[0]["msg"].ToString();
                }
            } catch (Exception ex) { }
            return result;
        }

        public List<MemoData> MemoList(string date) {
            List<MemoData> ret = new List<MemoData>();
            ACCoUser user = SessionManager.GetSession("userSession");

            string sql = string.Format("ACCo_Memo_Select '{0}', @user_id = '{1}', @user_name = '{2}'", SqlEscape(date), user.user_id, SqlEscape(user.user_name));
            using (var reader = iDB.GetQueryToDataReader(sql)) {
                // 데이터가 있다면
                while (reader.Read()) {
                    var data = new MemoData();
                    // Each memo row maps id, company, date, text, creator, deletion flag and
                    // deletion time. is_delete must be True or False text, or the parse throws.
                    data.Id = int.Parse(reader["id"].ToString());
                    data.CoId = int.Parse(reader["co_id"].ToString());
                    data.Date = reader["date"].ToString();
                    data.Title = reader["title"].ToString();
                    data.Contents = reader["contents"].ToString();
                    data.UserName = reader["user_name"].ToString();
                    data.RegDt = reader["reg_dt"].ToString();
                    data.IsDelete = Boolean.Parse(reader["is_delete"].ToString());
                    data.DelDt = reader["del_dt"].ToString();
                    ret.Add(data);
                }
                return ret;
            }
        }

        public List<BillKey> BillKeyList(int co_id, int guest_id) {
            List<BillKey> ret = new List<BillKey>();
            string sql = (string.Format("ACCo_BillKey_Select {0}, {1}", co_id, guest_id));
            // Each row is handed to BillKey.setBillKey, which does the column mapping. The table
            // is disposed once the loop ends.
            using (DataTable data = iDB.GetQueryToTable(sql)) {
                foreach (DataRow row in data.Rows) {
                    BillKey key = new BillKey();
                    key.setBillKey(row);
                    ret.Add(key);
                }
            }
            return ret;
        }

        public int BillKeyDelete(int co_id, int guest_id, string nid) {
            // nid goes through SqlStringLiteral, so a null or "null" value is sent as NULL. The
            // return value is whatever RunQueryEx reports.
            string sql = string.Format("ACCo_BillKey_Delete {0}, {1}, {2}", co_id, guest_id, SqlStringLiteral(nid));
            return iDB.RunQueryEx(sql);
        }

        internal List<object> BillLogList(int co_id, int guest_id, int order_id) {
            ACCoUser user = SessionManager.GetSession("userSession");
            // Sends the session user's login_id rather than user_id. The session is read and the
            // text is built outside the try, so those steps can still throw.
            string sql = string.Format("ACCo_Order_Payment_Log_Select {0},{1},{2},'{3}'", co_id, guest_id, order_id, SqlEscape(user.login_id));
            List<object> ret = new List<object>();
            try {
                // Any failure while reading returns the rows mapped so far instead of throwing, so
                // a partial list is possible.
                using (DataTable data = iDB.GetQueryToTable(sql)) {
                    foreach (DataRow row in data.Rows) {
                        // Only order_id is converted, through intParse, and card_app_no is passed
                        // through cardNoDecrypt. The other columns are copied as raw objects, so a
                        // NULL stays DBNull in the output.
                        ret.Add(new {
                            order_id = row["order_id"].ToString().intParse(),
                            log_type = row["log_type"],
                            payment_method = row["payment_method"],
                            cash = row["cash"],
                            transfer = row["transfer"],
                            point = row["point"],
                            card = row["card"],
                            card_app_no = row["card_app_no"].ToString().cardNoDecrypt(),
                            card_result_cd = row["card_result_cd"],
                            card_result_msg = row["card_result_msg"],
                            result = row["result"],
                            user_id = row["user_id"],
                            user_name = row["user_name"],
                            reg_dt = row["reg_dt"],
                        });
                    }
                }
            } catch (Exception e) {

            }
            return ret;
        }

        public int OrderPayChange(ACCoOrder order) {
            ACCoUser user = SessionManager.GetSession("userSession");
            // Amounts go in the order cash, transfer, point, card, followed by the session user.
            string sql = string.Format("ACCo_Order_Payment_Reg {0},{1},{2},{3},{4},{5},'{6}'",
                order.order_id, order.pay_cash, order.pay_transfer, order.pay_point, order.pay_card, user.user_id, SqlEscape(user.user_name));
            return iDB.RunQueryEx(sql);
        }
        public int OrderAddPayChange(ACCoOrder order) {
            ACCoUser user = SessionManager.GetSession("userSession");
            // Calls the same procedure as OrderPayChange, but with the add_ amounts and an
            // explicit @plus_minus=false after the positional arguments.
            string sql = string.Format("ACCo_Order_Payment_Reg {0},{1},{2},{3},{4},{5},'{6}', @plus_minus=false",
                order.order_id, order.add_pay_cash, order.add_pay_transfer, order.add_pay_point, order.add_pay_card, user.user_id, SqlEscape(user.user_name));
            return iDB.RunQueryEx(sql);
        }

        /// <summary>
        /// 요금 설정을 읽는 지점: 로그인한 사용자의 소속 회사.
        /// </summary>
        public Branch CBranchInfo {
            get {
                ACCoUser user = SessionManager.GetSession("userSession");
                // The company id text goes into the constructor's first argument, the slot
                // GetBranchList fills with an address, and the numeric id is also set in _id.
                return new Branch(user.co_id.ToString(), "") { _id = user.co_id };
            }
        }

        public ChargeCalcValue set_charge_info(int co_id, string start, string end) {
            // Sends the company id and the escaped start and end text.
            string sql = string.Format("ACCo_Order_Charge_Info_Select {0}, '{1}', '{2}'", co_id, SqlEscape(start), SqlEscape(end));
            try {
                using (DataTable table = iDB.GetQueryToTable(sql)) {
                    if (table.Rows.Count > 0) {
                        var row = table.Rows[0];
                        return new ChargeCalcValue {
                            result = row["result"].ToString().Equals("True"),
                            msg = row["msg"].ToString(),
                            totalMinutes = row["TotalMinutes"].ToString().intParse(),
                            overMinute = row["OverMinute"].ToString().intParse(),
                            overMinuteCount = row["OverMinuteCont"].ToString().intParse(),
                            totalPay = row["TotalPay"].ToString().intParse(),
                            basePay = row["BasePay"].ToString().intParse(),
                            addPay = row["AddPay"].ToString().intParse(),
                            commissionPay = row["CommssionPay"].ToString().intParse(),
                            withHoldingTex = row["WithHoldingTex"].ToString().intParse(),
                            baseTime = row["BaseTime"].ToString().intParse(),
                            baseCharge = row["BaseCharge"].ToString().intParse(),
                            overTime = row["OverTime"].ToString().intParse(),
                            overCharge = row["OverCharge"].ToString().intParse(),
                            commission = row["commission"].ToString().DoubleParse(),
                            with_holding_tex = row["with_holding_tex"].ToString().DoubleParse()
                        };
                    }
                }
            } catch (Exception ex) {
            }
            // Reached both when the query returns no rows and when anything above throws, so
            // callers see result false and cannot tell the two cases apart.
            return new ChargeCalcValue { result = false, msg = "처리중오류가 발생했습니다." };
        }


        public List<object> selectCenterList() {
            List<object> resultList = new List<object>();
            // A fixed first entry with id, level and p_id all 0 always leads the list, even when
            // the query returns nothing.
            resultList.Add(new {
                id = 0,
                level = 0,
                p_id = 0,
                name = "전체(삭제포함)"
            });
            // Asks the procedure for every center through @all = 1. Each row becomes an anonymous
            // object with the raw column values.
            string sql = "ACCo_Center_Selct_Active @all = 1";
            using (DataSet ds = iDB.GetQueryToDataSet(sql, "result_data")) {
                if (ds != null) {
                    foreach (DataRow row in ds.Tables["result_data"].Rows) {
                        resultList.Add(new {
                            id = row["co_id"],
                            level = row["level"],
                            p_id = row["p_id"],
                            name = row["co_name"]
                        });
                    }
                }
            }
            return resultList;
        }

        public List<object> selectCompanyList(string caption = "") {
            List<object> ret = new List<object>();

            string sql = "ACCo_Company_Select_home";
            using (SqlDataReader reader = iDB.GetQueryToDataReader(sql)) {
                while (reader.Read()) {
                    var json = reader["setting"].ToString();
                    // The <CoName> marker is replaced in the raw JSON text before parsing, so
                    // caption appears wherever the marker sits in each row's setting. The default
                    // empty caption leaves the text as it is.
                    if (caption != "") {
                        json = json.Replace("<CoName>", caption);
                    }
                    // Each row's setting must hold a JSON array. Its items are appended in row
                    // order, so the result is one flat list across all rows.
                    List<object> temp = JsonConvert.DeserializeObject<List<object>>(json);
                    ret.AddRange(temp);
                }
            }
            return ret;
        }

        public List<object> selectUsersRole() {
            List<object> ret = new List<object>();

            string sql = "ACCo_Select_Users_Role";
            using (SqlDataReader reader = iDB.GetQueryToDataReader(sql)) {
                while (reader.Read()) {
                    // The auth column of every row must be a JSON array; the arrays from all rows
                    // are joined into one list.
                    List<object> temp = JsonConvert.DeserializeObject<List<object>>(reader["auth"].ToString());
                    ret.AddRange(temp);
                }
            }
            return ret;
        }
        public List<object> selectUsersState() {
            List<object> ret = new List<object>();
            string sql = "ACCo_Select_Users_State";
            using (SqlDataReader reader = iDB.GetQueryToDataReader(sql)) {
                while (reader.Read()) {
                    // Same flattening as selectUsersRole, but read from the state column.
                    List<object> temp = JsonConvert.DeserializeObject<List<object>>(reader["state"].ToString());
                    ret.AddRange(temp);
                }
            }
            return ret;
        }

        public int DNISNumber(string telNumber) {
            int co_id = 0;
            // A plain SELECT rather than a procedure call, with the phone number escaped and
            // quoted.
            string sql = "select co_id from ACCo_DNIS_Number where tel_number = '" + SqlEscape(telNumber) + "'";
            using (SqlDataReader reader = iDB.GetQueryToDataReader(sql)) {
                while (reader.Read()) {
                    // If several rows match, the last one wins. With no match the method returns
                    // 0.
                    co_id = reader.GetInt32("co_id");
                }
            }
            return co_id;
        }


        public List<object> selectCompanyActive() {
            List<object> ret = new List<object>();

            string sql = "ACCo_Company_Select_Branch";
            using (SqlDataReader reader = iDB.GetQueryToDataReader(sql)) {
                while (reader.Read()) {
                    // Like selectCompanyList, but without the caption replacement: each row's
                    // setting array is appended as it is.
                    var json = reader["setting"].ToString();
                    List<object> temp = JsonConvert.DeserializeObject<List<object>>(json);
                    ret.AddRange(temp);
                }
            }
            return ret;
        }

        public List<object> selectCallGroup() {
            List<object> ret = new List<object>();
            string sql = "ACCo_Select_CallGroup";
            using (SqlDataReader reader = iDB.GetQueryToDataReader(sql)) {
                while (reader.Read()) {
                    // The p_id column must hold a JSON array for every row; the arrays are joined
                    // in row order.
                    List<object> temp = JsonConvert.DeserializeObject<List<object>>(reader["p_id"].ToString());
                    ret.AddRange(temp);
                }
            }
            return ret;
        }
    }
}
