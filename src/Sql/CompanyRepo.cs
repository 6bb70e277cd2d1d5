/*
 * Builds SQL Server commands for sign-in lookups, manager registration, company listing and
 * saving, and the inbound phone numbers of one company, then maps the returned rows into model
 * objects. Every method goes through the one SQLHelper made in the constructor. GetRole binds its
 * values as SqlCommand parameters. The other methods build an EXEC text and single-quote their
 * string arguments with Escape. Company saving reads two result tables: a status row first, then,
 * on success, the stored company row, which is copied back onto the object that was passed in.
 */
using AccompanyPC.Class;
using AccompanyPC.Common;
using AccompanyPC.Dialog;
using AccompanyPC.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows;

namespace AccompanyPC.Sql
{
    /// <summary>
    /// Data access for members, companies and inbound phone numbers. Every call runs SQL Server
    /// statements or stored procedures through the SQLHelper this instance creates.
    /// </summary>
    public class CompanyRepo
    {
        /// <summary>
        /// Created once per repository in the constructor and shared by every method, so each query
        /// here runs through the same helper instance.
        /// </summary>
        private SQLHelper iDB = null;
        public CompanyRepo()
        {
            this.iDB = new SQLHelper();
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside an N'...' literal, e.g. O'Brien
        /// becomes O''Brien. A null input returns null, which string.Format and interpolation both
        /// print as nothing, so the command then carries N''.
        /// </summary>
        private static string Escape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Looks up the role of an active, not-deleted member whose login id and password both
        /// match. Returns the role of the first matching row, or null when no row matches or when
        /// anything throws, because the catch block leaves role untouched.
        /// </summary>
        public string GetRole(string login_id, string login_pw)
        {
            SqlConnection con = null;
            SqlDataReader dr = null;
            string role = null;
            try
            {
                con = this.iDB.GetConnection();

                System.Text.StringBuilder stringBuider = new System.Text.StringBuilder();
                stringBuider.Append("SELECT * FROM [ACCo_Member]");
                stringBuider.Append(" WHERE ");
                stringBuider.Append(" active = 1 ");
                stringBuider.Append(" AND login_id = @login_id ");
                stringBuider.Append(" AND login_pw = @login_pw ");
                stringBuider.Append(" AND del = 'F'");

                SqlCommand command = new SqlCommand(stringBuider.ToString(), con);
                // A null id or password is sent as an empty string rather than as a missing value,
                // so a null argument matches only rows that store an empty string.
                command.Parameters.AddWithValue("@login_id", login_id ?? string.Empty);
                command.Parameters.AddWithValue("@login_pw", login_pw ?? string.Empty);
                dr = command.ExecuteReader();
                if (dr.Read())
                {

                    // Indexing by column name plus ToString turns a database NULL role into an
                    // empty string, so an empty string here means a matching member with no role,
                    // while null means no match.
                    role = dr["role"].ToString();
                }
            }
            catch (System.Exception ex)
            {
            }
            finally
            {
                if (con != null) con.Close();
                if (dr != null) dr.Close();
            }

            return role;
        }

        /// <summary>
        /// Registers a manager through the web_manager_join procedure and reports the outcome as a
        /// ResultMsg. It never throws: any failure, including a result value that bool.Parse
        /// rejects, ends in result false with the exception message as the text.
        /// </summary>
        public ResultMsg CompanyRegister(
            int user_id,
            string login_id,
            string login_pw,
            int state,
            string user_name,
            string user_address,
            string user_address_detail,
            string user_tel,
            string user_email)
        {
            // The default failure message stays in place when the procedure returns no rows at
            // all.
            ResultMsg result = new ResultMsg(false, "등록 실패");
            try
            {
                string procedure = "web_manager_join";
                // Numbers go in bare and strings go in as N'...' literals, in the order the
                // procedure expects. For example, user_id 5 and login id a'b start the text as
                // exec web_manager_join 5,N'a''b',...
                string param = $"exec {procedure}" +
                    $" {user_id}" +
                    $",N'{Escape(login_id)}'" +
                    $",N'{Escape(login_pw)}'" +
                    $",{state}" +
                    $",N'{Escape(user_name)}'" +
                    $",N'{Escape(user_address)}'" +
                    $",N'{Escape(user_address_detail)}'" +
                    $",N'{Escape(user_tel)}'" +
                    $",N'{Escape(user_email)}'" +
                    $"";

                DataTable dt = this.iDB.GetQueryToTable(param);
                if (dt.Rows.Count > 0)
                {
                    // bool.Parse accepts only True or False text, in any letter case, so a result
                    // column holding 1 or 0 throws and falls to the catch block.
                    result.result = bool.Parse(dt.Rows[0][CommonManager.KEY_RESULT].ToString());
                    result.message = dt.Rows[0][CommonManager.KEY_MESSAGE].ToString();
                }


            }
            catch (System.Exception ex)
            {
                result.result = false;
                result.message = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Runs web_manager_co_list with the four numeric ids and the two search strings, and maps
        /// each row into an ACCoCompany. It has no catch block, so connection and query errors
        /// reach the caller. With no matching rows it returns an empty list, never null.
        /// </summary>
        public List<ACCoCompany> GetCompanyList(int center_id, int jisa_id, int member_id, int user_id, string find_type, string find)
        {
            List<ACCoCompany> companyList = new List<ACCoCompany>();

            string query = "EXEC web_manager_co_list " +
                " {0}, {1}, {2}, {3}, N'{4}', N'{5}'";
            // For example, ids 1, 2, 0, 0 with find_type name and find abc give EXEC
            // web_manager_co_list  1, 2, 0, 0, N'name', N'abc'.
            string param = string.Format(query,
                center_id,
                jisa_id,
                member_id,
                user_id,
                Escape(find_type),
                Escape(find));

            // The using block disposes the reader after the loop, whether the loop ends normally
            // or throws.
            using (SqlDataReader dr = this.iDB.GetQueryToDataReader(param))
            {
                while (dr.Read())
                {
                    // Each row is split into four nested CoInfo pairs, one per code and name
                    // column, plus the flat company fields. Numeric columns go through the
                    // DataReaderEx helpers, while text columns use indexer plus ToString, which
                    // yields an empty string for NULL.
                    ACCoCompany companyInfo = new ACCoCompany
                    {
                        co_id = DataReaderEx.GetInt32(dr, "co_id"),
                        coGroup = new CoInfo
                        {
                            co_id = DataReaderEx.GetInt32(dr, "co_group_cd"),
                            co_name = DataReaderEx.GetString(dr, "co_group_name"),
                        },
                        coCenter = new CoInfo
                        {
                            co_id = DataReaderEx.GetInt32(dr, "co_center_cd"),
                            co_name = DataReaderEx.GetString(dr, "co_center_name"),
                        },
                        coJisa = new CoInfo
                        {
                            co_id = DataReaderEx.GetInt32(dr, "co_jisa_cd"),
                            co_name = DataReaderEx.GetString(dr, "co_jisa_name"),
                        },
                        coMember = new CoInfo
                        {
                            co_id = DataReaderEx.GetInt32(dr, "co_member_cd"),
                            co_name = DataReaderEx.GetString(dr, "co_member_name"),

                        },

                        call_group = DataReaderEx.GetInt32(dr, "call_group"),
                        active = DataReaderEx.GetInt32(dr, "active"),
                        active_name = DataReaderEx.GetString(dr, "active_name"),
                        co_name = dr["co_name"].ToString(),
                        business_number = dr["business_number"].ToString(),
                        ceo = dr["ceo"].ToString(),
                        tel = dr["tel"].ToString(),
                        fax = dr["fax"].ToString(),
                        address = dr["address"].ToString(),
                        address_detail = dr["address_detail"].ToString(),
                        email = dr["email"].ToString(),
                        photo_url = dr["photo_url"].ToString(),
                        call_money = DataReaderEx.GetInt32(dr, "call_money"),
                        base_charge = DataReaderEx.GetInt32(dr, "base_charge"),
                        base_time = DataReaderEx.GetInt32(dr, "base_time"),
                        over_charge = DataReaderEx.GetInt32(dr, "over_charge"),
                        over_time = DataReaderEx.GetInt32(dr, "over_time"),
                        add_charge = DataReaderEx.GetInt32(dr, "add_charge"),
                        add_time = DataReaderEx.GetInt32(dr, "add_time"),
                        manager_commission_rate = DataReaderEx.GetFloat(dr, "manager_commission_rate"),
                        commission = DataReaderEx.GetInt32(dr, "commission"),
                        with_holding_tex = DataReaderEx.GetFloat(dr, "with_holding_tex"),
                        bill_encodekey = dr["bill_encodekey"].ToString(),
                        bill_mid = dr["bill_mid"].ToString(),
                        bill_cancelpwd = dr["bill_cancelpwd"].ToString(),
                        reg_dt = dr["reg_dt"].ToString(),
                        update_dt = dr["update_dt"].ToString(),
                        user_id = DataReaderEx.GetInt32(dr, "user_id"),
                        user_name = dr["user_name"].ToString(),
                    };

                    companyList.Add(companyInfo);
                }

            }

            return companyList;
        }

        /// <summary>
        /// Inserts or updates a company through web_manager_co_insert and returns the same object
        /// it was given. On success the object is overwritten with the values the database stored;
        /// on failure only sql_result and sql_msg change.
        /// </summary>
        public ACCoCompany RegisterCompany(ACCoCompany companyInfo)
        {
            System.Text.StringBuilder strbldr = new System.Text.StringBuilder();
            // The values are appended in the exact positional order of the procedure's parameters,
            // so adding or moving a field here means changing the procedure's parameter list in
            // the same way.
            strbldr.Append("EXEC web_manager_co_insert ");
            strbldr.Append(string.Format(" {0}", companyInfo.co_id));
            strbldr.Append(string.Format(",{0}", companyInfo.coGroup.co_id));
            strbldr.Append(string.Format(",{0}", companyInfo.coCenter.co_id));
            strbldr.Append(string.Format(",{0}", companyInfo.coJisa.co_id));
            strbldr.Append(string.Format(",{0}", companyInfo.coMember.co_id));
            strbldr.Append(string.Format(",{0}", companyInfo.call_group));
            strbldr.Append(string.Format(",{0}", companyInfo.active));
            strbldr.Append(string.Format(",N'{0}'", Escape(companyInfo.co_name)));
            // Dashes are removed from the business number, tel and fax before sending, e.g.
            // 123-45-67890 is sent as 1234567890. These three fields must not be null, or Replace
            // throws before any SQL runs.
            strbldr.Append(string.Format(",N'{0}'", Escape(companyInfo.business_number.Replace("-",""))));
            strbldr.Append(string.Format(",N'{0}'", Escape(companyInfo.ceo)));
            strbldr.Append(string.Format(",N'{0}'", Escape(companyInfo.tel.Replace("-", ""))));
            strbldr.Append(string.Format(",N'{0}'", Escape(companyInfo.fax.Replace("-", ""))));
            strbldr.Append(string.Format(",N'{0}'", Escape(companyInfo.email)));
            strbldr.Append(string.Format(",N'{0}'", Escape(companyInfo.address)));
            strbldr.Append(string.Format(",N'{0}'", Escape(companyInfo.address_detail)));
            strbldr.Append(string.Format(",{0}", companyInfo.base_charge));
            strbldr.Append(string.Format(",{0}", companyInfo.base_time));
            strbldr.Append(string.Format(",{0}", companyInfo.over_charge));
            strbldr.Append(string.Format(",{0}", companyInfo.over_time));
            strbldr.Append(string.Format(",{0}", companyInfo.add_charge));
            strbldr.Append(string.Format(",{0}", companyInfo.add_time));
            strbldr.Append(string.Format(",{0}", companyInfo.commission));
            strbldr.Append(string.Format(",{0}", companyInfo.manager_commission_rate));
            strbldr.Append(string.Format(",{0}", companyInfo.with_holding_tex));
            strbldr.Append(string.Format(",N'{0}'", Escape(companyInfo.photo_url)));
            strbldr.Append(string.Format(",N'{0}'", Escape(companyInfo.bill_encodekey)));
            strbldr.Append(string.Format(",N'{0}'", Escape(companyInfo.bill_mid)));
            strbldr.Append(string.Format(",N'{0}'", Escape(companyInfo.bill_cancelpwd)));
            strbldr.Append(string.Format(",{0}", companyInfo.user_id));
            strbldr.Append(string.Format(",N'{0}'", Escape(companyInfo.user_name)));


            string param = strbldr.ToString();

            // A positive co_id marks an existing company being edited, and zero or less marks a
            // new one, so isUserUpdated records which case this call was before co_id is replaced
            // from the result.
            if (companyInfo.co_id > 0) //수정
            {
                companyInfo.isUserUpdated = true;
            }
            else
            {
                companyInfo.isUserUpdated = false;
            }

            using (DataSet ds = this.iDB.GetQueryToDataSet(param))
            {
                // The first table's first row carries the status. An empty first table makes
                // Rows[0] throw, and nothing here catches it.
                DataRow recode = ds.Tables[0].Rows[0];
                companyInfo.sql_result = bool.Parse(recode[CommonManager.KEY_RESULT].ToString());
                companyInfo.sql_msg = recode[CommonManager.KEY_MESSAGE].ToString();

                if (companyInfo.sql_result)
                {
                    // The second table is read only after a successful status, and its first row
                    // holds the saved company, including the co_id the database assigned to a new
                    // record.
                    recode = ds.Tables[1].Rows[0];

                    companyInfo.co_id = int.Parse(recode["co_id"].ToString());
                    companyInfo.coGroup = new CoInfo()
                    {
                        co_id = int.Parse(recode["co_group_cd"].ToString()),
                        co_name = recode["co_group_name"].ToString(),
                    };
                    companyInfo.coCenter = new CoInfo()
                    {
                        co_id = int.Parse(recode["co_center_cd"].ToString()),
                        co_name = recode["co_center_name"].ToString(),
                    };
                    companyInfo.coJisa = new CoInfo()
                    {
                        co_id = int.Parse(recode["co_jisa_cd"].ToString()),
                        co_name = recode["co_jisa_name"].ToString(),
                    };
                    companyInfo.coMember = new CoInfo()
                    {
                        co_id = int.Parse(recode["co_member_cd"].ToString()),
                        co_name = recode["co_member_name"].ToString(),

                    };
                    companyInfo.call_group = int.Parse(recode["call_group"].ToString());
                    companyInfo.active = int.Parse(recode["active"].ToString());
                    companyInfo.active_name = recode["active_name"].ToString();
                    // business_number is not read back, so the returned object keeps the caller's
                    // text with its dashes, while tel and fax take the stored values.
                    companyInfo.co_name = recode["co_name"].ToString();
                    companyInfo.ceo = recode["ceo"].ToString();
                    companyInfo.tel = recode["tel"].ToString();
                    companyInfo.fax = recode["fax"].ToString();
                    companyInfo.email = recode["email"].ToString();
                    companyInfo.address = recode["address"].ToString();
                    companyInfo.address_detail = recode["address_detail"].ToString();
                    // int.Parse and float.Parse run on the column text, so a NULL in any of these
                    // columns becomes an empty string and throws a FormatException.
                    companyInfo.base_charge = int.Parse(recode["base_charge"].ToString());
                    companyInfo.base_time = int.Parse(recode["base_time"].ToString());
                    companyInfo.over_charge = int.Parse(recode["over_charge"].ToString());
                    companyInfo.over_time = int.Parse(recode["over_time"].ToString());
                    companyInfo.add_charge = int.Parse(recode["add_charge"].ToString());
                    companyInfo.add_time = int.Parse(recode["add_time"].ToString());
                    companyInfo.commission = int.Parse(recode["commission"].ToString());
                    companyInfo.manager_commission_rate = float.Parse(recode["manager_commission_rate"].ToString());
                    companyInfo.with_holding_tex = float.Parse(recode["with_holding_tex"].ToString());
                    companyInfo.photo_url = recode["photo_url"].ToString();
                    companyInfo.bill_encodekey = recode["bill_encodekey"].ToString();
                    companyInfo.bill_mid = recode["bill_mid"].ToString();
                    companyInfo.bill_cancelpwd = recode["bill_cancelpwd"].ToString();
                    companyInfo.reg_dt = recode["reg_dt"].ToString();
                    companyInfo.update_dt = recode["update_dt"].ToString();
                    companyInfo.user_id = int.Parse(recode["user_id"].ToString());
                    companyInfo.user_name = recode["user_name"].ToString();
                }


            }


            return companyInfo;
        }

        /// <summary>
        /// Lists the inbound phone numbers of one company through
        /// web_manager_co_inbound_tel_item_list. It returns an ObservableCollection, which a bound
        /// view can watch for later Add and Remove calls, and it returns an empty collection when
        /// the company has none.
        /// </summary>
        public ObservableCollection<InboundTelItem> GetInbountTel(int co_id)
        {
            ObservableCollection<InboundTelItem> list = new ObservableCollection<InboundTelItem>();

            string param = string.Format("EXEC web_manager_co_inbound_tel_item_list {0}", co_id);

            using (SqlDataReader dr = this.iDB.GetQueryToDataReader(param))
            {
                while (dr.Read())
                {

                    InboundTelItem item = new InboundTelItem()
                    {
                        nid = DataReaderEx.GetInt32(dr, "nid"),
                        reg_dt = dr["reg_dt"].ToString(),
                        tel = dr["tel"].ToString(),
                    };

                    list.Add(item);
                }
            }

            return list;
        }


        /// <summary>
        /// Saves one inbound phone number for a company and returns the procedure's status along
        /// with the saved item. Returns null when the procedure produces no row.
        /// </summary>
        public InboundTelItem RegisterInbountTel(int nid,int co_id,string tel)
        {
            InboundTelItem result = null;

            // Dashes are stripped from the number first, e.g. 010-1234-5678 is sent as
            // 01012345678. A null tel throws here.
            string param = string.Format("EXEC web_manager_co_inbound_tel_item_insert {0},{1},N'{2}'", nid, co_id, Escape(tel.Replace("-","")));

            using (SqlDataReader dr = this.iDB.GetQueryToDataReader(param))
            {
                // Every row read replaces result, so when several rows come back the method
                // returns only the last one.
                while (dr.Read())
                {
                    result = new InboundTelItem();
                    result.sql_result = DataReaderEx.GetBoolean(dr, "sql_result");
                    result.sql_msg = dr["sql_msg"].ToString();
                    // The nid, reg_dt and tel fields are filled only on success, so a failed item
                    // has just its status and message set.
                    if (result.sql_result)
                    {
                        result.nid = DataReaderEx.GetInt32(dr, "nid");
                        result.reg_dt = dr["reg_dt"].ToString();
                        result.tel = dr["tel"].ToString();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes one inbound phone number and returns an item that carries only the status and
        /// message, or null when the procedure returns no row.
        /// </summary>
        public InboundTelItem DeleteInbountTel(int co_id,int nid)
        {
            InboundTelItem result = null;

            // The command lists nid before co_id, the reverse of this method's own parameter
            // order, so the procedure receives them as nid then co_id.
            string param = string.Format("EXEC web_manager_co_inbound_tel_item_delete {0},{1}", nid, co_id);

            using (SqlDataReader dr = this.iDB.GetQueryToDataReader(param))
            {
                while (dr.Read())
                {
                    result = new InboundTelItem();
                    result.sql_result = DataReaderEx.GetBoolean(dr, "sql_result");
                    result.sql_msg = dr["sql_msg"].ToString();

                }
            }

            return result;
        }


    }
}
