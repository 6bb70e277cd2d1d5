/*
 * Reads and writes manager records by building SQL text, mostly stored-procedure calls, and
 * passing it to one SQLHelper instance. Every string value placed inside quotes first goes through
 * EscapeSql, while ints and bools are formatted straight into the text. List methods read rows
 * from a data reader, map named columns through DataReaderEx into model objects, and decrypt the
 * tel and jumin_no columns with AES as they read. Write methods return a SqlResult, and the state,
 * virtual account and withdrawal updates also send the id and name of the user held in the
 * "userSession" session.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Data;
using System.Data.SqlClient;
using AccompanyPC.Class;
using AccompanyPC.Common;
using AccompanyPC.Models;

namespace AccompanyPC.Sql
{
    /// <summary>
    /// Each method builds its own SQL text and opens and disposes its own reader or table; the only
    /// field is the helper.
    /// </summary>
    public class ManagerRepo
    {
        /// <summary>
        /// Created once per repository in the constructor and used by every query and procedure
        /// call below.
        /// </summary>
        private SQLHelper iDB;

        public ManagerRepo()
        {
            this.iDB = new SQLHelper();
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside the surrounding '...' literal; for
        /// example O'Neil becomes O''Neil. Null passes through as null, and string.Format writes a
        /// null argument as an empty string, so a null filter reaches the procedure as ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region 매니저 리스트 가져오기

        /// <summary>
        /// Lists managers through USP_CO_MANAGER_LIST, scoped by center, jisa, company and member
        /// ids plus a search type and term. How each id or search field narrows the result is
        /// decided inside the procedure, and rows keep the order it returns them in.
        /// </summary>
        public List<ACCoManager> GetManagerList(int center_id, int jisa_id, int co_id, int member_id, string findType, string find)
        {
            List<ACCoManager> list = new List<ACCoManager>();

            string sql = @"USP_CO_MANAGER_LIST @CENTER_ID={0},@JISA_ID={1},@CO_ID={2},@MEMBER_ID={3},@FIND_TYPE='{4}',@FIND='{5}'";
            // With ids 1, 2, 3 and 4, type "name" and term "abc", the text becomes
            // USP_CO_MANAGER_LIST
            // @CENTER_ID=1,@JISA_ID=2,@CO_ID=3,@MEMBER_ID=4,@FIND_TYPE='name',@FIND='abc'. Only
            // the two string values sit inside quotes in the template, so only they need
            // EscapeSql.
            sql = string.Format(sql, center_id, jisa_id, co_id, member_id, EscapeSql(findType), EscapeSql(find));
            
            // Display numbers start at 1 and grow by one per row read, so three rows get no 1, 2
            // and 3; they follow reader order, not any id.
            int cnt = 1;
            // The using block disposes the reader even if mapping a row throws; the list is
            // returned only after the whole result set has been read.
            using (SqlDataReader rd = iDB.GetQueryToDataReader(sql))
            {
                while (rd.Read())
                {
                    // Each column is read by name, so the procedure must return every column
                    // listed here. tel and jumin_no are stored encrypted and are decrypted with
                    // AES.DecryptText before they reach the model.
                    ACCoManager data = new ACCoManager
                    {
                        no = cnt++,
                        center_id = DataReaderEx.GetInt32(rd, "center_id"),
                        center_name = DataReaderEx.GetString(rd, "center_name"),
                        jisa_id = DataReaderEx.GetInt32(rd, "jisa_id"),
                        jisa_name = DataReaderEx.GetString(rd, "jisa_name"),
                        member_id = DataReaderEx.GetInt32(rd, "member_id"),
                        member_name = DataReaderEx.GetString(rd, "member_name"),

                        manager_id = DataReaderEx.GetInt32(rd, "manager_id"),
                        state = DataReaderEx.GetInt32(rd, "state"),
                        name = DataReaderEx.GetString(rd, "name"),
                        tel = AES.DecryptText(DataReaderEx.GetString(rd, "tel")),
                        gender = DataReaderEx.GetString(rd, "gender"),
                        jumin_no = AES.DecryptText(DataReaderEx.GetString(rd, "jumin_no")),
                        address = DataReaderEx.GetString(rd, "address"),
                        address_detail = DataReaderEx.GetString(rd, "address_detail"),
                        email = DataReaderEx.GetString(rd, "email"),

                        license_self = DataReaderEx.GetBoolean(rd, "license_self"),
                        license_nurse = DataReaderEx.GetBoolean(rd, "license_nurse"),
                        license_nurse_assistant = DataReaderEx.GetBoolean(rd, "license_nurse_assistant"),
                        license_social_worker = DataReaderEx.GetBoolean(rd, "license_social_worker"),
                        license_care_worker = DataReaderEx.GetBoolean(rd, "license_care_worker"),
                        license_other = DataReaderEx.GetString(rd, "license_other"),
                        insurance_type = DataReaderEx.GetInt16(rd, "insurance_type"),
                        insurance_name = DataReaderEx.GetString(rd, "insurance_name"),
                        insurance_number = DataReaderEx.GetString(rd, "insurance_number"),
                        insurance_start = DataReaderEx.GetString(rd, "insurance_start"),
                        insurance_end = DataReaderEx.GetString(rd, "insurance_end"),

                        introduce = DataReaderEx.GetString(rd, "introduce"),
                        photo_url = DataReaderEx.GetString(rd, "photo_url"),
                        id_card_url = DataReaderEx.GetString(rd, "id_card_url"),
                        id_card_face_url = DataReaderEx.GetString(rd, "id_card_face_url"),
                        my_face_icon_url = DataReaderEx.GetString(rd, "my_face_icon_url"),

                        branch_id = DataReaderEx.GetInt32(rd, "branch_id"),
                        branch_name = DataReaderEx.GetString(rd, "branch_name"),
                        virtual_account_id = DataReaderEx.GetInt32(rd, "virtual_account_id"),
                        virtual_account_name = DataReaderEx.GetString(rd, "virtual_account_name"),
                        withdrawal_account_bank = DataReaderEx.GetString(rd, "withdrawal_account_bank"),
                        withdrawal_account_no = DataReaderEx.GetString(rd, "withdrawal_account_no"),
                        withdrawal_account_name = DataReaderEx.GetString(rd, "withdrawal_account_name"),
                        mileage = DataReaderEx.GetInt32(rd, "mileage"),
                        
                        reg_dt = DataReaderEx.GetDateTime(rd, "reg_dt"),
                        
                    };

                    list.Add(data);
                }
            }
            // An empty result set gives an empty list, not null.
            return list;
        }
        #endregion
        #region GetManagerScheduleList 스케쥴리스트
        /// <summary>
        /// Returns the orders whose state is 1, 2 or 3 for one manager; the member_id argument is
        /// the value placed in the MANAGER_ID condition.
        /// </summary>
        public List<ACCoManagerSchedule> GetManagerScheduleList(int member_id)
        {
            List<ACCoManagerSchedule> list = new List<ACCoManagerSchedule>();

            // WITH (NOLOCK) reads without taking shared locks, so rows being changed by another
            // transaction can be seen before they commit.
            string sql = @"	SELECT
                                ORDER_ID,
                                [STATE],
                                ACCOMPANY_DT,
                                ACCOMPANY_TIME_START,
                                ACCOMPANY_TIME_END
                                FROM PT_REQ_ORDER_BASIC WITH (NOLOCK)
                                WHERE MANAGER_ID = {0}
                                AND ([STATE] = 1 OR [STATE] = 2 OR [STATE] = 3)";
            // member_id is an int, so it goes into {0} without quotes or escaping; 15 yields WHERE
            // MANAGER_ID = 15.
            sql = string.Format(sql, member_id);

            using (SqlDataReader rd = iDB.GetQueryToDataReader(sql))
            {
                while (rd.Read())
                {
                    // No running number is assigned here, unlike the manager lists; each row is
                    // identified by its order_id.
                    ACCoManagerSchedule data = new ACCoManagerSchedule
                    {
                        order_id = DataReaderEx.GetInt32(rd, "order_id"),
                        state = DataReaderEx.GetString(rd, "state"),
                        accompany_dt = DataReaderEx.GetString(rd, "accompany_dt"),
                        accompany_time_start = DataReaderEx.GetString(rd, "accompany_time_start"),
                        accompany_time_end = DataReaderEx.GetString(rd, "accompany_time_end"),
                    };

                    list.Add(data);
                }
            }
            return list;
        }
        #endregion

        #region Update_State_Cert 매니저 승인완료 ,반려
        /// <summary>
        /// Sets a manager's state through USP_COMANAGER_STATE_UPDATE and records the session user
        /// as the one making the change. Which state values mean approval or rejection is left to
        /// the procedure.
        /// </summary>
        public SqlResult Update_State_Cert(int manager_id, int state)
        {
            // The user_id and user_name of this session object are read right away, so a null
            // result here would throw a NullReferenceException before any SQL runs.
            ACCoUser userData = SessionManager.GetSession("userSession");

            // user_id goes in unquoted and user_name quoted and escaped; the SqlResult comes
            // straight from RunProcedure.
            return iDB.RunProcedure(String.Format(@"USP_COMANAGER_STATE_UPDATE @MANAGER_ID={0},@STATE={1},@CO_UID={2},@CO_USERNAME='{3}'",
                                                                    manager_id, state, userData.user_id, EscapeSql(userData.user_name)
                                                             ));
        }
        #endregion
        #region VirtualAccountIssuance 가상계좌 발급
        /// <summary>
        /// Asks USP_COMANAGER_VIRTAUL_ACCOUNT_UPDATE to issue a virtual account for one manager,
        /// passing only the manager id and the session user; all account details are chosen inside
        /// the procedure.
        /// </summary>
        public SqlResult VirtualAccountIssuance(int manager_id)
        { 
            ACCoUser userData = SessionManager.GetSession("userSession");

            return iDB.RunProcedure(String.Format(@"USP_COMANAGER_VIRTAUL_ACCOUNT_UPDATE @MANAGER_ID={0},@CO_UID={1},@CO_USERNAME='{2}'",
                                                                    manager_id, userData.user_id, EscapeSql(userData.user_name)
                                                             ));
        }
        /// <summary>
        /// Stores a manager's withdrawal bank, account number and holder name through
        /// USP_COMANAGER_WITHDRAWAL_ACCOUNT, stamped with the session user like the other updates.
        /// </summary>
        public SqlResult WithdrawalAccountRegister(int manager_id, string withdrawal_account_bank, string withdrawal_account_no, string withdrawal_account_name)
        {
            ACCoUser userData = SessionManager.GetSession("userSession");

            // The three account fields and the user name are all quoted, so each is escaped first;
            // a null field arrives as '' through string.Format.
            return iDB.RunProcedure(String.Format(@"USP_COMANAGER_WITHDRAWAL_ACCOUNT @MANAGER_ID={0},@WD_ACCOUNT_BANK='{1}',@WD_ACCOUNT_NO='{2}',@WD_ACCOUNT_NAME='{3}',@CO_UID={4},@CO_USERNAME='{5}'",
                                                                    manager_id, EscapeSql(withdrawal_account_bank), EscapeSql(withdrawal_account_no), EscapeSql(withdrawal_account_name), userData.user_id, EscapeSql(userData.user_name)
                                                             ));

        }
        #endregion
        #region GetManagerAssignList 매니저 배정 리스트
        public List<ACCoManagerAssign> GetManagerAssignList(int member_id = 0, string accompany_dt = "")
        {
            List<ACCoManagerAssign> list = new List<ACCoManagerAssign>();

            string sql = string.Format(@"USP_COMANAGER_ASSIGN_LIST @MEMBER_ID={0},@ACCOMPANY_DT='{1}'", member_id, EscapeSql(accompany_dt));

            // Same 1-based running number as GetManagerList, counted in reader order.
            int cnt = 1;
            using (SqlDataReader rd = iDB.GetQueryToDataReader(sql))
            {
                while (rd.Read())
                {
                    // Carries the manager columns of GetManagerList without the center, jisa and
                    // member fields, and adds total_count, isaccompany and four per-state counts
                    // from state2 to state5, all of which the procedure must return.
                    ACCoManagerAssign data = new ACCoManagerAssign
                    {
                        no = cnt++
           ,manager_id = DataReaderEx.GetInt32(rd,"manager_id")
           ,state = DataReaderEx.GetInt32(rd, "state")
           ,name = DataReaderEx.GetString(rd, "name")
           ,tel = AES.DecryptText(DataReaderEx.GetString(rd, "tel"))
           ,gender = DataReaderEx.GetString(rd, "gender")
           ,jumin_no = AES.DecryptText(DataReaderEx.GetString(rd, "jumin_no"))
           ,address = DataReaderEx.GetString(rd, "address")
           ,address_detail = DataReaderEx.GetString(rd, "address_detail")
           ,email = DataReaderEx.GetString(rd, "email")
           ,license_self = DataReaderEx.GetBoolean(rd, "license_self")
           ,license_nurse = DataReaderEx.GetBoolean(rd, "license_nurse")
           ,license_nurse_assistant = DataReaderEx.GetBoolean(rd, "license_nurse_assistant")
           ,license_social_worker = DataReaderEx.GetBoolean(rd, "license_social_worker")
           ,license_care_worker = DataReaderEx.GetBoolean(rd, "license_care_worker")
           ,license_other = DataReaderEx.GetString(rd, "license_other")
           ,insurance_type = DataReaderEx.GetInt16(rd, "insurance_type")
            ,insurance_name = DataReaderEx.GetString(rd, "insurance_name")
            ,insurance_number = DataReaderEx.GetString(rd, "insurance_number")
            ,insurance_start = DataReaderEx.GetString(rd, "insurance_start")
            ,insurance_end = DataReaderEx.GetString(rd, "insurance_end")
            ,introduce = DataReaderEx.GetString(rd, "introduce")
            ,photo_url = DataReaderEx.GetString(rd, "photo_url")
            ,id_card_url = DataReaderEx.GetString(rd, "id_card_url")
            ,id_card_face_url = DataReaderEx.GetString(rd, "id_card_face_url")
            ,my_face_icon_url = DataReaderEx.GetString(rd, "my_face_icon_url")
            ,branch_id = DataReaderEx.GetInt32(rd, "branch_id")
            ,branch_name = DataReaderEx.GetString(rd, "branch_name")
            ,virtual_account_id = DataReaderEx.GetInt32(rd, "virtual_account_id")
            ,virtual_account_name = DataReaderEx.GetString(rd, "virtual_account_name")
            ,withdrawal_account_bank = DataReaderEx.GetString(rd, "withdrawal_account_bank")
            ,withdrawal_account_no = DataReaderEx.GetString(rd, "withdrawal_account_no")
            ,withdrawal_account_name = DataReaderEx.GetString(rd, "withdrawal_account_name")
            ,mileage = DataReaderEx.GetInt32(rd, "mileage")
            ,reg_dt = DataReaderEx.GetDateTime(rd, "reg_dt")
            ,total_count = DataReaderEx.GetInt32(rd, "total_count")
            ,isaccompany = DataReaderEx.GetInt32(rd,"isaccompany")
            ,state2_count = DataReaderEx.GetInt32(rd, "state2_count")
            ,state3_count = DataReaderEx.GetInt32(rd, "state3_count")
            ,state4_count = DataReaderEx.GetInt32(rd, "state4_count")
            ,state5_count = DataReaderEx.GetInt32(rd, "state5_count")
                   
                    };

                    list.Add(data);
                }
            }
            return list;
        }
        #endregion
        #region ManagerManualAssign 매니저수동배정
        /// <summary>
        /// Assigns an order to a manager by hand through USP_COMANAGER_MANUAL_ASSIGN; unlike the
        /// state and account updates it sends no session user.
        /// </summary>
        public SqlResult ManagerManualAssign( int manager_id, int order_id)
        {
            
            return iDB.RunProcedure(String.Format(@"USP_COMANAGER_MANUAL_ASSIGN @MANAGER_ID={0}, @ORDER_ID={1}",
                                                                    manager_id, order_id
                                                             ));
        }
        #endregion
        #region ManagerSaveMoney 매니저 적립금 이력
        public SqlResult ManagerSaveMoney(int manager_id, int type, int amount, string remark)
        {
            // Writes one saved-money history entry. type and amount go in as plain integers, so a
            // negative amount is sent unchanged, and only remark is quoted and escaped.
            return iDB.RunProcedure(String.Format(@"USP_COMANAGER_SAVE_MONEY_HISTORY  @MANAGER_ID={0}, @TYPE={1}, @AMOUNT={2},@REMARK='{3}'",
                                                                    manager_id, type, amount, EscapeSql(remark)
                                                             ));
        }
        #endregion
        #region ManagerTelSerch 매니저전화
        /// <summary>
        /// Looks up one manager's phone number and returns it decrypted, or "" when no row matches.
        /// </summary>
        public string ManagerTelSearch(int managerId)
        {

            // The id is appended unquoted, so 7 gives WHERE MANAGER_ID = 7; a DataTable is loaded
            // here instead of a reader.
            string strsql = @"	SELECT TEL FROM CO_MANAGER 
                                WITH (NOLOCK) WHERE MANAGER_ID = " + 
                                string.Format(@"{0}", managerId);

            // An order with no manager (manager_id 0) finds no row: "" tells OrderPage to make no call.
            DataTable table = iDB.GetQueryToTable(strsql);
            // Only the first row is used. The column is selected as TEL and read as "tel";
            // DataTable column lookup falls back to a case-insensitive match, so the two spellings
            // still meet.
            return table.Rows.Count == 0 ? "" : AES.DecryptText(table.Rows[0]["tel"].ToString());
        }
        #endregion
        #region ManagerRegisterest 매니저등록
        /// <summary>
        /// Registers a manager by running USP_COMANAGER_REG with positional arguments, so their
        /// order must match the procedure's parameter list exactly. The outcome is read from the
        /// first row the procedure returns, not from RunProcedure.
        /// </summary>
        public SqlResult ManagerRegister(ManagerData info)
        {
             string sql = "";
            // co_id, manager_id and state are bare numbers, text fields are joined as runs of
            // '...','...', and each license flag is formatted as True or False without quotes.
            // jumin_no is passed through Encrypt() before escaping, so the quoted value is the
            // encrypted text. For example, co_id 3, manager_id 0, state 1 and name "abc" start the
            // text as EXEC USP_COMANAGER_REG 3,0,1,'abc','.
            sql = @"	EXEC USP_COMANAGER_REG "
                + string.Format(@"{0},", info.co_id)
                + string.Format(@"{0},", info.manager_id)
                + string.Format(@"{0},", info.state)
                + "'" + EscapeSql(info.name)
                + "','" + EscapeSql(info.Tel)
                + "','" + EscapeSql(info.jumin_no.Encrypt())
                + "','" + EscapeSql(info.gender)
                + "','" + EscapeSql(info.address)
                + "','" + EscapeSql(info.address_detail)
                + "',"
                + string.Format(@"{0},", info.license_self)
                + string.Format(@"{0},", info.license_nurse)
                + string.Format(@"{0},", info.license_nurse_assistant)
                + string.Format(@"{0},", info.license_social_worker)
                + string.Format(@"{0},", info.license_care_worker)
                + "'" + EscapeSql(info.license_other)
                + "',"
                + string.Format(@"{0},", info.insurance_type)
                + "'" + EscapeSql(info.insurance_number)
                + "','" + EscapeSql(info.insurance_start)
                + "','" + EscapeSql(info.insurance_end)
                + "','" + EscapeSql(info.introduce)
                + "','" + EscapeSql(info.id_card_url)
                + "','" + EscapeSql(info.id_card_face_url)
                + "','" + EscapeSql(info.my_face_icon_url)
                + "','" + EscapeSql(info.withdrawal_account_bank)
                + "','" + EscapeSql(info.withdrawal_account_no)
                + "','" + EscapeSql(info.withdrawal_account_name)
                + "'";


            // GetQueryToTable is used because the outcome comes back as a result set with RESULT
            // and MESSAGE columns.
            DataTable dt2 = iDB.GetQueryToTable(sql);

            // The procedure must return at least one row, since Rows[0] throws on an empty table.
            // RESULT must read as True or False, case ignored, or Boolean.Parse throws a
            // FormatException; MESSAGE is passed on unchanged.
            return new SqlResult(Boolean.Parse(dt2.Rows[0]["RESULT"].ToString()), dt2.Rows[0]["MESSAGE"].ToString());
        }
        #endregion
        #region GetManagerCalcList      계산매니저
        /// <summary>
        /// Lists managers for calculation through USP_CO_MANAGER_CALC_LIST, with the same scope ids
        /// as GetManagerList but no search fields.
        /// </summary>
        public List<ACCoManager> GetManagerCalcList(int center_id, int jisa_id, int co_id, int member_id)
        {
            List<ACCoManager> list = new List<ACCoManager>();

            string sql = @"USP_CO_MANAGER_CALC_LIST @CENTER_ID={0},@JISA_ID={1},@CO_ID={2},@MEMBER_ID={3}";
            // All four values are ints, so none are quoted or escaped.
            sql = string.Format(sql, center_id, jisa_id, co_id, member_id);

            int cnt = 1;
            using (SqlDataReader rd = iDB.GetQueryToDataReader(sql))
            {
                while (rd.Read())
                {
                    // Maps the same model as GetManagerList with two differences: tel is decrypted
                    // with AES.DecryptTel instead of DecryptText, and insurance_number,
                    // insurance_start and insurance_end are not read, so they stay unset in this
                    // list.
                    ACCoManager data = new ACCoManager
                    {
                        no = cnt++,
                        center_id = DataReaderEx.GetInt32(rd, "center_id"),
                        center_name = DataReaderEx.GetString(rd, "center_name"),
                        jisa_id = DataReaderEx.GetInt32(rd, "jisa_id"),
                        jisa_name = DataReaderEx.GetString(rd, "jisa_name"),
                        member_id = DataReaderEx.GetInt32(rd, "member_id"),
                        member_name = DataReaderEx.GetString(rd, "member_name"),

                        manager_id = DataReaderEx.GetInt32(rd, "manager_id"),
                        state = DataReaderEx.GetInt32(rd, "state"),
                        name = DataReaderEx.GetString(rd, "name"),
                        tel = AES.DecryptTel(DataReaderEx.GetString(rd, "tel")),
                        gender = DataReaderEx.GetString(rd, "gender"),
                        jumin_no = AES.DecryptText(DataReaderEx.GetString(rd, "jumin_no")),
                        address = DataReaderEx.GetString(rd, "address"),
                        address_detail = DataReaderEx.GetString(rd, "address_detail"),
                        email = DataReaderEx.GetString(rd, "email"),

                        license_self = DataReaderEx.GetBoolean(rd, "license_self"),
                        license_nurse = DataReaderEx.GetBoolean(rd, "license_nurse"),
                        license_nurse_assistant = DataReaderEx.GetBoolean(rd, "license_nurse_assistant"),
                        license_social_worker = DataReaderEx.GetBoolean(rd, "license_social_worker"),
                        license_care_worker = DataReaderEx.GetBoolean(rd, "license_care_worker"),
                        license_other = DataReaderEx.GetString(rd, "license_other"),
                        insurance_type = DataReaderEx.GetInt16(rd, "insurance_type"),
                        insurance_name = DataReaderEx.GetString(rd, "insurance_name"),

                        introduce = DataReaderEx.GetString(rd, "introduce"),
                        photo_url = DataReaderEx.GetString(rd, "photo_url"),
                        id_card_url = DataReaderEx.GetString(rd, "id_card_url"),
                        id_card_face_url = DataReaderEx.GetString(rd, "id_card_face_url"),
                        my_face_icon_url = DataReaderEx.GetString(rd, "my_face_icon_url"),

                        branch_id = DataReaderEx.GetInt32(rd, "branch_id"),
                        branch_name = DataReaderEx.GetString(rd, "branch_name"),
                        virtual_account_id = DataReaderEx.GetInt32(rd, "virtual_account_id"),
                        virtual_account_name = DataReaderEx.GetString(rd, "virtual_account_name"),
                        withdrawal_account_bank = DataReaderEx.GetString(rd, "withdrawal_account_bank"),
                        withdrawal_account_no = DataReaderEx.GetString(rd, "withdrawal_account_no"),
                        withdrawal_account_name = DataReaderEx.GetString(rd, "withdrawal_account_name"),
                        mileage = DataReaderEx.GetInt32(rd, "mileage"),

                        reg_dt = DataReaderEx.GetDateTime(rd, "reg_dt"),

                    };

                    list.Add(data);
                }
            }
            return list;
        }
        #endregion

        #region 리포트 개인별 매출

        /// <summary>
        /// Reports one member's income per period through USP_REPORT_INCOME_MANAGER. The dates are
        /// passed as quoted text, so their format must be one the procedure accepts.
        /// </summary>
        public List<ManagerIncome> GetReportManagerIncome(int member_id, string start_dt, string end_dt)
        {
            List<ManagerIncome> list = new List<ManagerIncome>();

            string sql = string.Format(@"USP_REPORT_INCOME_MANAGER @MEMBER_ID={0},@START_DT='{1}', @END_DT='{2}'", member_id, EscapeSql(start_dt), EscapeSql(end_dt));

            using (SqlDataReader rd = iDB.GetQueryToDataReader(sql))
            {
                while (rd.Read())
                {
                    // The count property is filled from the "cnt" column, and dt stays the string
                    // the procedure returns.
                    ManagerIncome data = new ManagerIncome
                    {
                        dt = DataReaderEx.GetString(rd, "dt"),
                        count = DataReaderEx.GetInt32(rd, "cnt"),
                        cost = DataReaderEx.GetInt32(rd, "cost"),
                        receipts = DataReaderEx.GetInt32(rd, "receipts"),
                    };

                    list.Add(data);
                }
            }
            return list;
        }
        #endregion

        #region 리포트 전체 출결 현황

        public List<ManagerAllAccountBook> GetReportManagerAllAccountBook(string start_dt, string end_dt, int coId, bool option_00, bool option_10, bool option_20, bool option_30, bool option_40, bool option_01, bool option_11, bool option_21, bool option_31, bool option_41)
        {
            List<ManagerAllAccountBook> list = new List<ManagerAllAccountBook>();
            // Placeholders {3} to {12} take the bools in parameter order, formatted as True or
            // False: option_00 true and option_10 false give @OPTION_00=True, @OPTION_10=False.
            // coId is an int but sits inside quotes, giving @CO_ID='5' for 5.
            string sql = string.Format(@"USP_REPORT_COMANAGER_ACCOUNT_BOOK  @START_DT='{0}', @END_DT='{1}',@CO_ID='{2}'"
                                            + ",@OPTION_00={3}, @OPTION_10={4}, @OPTION_20={5}, @OPTION_30={6}, @OPTION_40={7}"
                                            + ",@OPTION_01={8}, @OPTION_11={9}, @OPTION_21={10}, @OPTION_31={11}, @OPTION_41={12}",
                                            EscapeSql(start_dt), EscapeSql(end_dt), coId, option_00, option_10, option_20, option_30, option_40, option_01, option_11, option_21, option_31, option_41);
            using (SqlDataReader rd = iDB.GetQueryToDataReader(sql))
            {
                while (rd.Read())
                {
                    // Besides the shared book fields it reads meeting and hospital places with
                    // their details plus cost and commission, which the procedure must return for
                    // this call.
                    ManagerAllAccountBook data = new ManagerAllAccountBook
                    {
                        manager_id = DataReaderEx.GetInt32(rd, "manager_id"),
                        name = DataReaderEx.GetString(rd, "name"),
                        type_string = DataReaderEx.GetString(rd, "type_string"),
                        amount = DataReaderEx.GetInt32(rd, "amount"),
                        amount_dt = DataReaderEx.GetString(rd, "amount_dt"),
                        co_uid = DataReaderEx.GetInt32(rd, "co_uid"),
                        remark = DataReaderEx.GetString(rd, "remark"),
                        sub_type = DataReaderEx.GetString(rd, "sub_type"),
                        sum_total = DataReaderEx.GetInt32(rd, "sum_total"),
                        meeting = DataReaderEx.GetString(rd, "meeting"),
                        meeting_detail = DataReaderEx.GetString(rd, "meeting_detail"),
                        hospital = DataReaderEx.GetString(rd, "hospital"),
                        hospital_detail = DataReaderEx.GetString(rd, "hospital_detail"),
                        cost = DataReaderEx.GetInt32(rd, "cost"),
                        commission = DataReaderEx.GetInt32(rd, "commission"),
                    };

                    list.Add(data);
                }
            }
            return list;
        }
        #endregion
        #region 리포트 개인 출결현황

        public List<ManagerIndividualAccountBook> GetReportManagerIndividualAccountBook(int manager_id, string start_dt, string end_dt,  bool option_00, bool option_10, bool option_20, bool option_30,  bool option_40, bool option_01, bool option_11, bool option_21)
        {
            List<ManagerIndividualAccountBook> list = new List<ManagerIndividualAccountBook>();
            // The call is split across two string.Format results that are joined; the second
            // starts with a comma so the argument list stays continuous, as in
            // @OPTION_30=True,@OPTION_40=False. Each half numbers its placeholders from {0}, so
            // edits must keep the indexes matched to that half's own arguments.
            string sql = string.Format(@"USP_REPORT_COMANAGER_ACCOUNT_BOOK @MANAGER_ID={0}, @START_DT='{1}', @END_DT='{2}', @CO_ID='{3}', @OPTION_00={4}, @OPTION_10={5}, @OPTION_20={6}, @OPTION_30={7}",
                                            manager_id, EscapeSql(start_dt), EscapeSql(end_dt), 0, option_00, option_10, option_20, option_30)
                       + string.Format(@",@OPTION_40={0}, @OPTION_01={1}, @OPTION_11={2}, @OPTION_21={3}, @OPTION_31=0, @OPTION_41=0 ",
                                            option_40, option_01, option_11, option_21);
            using (SqlDataReader rd = iDB.GetQueryToDataReader(sql))
            {
                while (rd.Read())
                {
                    // Reads only the shared book columns; name and the meeting, hospital, cost and
                    // commission columns of the company-wide version are not mapped here.
                    ManagerIndividualAccountBook data = new ManagerIndividualAccountBook
                    {
                        manager_id = DataReaderEx.GetInt32(rd, "manager_id"),
                        
                        type_string = DataReaderEx.GetString(rd, "type_string"),
                        amount = DataReaderEx.GetInt32(rd, "amount"),
                        amount_dt = DataReaderEx.GetString(rd, "amount_dt"),
                        co_uid = DataReaderEx.GetInt32(rd, "co_uid"),
                        remark = DataReaderEx.GetString(rd, "remark"),
                        sub_type = DataReaderEx.GetString(rd, "sub_type"),
                        sum_total = DataReaderEx.GetInt32(rd, "sum_total"),
                    };
                    list.Add(data);
                }
            }
            return list;
        }
        #endregion
        #region 리포트 개인 메니저 완료리스트
        /// <summary>
        /// Returns completed-order rows for one manager from USP_REPORT_COMANAGER_COMPLETE_COUNT,
        /// mapped into the same ManagerIndividualAccountBook shape as the individual account book,
        /// so the procedure must return those columns.
        /// </summary>
        public List<ManagerIndividualAccountBook> GetReportManagerCompleteCount(int manager_id, string start_dt, string end_dt)
        {
            List<ManagerIndividualAccountBook> list = new List<ManagerIndividualAccountBook>();
            // manager_id goes in bare and both dates are quoted and escaped.
            string sql = string.Format(@"USP_REPORT_COMANAGER_COMPLETE_COUNT @MANAGER_ID={0}, @START_DT='{1}', @END_DT='{2}'", manager_id, EscapeSql(start_dt), EscapeSql(end_dt));
            using (SqlDataReader rd = iDB.GetQueryToDataReader(sql))
            {
                while (rd.Read())
                {
                    ManagerIndividualAccountBook data = new ManagerIndividualAccountBook
                    {
                        manager_id = DataReaderEx.GetInt32(rd, "manager_id"),

                        type_string = DataReaderEx.GetString(rd, "type_string"),
                        amount = DataReaderEx.GetInt32(rd, "amount"),
                        amount_dt = DataReaderEx.GetString(rd, "amount_dt"),
                        co_uid = DataReaderEx.GetInt32(rd, "co_uid"),
                        remark = DataReaderEx.GetString(rd, "remark"),
                        sub_type = DataReaderEx.GetString(rd, "sub_type"),
                        sum_total = DataReaderEx.GetInt32(rd, "sum_total"),
                    };

                    list.Add(data);
                }
            }
            return list;
        }
        #endregion

        #region 리포트 개인 월별 매출
        /// <summary>
        /// Monthly sales for one manager through USP_REPORT_INCOME_MANAGER_MONTH_SALES. Each row
        /// gives a month label, an order count taken from "cnt", and cost, income, commission and
        /// taxpay as integers.
        /// </summary>
        public List<ManagerMonthCost> GetReportManagerMonthAccount(int manager_id, string start_dt, string end_dt)
        {
            List<ManagerMonthCost> list = new List<ManagerMonthCost>();

            string sql = string.Format(@"USP_REPORT_INCOME_MANAGER_MONTH_SALES @MANAGER_ID={0}, @START_DT='{1}', @END_DT='{2}'", manager_id, EscapeSql(start_dt), EscapeSql(end_dt));

            using (SqlDataReader rd = iDB.GetQueryToDataReader(sql))
            {
                while (rd.Read())
                {
                    ManagerMonthCost data = new ManagerMonthCost
                    {
                        month_dt = DataReaderEx.GetString(rd, "month_dt"),
                        count = DataReaderEx.GetInt32(rd, "cnt"),
                        cost = DataReaderEx.GetInt32(rd, "cost"),
                        income = DataReaderEx.GetInt32(rd, "income"),
                        commission = DataReaderEx.GetInt32(rd, "commission"),
                        taxpay = DataReaderEx.GetInt32(rd, "taxpay"),
                    };

                    list.Add(data);
                }
            }
            return list;
        }
        #endregion
        #region GetManagerLocationList
        /// <summary>
        /// Returns location rows for managers whose login_state is true, from
        /// USP_CO_MANAGER_LOCATION_LIST called without arguments.
        /// </summary>
        public List<ACCoManagerLocation> GetManagerLocationList()
        {
            List<ACCoManagerLocation> locationList = new List<ACCoManagerLocation>();

            // The procedure name is sent alone, so it runs with the defaults of its parameters, if
            // it has any.
            string sql = @"USP_CO_MANAGER_LOCATION_LIST ";

            using (SqlDataReader rd = iDB.GetQueryToDataReader(sql))
            {
                while (rd.Read())
                {
                    // Every row is fully mapped, with its tel decrypted, before the login check,
                    // so rows that are later dropped are still read and decrypted.
                    ACCoManagerLocation data = new ACCoManagerLocation
                    {
                        co_id = DataReaderEx.GetInt32(rd, "co_id"),
                        center_name = DataReaderEx.GetString(rd, "center_name"),
                        jisa_name = DataReaderEx.GetString(rd, "jisa_name"),
                        manager_id = DataReaderEx.GetInt32(rd, "manager_id"),
                        name = DataReaderEx.GetString(rd, "name"),
                        gender = DataReaderEx.GetString(rd, "gender"),
                        tel = AES.DecryptText(DataReaderEx.GetString(rd, "tel")),

                        login_state = DataReaderEx.GetBoolean(rd, "login_state"),
                        lat = DataReaderEx.GetDouble(rd, "lat"),
                        lng = DataReaderEx.GetDouble(rd, "lng"),
                        reg_dt = DataReaderEx.GetDateTime(rd, "reg_dt"),
                    };
                    // Rows with login_state false are skipped; if no manager is logged in, the
                    // list comes back empty.
                    if (data.login_state == true)
                    {
                        locationList.Add(data);
                    }
                }
            }

            return locationList;
        }
        #endregion

    }
}
