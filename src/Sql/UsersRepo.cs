/*
 * Wraps the user-account stored procedures and one direct table query behind methods that build
 * SQL text, pass it to SQLHelper, and map the returned rows onto ACCoUser, ResultMsg or SqlResult
 * objects. GetLogin is the sign-in path: it clears and then refills the "userSession" entry in
 * SessionManager and writes the row's pw_pun value to AES.key, so code reading either depends on a
 * prior call that returned a row. Apart from GetRole, queries are built by concatenation, with
 * every string argument passed through EscapeSql before being quoted. Error handling differs:
 * GetRole and GetLogin swallow exceptions into a default, the ResultMsg methods turn them into a
 * message, and GetUserList, getVersion, RegisterUsers and ChangePassword let them propagate.
 */
using AccompanyPC.Class;
using AccompanyPC.Common;
using AccompanyPC.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows;

namespace AccompanyPC.Sql
{
    /// <summary>
    /// Runs login, lookup and account procedures on SQL Server through SQLHelper, and turns
    /// their rows into ACCoUser objects or result messages.
    /// </summary>
    public class UsersRepo
    {
        /// <summary>
        /// Created in the constructor and reused by every method; each call hands it a finished SQL
        /// string or, in GetRole, asks it for a connection.
        /// </summary>
        private SQLHelper iDB;

        public UsersRepo()
        {
            // Each repository instance has its own SQLHelper.
            iDB = new SQLHelper();
        }

        /// <summary>
        /// 로그인 권한 가져오기
        /// </summary>
        public string GetRole(string login_id, string login_pw)
        {
            // Declared outside the try so the finally block can close whatever was opened even
            // when the query fails part way.
            SqlConnection connection = null;
            SqlDataReader dataReader = null;
            string result = null;

            // Any exception, including a failed connection, is caught and discarded, so the caller
            // gets the same null as for an unknown login.
            try
            {
                connection = iDB.GetConnection();
                // Unlike the other methods, this one binds login and password as parameters
                // instead of splicing them into the text, so no escaping is needed here.
                string sql = "SELECT * FROM AC_AppCo_User WHERE login_id = @login_id and login_pw = @login_pw";
                var cmd = new SqlCommand(sql, connection);
                // Null arguments are replaced by empty strings so both parameters always carry a
                // value; an empty login then matches no row unless one is stored that way.
                cmd.Parameters.AddWithValue("@login_id", login_id ?? string.Empty);
                cmd.Parameters.AddWithValue("@login_pw", login_pw ?? string.Empty);
                dataReader = cmd.ExecuteReader();

                // Only the first matching row is read; if several match, the role of whichever row
                // the server returns first is used.
                if (dataReader.Read())
                {
                    // role_id comes back as text, e.g. a stored 2 becomes "2"; a database NULL
                    // becomes an empty string through DBNull.ToString.
                    result = dataReader["role_id"].ToString();
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();  // 연결을 닫음
                }
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }


            return result;
        }


        /// <summary>
        /// 로그인하기
        /// </summary>
        public bool GetLogin(string login_id, string login_pw)
        {
            // Stays false when the procedure returns no row or when anything in the try throws, so
            // false covers both a rejected login and an error.
            bool result = false;

            try
            {
                // The value from GetPunnyValue is sent as the third procedure argument, after the
                // login and the password.
                EncryptHelper eHelper = new EncryptHelper();
                string login_pw_pun = eHelper.GetPunnyValue();

                // Each string is escaped and then wrapped in single quotes, e.g. a login_id of a'b
                // is sent as 'a''b'.
                string sql = "exec AC_AppUserLogin '" + EscapeSql(login_id) + "', '" + EscapeSql(login_pw) + "', '" + EscapeSql(login_pw_pun) + "'";

                // 새로운 세션 생성 시 기존 세션 삭제
                SessionManager.RemoveSession("userSession");


                DataRow row = iDB.GetRowToDataRow(sql);
                // The using block disposes the reader even if mapping a row throws.
                using (SqlDataReader dataReader = iDB.GetQueryToDataReader(sql))
                {
                    // Each returned row replaces the session entry and the result, so with several
                    // rows the last one decides what is stored and returned.
                    while (dataReader.Read())
                    {
                        // login_pw is copied from the argument, not read from the row, so the
                        // session keeps the password as the caller supplied it.
                        ACCoUser userSession = new ACCoUser
                        {
                            co_id = DataReaderEx.GetInt32(dataReader, "co_id"),
                            coGroup = new CoInfo
                            {
                                co_id = DataReaderEx.GetInt32(dataReader, "co_group_id"),
                                co_name = DataReaderEx.GetString(dataReader, "co_group_name"),
                            },
                            coCenter = new CoInfo
                            {
                                co_id = DataReaderEx.GetInt32(dataReader, "co_center_id"),
                                co_name = DataReaderEx.GetString(dataReader, "co_center_name"),
                            },
                            coJisa = new CoInfo
                            {
                                co_id = DataReaderEx.GetInt32(dataReader, "co_jisa_id"),
                                co_name = DataReaderEx.GetString(dataReader, "co_jisa_name"),
                            },
                            coMember = new CoInfo
                            {
                                co_id = DataReaderEx.GetInt32(dataReader, "co_member_id"),
                                co_name = DataReaderEx.GetString(dataReader, "co_member_name"),
                            },
                            user_id = DataReaderEx.GetInt32(dataReader, "user_id"),
                            login_id = dataReader["login_id"].ToString(),
                            login_pw = login_pw,
                            state = DataReaderEx.GetInt32(dataReader, "state"),
                            state_name = DataReaderEx.GetString(dataReader, "state_name"),
                            user_name = dataReader["user_name"].ToString(),
                            address = dataReader["address"].ToString(),
                            address_detail = dataReader["address_detail"].ToString(),
                            email = dataReader["email"].ToString(),
                            tel = dataReader["tel"].ToString(),
                            role = DataReaderEx.GetInt32(dataReader, "role_id"),
                            role_name = DataReaderEx.GetString(dataReader, "role_name"),
                            check_pw = bool.Parse(dataReader["check_pw"].ToString()),
                            reg_dt = DataReaderEx.GetString(dataReader, "reg_dt"),
                            user_key = DataReaderEx.GetString(dataReader, "user_key")
                        };

                        // The row's pw_pun value is written to AES.key before the session is
                        // stored; later users of AES.key rely on this having run.
                        AES.key = dataReader["pw_pun"].ToString();
                        SessionManager.AddSession("userSession", userSession);

                        // The return value is check_pw, not a plain success flag: a matching row
                        // whose check_pw is False still returns false although the session has
                        // been filled. check_pw is also parsed in the initializer above, so text
                        // other than True or False throws before the session is stored and the
                        // method returns false.
                        result = bool.Parse(dataReader["check_pw"].ToString());
                    }
                }
            }
            catch (Exception e)
            {

            }

            return result;
        }



        /// <summary>
        /// 아이디 중복 체크
        /// </summary>
        public ResultMsg LoginID_Duplicate_Check(string login_id)
        {
            // Starts as success with an empty message; if the procedure returns no rows, this
            // default is what the caller receives.
            ResultMsg result = new ResultMsg(true, "");

            try
            {
                string sql = "exec AC_AppCoLoginDup_Check '" + EscapeSql(login_id) + "'";
                DataTable dts = iDB.GetQueryToTable(sql);

                if (dts.Rows.Count > 0)
                {
                    // The first row supplies result and msg; result must be text bool.Parse
                    // accepts, otherwise the catch below reports the parse error.
                    result.result = bool.Parse(dts.Rows[0]["result"].ToString());
                    result.message = dts.Rows[0]["msg"].ToString();
                }


            }
            catch (Exception e)
            {
                // Any failure, from connecting to parsing, is reported as a false result carrying
                // the exception text instead of being thrown.
                result.result = false;
                result.message = e.Message;
            }

            return result;
        }


        /// <summary>
        /// 계정 등록하기
        /// </summary>
        public ResultMsg UserRegister(int user_id, string login_id, string login_pw, int state,
                                      string user_name, string user_address, string user_address_detail,
                                      string user_tel, string user_email)
        {
            ResultMsg result = new ResultMsg(true, "");

            try
            {

                // user_id and state go in as bare numbers and the seven strings as escaped quoted
                // literals; values are passed positionally, so this order must match the
                // procedure's parameter order.
                string sql = "exec AC_AppCo_InsertUpdate " + user_id.ToString() + ", '" + EscapeSql(login_id) + "', '" + EscapeSql(login_pw) + "' ," + state.ToString()
                                                          + ", '" + EscapeSql(user_name) + "', '" + EscapeSql(user_address) + "', '" + EscapeSql(user_address_detail) + "'"
                                                          + ", '" + EscapeSql(user_tel) + "', '" + EscapeSql(user_email) + "'";

                DataTable dts = iDB.GetQueryToTable(sql);

                // Same result and msg mapping and the same default-to-success rule as the
                // duplicate check.
                if (dts.Rows.Count > 0)
                {
                    result.result = bool.Parse(dts.Rows[0]["result"].ToString());
                    result.message = dts.Rows[0]["msg"].ToString();
                }
            }
            catch (Exception e)
            {
                result.result = false;
                result.message = e.Message;
            }

            return result;
        }


        /// <summary>
        /// 사용자 목록
        /// </summary>
        public List<ACCoUser> GetUserList(int center_id, int jisa_id, int member_id, int user_id, string find_type, string find)
        {
            // Has no try/catch, so connection or mapping errors reach the caller; an empty result
            // set yields an empty list, never null.
            List<ACCoUser> list = new List<ACCoUser>();

            string sql = "exec AC_COUserList {0}, {1}, {2}, {3}, '{4}', '{5}'";
            // Numeric filters are written bare and find_type and find as escaped quoted strings,
            // e.g. 3, 0, 0, 0, "name", "ab" gives exec AC_COUserList 3, 0, 0, 0, 'name', 'ab'.
            string query = string.Format(sql, center_id.ToString(), jisa_id.ToString(), member_id.ToString(), user_id.ToString(), EscapeSql(find_type), EscapeSql(find));

            // Running counter that gives each row a 1-based display number in read order.
            int i = 0;
            using (SqlDataReader dataReader = iDB.GetQueryToDataReader(query))
            {
                while (dataReader.Read())
                {
                    // Unlike GetLogin, login_pw and check_pw are not filled, so list entries carry
                    // no password data.
                    ACCoUser dto = new ACCoUser
                    {
                        no = ++i,
                        co_id = DataReaderEx.GetInt32(dataReader, "co_id"),
                        coGroup = new CoInfo
                        {
                            co_id = DataReaderEx.GetInt32(dataReader, "co_group_id"),
                            co_name = DataReaderEx.GetString(dataReader, "co_group_name"),
                        },
                        coCenter = new CoInfo
                        {
                            co_id = DataReaderEx.GetInt32(dataReader, "co_center_id"),
                            co_name = DataReaderEx.GetString(dataReader, "co_center_name"),
                        },
                        coJisa = new CoInfo
                        {
                            co_id = DataReaderEx.GetInt32(dataReader, "co_jisa_id"),
                            co_name = DataReaderEx.GetString(dataReader, "co_jisa_name"),
                        },
                        coMember = new CoInfo
                        {
                            co_id = DataReaderEx.GetInt32(dataReader, "co_member_id"),
                            co_name = DataReaderEx.GetString(dataReader, "co_member_name"),
                        },
                        user_id = DataReaderEx.GetInt32(dataReader, "user_id"),
                        login_id = dataReader["login_id"].ToString(),
                        state = DataReaderEx.GetInt32(dataReader, "state"),
                        state_name = DataReaderEx.GetString(dataReader, "state_name"),
                        user_name = dataReader["user_name"].ToString(),
                        address = dataReader["address"].ToString(),
                        address_detail = dataReader["address_detail"].ToString(),
                        tel = dataReader["tel"].ToString(),
                        email = dataReader["email"].ToString(),
                        role = DataReaderEx.GetInt32(dataReader, "role_id"),
                        role_name = DataReaderEx.GetString(dataReader, "role_name"),
                        reg_dt = DataReaderEx.GetString(dataReader, "reg_dt")
                    };

                    int role = DataReaderEx.GetInt32(dataReader, "role_id");

                    list.Add(dto);
                }
            }
            return list;
        }


        /// <summary>
        /// 계정 삭제하기
        /// </summary>
        public ResultMsg DeleteUser(int user_id)
        {
            ResultMsg result = new ResultMsg(true, "");

            try
            {
                // user_id is an int, so it is formatted straight into the text with no quoting or
                // escaping.
                string sql = string.Format("exec AC_CoUser_Delete {0}", user_id);
                DataTable dts = iDB.GetQueryToTable(sql);

                // No row leaves the success default; an exception becomes a false result with the
                // error message, as in the other ResultMsg methods.
                if (dts.Rows.Count > 0)
                {
                    result.result = bool.Parse(dts.Rows[0]["result"].ToString());
                    result.message = dts.Rows[0]["msg"].ToString();
                }
            }
            catch (Exception e)
            {
                result.result = false;
                result.message = e.Message;
            }

            return result;
        }


        /// <summary>
        /// 버전 체크 하기 
        /// </summary>
        public int getVersion()
        {
            // No try/catch here: a connection error, or a version value int.Parse cannot read,
            // propagates to the caller.
            string sql = "EXEC AC_AppVersionList";
            // 실행

            DataRow dataRow = iDB.GetRowToDataRow(sql);
            // When the procedure returns no row the method falls back to version 1.
            if (dataRow != null)
            {
                return int.Parse(dataRow["version"].ToString());
            }

            return 1;   // 기본 버전
        }


        /// <summary>
        /// 사용자 등록하기
        /// </summary>
        public ACCoUser RegisterUsers(ACCoUser userInfo)
        {

            // co_id, user_id, state and role go in as bare numbers and the other fields as escaped
            // quoted strings; the positional order must match the procedure's parameters.
            string sql = "exec AC_AppCoUser_Register "
                                                        + userInfo.co_id + ","
                                                        + userInfo.user_id + ","
                                                        + " '" + EscapeSql(userInfo.login_id) + "',"
                                                        + " '" + EscapeSql(userInfo.login_pw) + "',"
                                                        + userInfo.state + ","
                                                        + userInfo.role + ","
                                                        + " '" + EscapeSql(userInfo.user_name) + "',"
                                                        + " '" + EscapeSql(userInfo.address) + "',"
                                                        + " '" + EscapeSql(userInfo.address_detail) + "',"
                                                        + " '" + EscapeSql(userInfo.tel) + "',"
                                                        + " '" + EscapeSql(userInfo.email) + "'";

            // A positive user_id marks an edit of an existing account and 0 or less a new one; the
            // flag is set before the call, so it is present even when the procedure reports
            // failure.
            if (userInfo.user_id > 0)
                userInfo.isUserUpdated = true;
            else
                userInfo.isUserUpdated = false;

            // Reads two tables: table 0 with result and msg, and on success table 1 with the saved
            // user; a missing table or row throws, and nothing here catches it.
            using (DataSet ds = iDB.GetQueryToDataSet(sql))
            {
                var msg = ds.Tables[0].Rows[0];
                userInfo.sql_result = bool.Parse(msg["result"].ToString());
                userInfo.sql_msg = msg["msg"].ToString();

                // 사용자 등록 성공 시
                if (userInfo.sql_result)
                {
                    // Only on success are the passed object's fields overwritten from table 1; on
                    // failure they keep the caller's values and only sql_result and sql_msg
                    // change. login_pw is never read back.
                    var item = ds.Tables[1].Rows[0];
                    // int.Parse is used here instead of DataReaderEx, so a NULL id throws, because
                    // DBNull text is empty and int.Parse rejects it.
                    userInfo.co_id = int.Parse(item["co_id"].ToString());
                    userInfo.coGroup = new CoInfo
                    {
                        co_id = int.Parse(item["co_group_id"].ToString()),
                        co_name = item["co_group_name"].ToString(),
                    };
                    userInfo.coCenter = new CoInfo
                    {
                        co_id = int.Parse(item["co_center_id"].ToString()),
                        co_name = item["co_center_name"].ToString(),
                    };
                    userInfo.coJisa = new CoInfo
                    {
                        co_id = int.Parse(item["co_jisa_id"].ToString()),
                        co_name = item["co_jisa_name"].ToString()
                    };
                    userInfo.coMember = new CoInfo
                    {
                        co_id = int.Parse(item["co_member_id"].ToString()),
                        co_name = item["co_member_name"].ToString()
                    };
                    userInfo.user_id = int.Parse(item["user_id"].ToString());
                    userInfo.login_id = item["login_id"].ToString();
                    userInfo.state = int.Parse(item["state"].ToString());
                    userInfo.state_name = item["state_name"].ToString();
                    userInfo.user_name = item["user_name"].ToString();
                    userInfo.address = item["address"].ToString();
                    userInfo.address_detail = item["address_detail"].ToString();
                    userInfo.tel = item["tel"].ToString();
                    userInfo.role = int.Parse(item["role_id"].ToString());
                    userInfo.role_name = item["role_name"].ToString();
                    userInfo.reg_dt = item["reg_dt"].ToString();
                }

            }


            // The same instance that was passed in is returned, changed in place.
            return userInfo;
        }


        /// <summary>
        /// 패스워드 변경하기
        /// </summary>
        public SqlResult ChangePassword(ACCoUser userInfo, string pw_now, string pw_change, string pw_confirm)
        {
            SqlResult result = new SqlResult();

            string sql = "exec AC_AppCo_User_ChangePassword {0}, '{1}', '{2}', '{3}', '{4}'";
            // The user is identified by both user_id and login_id from the passed object; the
            // three password strings are escaped and quoted, e.g. it's is sent as 'it''s'.
            string qry = string.Format(sql, userInfo.user_id, EscapeSql(userInfo.login_id), EscapeSql(pw_now), EscapeSql(pw_change), EscapeSql(pw_confirm));

            DataRow row = iDB.GetRowToDataRow(qry);
            // With no row, the SqlResult is returned as constructed; any exception, including a
            // bool.Parse failure, propagates.
            if (row != null)
            {
                result.result = bool.Parse(row["result"].ToString());
                result.msg = row["msg"].ToString();
            }

            return result;
        }


        /// <summary>
        /// SQL 문자열 리터럴용 작은따옴표 이스케이프
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so a value can sit inside a T-SQL quoted literal, e.g. a'b
            // becomes a''b; null stays null, and concatenation or string.Format then writes it as
            // an empty literal ''.
            return value == null ? null : value.Replace("'", "''");
        }

    }
}
