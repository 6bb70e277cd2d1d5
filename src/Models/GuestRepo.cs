/*
 * Reads and writes a center's rows in the Guest table, plus their billing keys, by building T-SQL
 * text and passing it to SQLHelper, which returns a DataSet or a SqlDataReader. Quoted text values
 * go through EscapeSql before they are spliced in, while numeric ids are formatted in directly.
 * selectGuest and searchGuest also run a procedure in the same batch that returns the center's
 * merchant info, and they store it in the shared static CommonValues.CBillInfo. Code that reads
 * CommonValues.CBillInfo afterwards therefore sees the center loaded last. RegisterGuest handles
 * both insert and update and returns a fresh copy re-read from the table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using AccompanyPC.Common;

namespace AccompanyPC.Models
{
    public class GuestRepo
    {
        /// <summary>
        /// Each repository instance creates its own SQLHelper, and every query below is sent
        /// through it; the update in RegisterGuest takes its connection from it and runs its own
        /// SqlCommand.
        /// </summary>
        SQLHelper iDB;

        public GuestRepo()
        {
            iDB = new SQLHelper();
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' T-SQL literal, e.g. it's
        /// becomes it''s; a null stays null, which string.Format and concatenation then render as
        /// an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 보호자 단건 조회
        /// </summary>
        /// <param name="co_id"></param>
        /// <param name="guestTel"></param>
        /// <returns></returns>
        public ACCoGuest selectGuest(int co_id, string guestTel = "")
        {
            ACCoGuest item = null;
            // tel is escaped and quoted here, while the same tel also goes as @tel to the
            // procedures appended below; with the default empty guestTel the select matches only
            // rows whose tel is ''.
            string strQuery = string.Format("select co_id,guest_id,name,tel,gender,birth,email,address,address_detail, reg_dt from Guest where co_id = {0} and tel = '{1}';", co_id, EscapeSql(guestTel));

            // The same batch also runs the procedures that give Table1 (the guest's billing keys) and Table2 (the
            // center's merchant info).
            strQuery += " exec ACCo_Guest_BillKey_Select @co_id, @tel; exec ACCo_Co_BillInfo_Select @co_id";
            // Result sets come back as tables named in batch order, Table holding the guest
            // select, so the table lookups below depend on the order of the three statements.
            using (DataSet ds = iDB.GetQueryToDataSet(strQuery, new[] { new SqlParameter("@co_id", co_id), new SqlParameter("@tel", guestTel) }))
            {
                var dt = ds.Tables["Table"];
                // With no matching guest, item stays null and neither the billing keys nor the
                // merchant info are read, so CommonValues.CBillInfo keeps its earlier value; if
                // several guests share the tel, only the first row is used.
                if (dt.Rows.Count > 0)
                {
                    item = new ACCoGuest();
                    var dr = dt.Rows[0];
                    item.CoId = int.Parse(dr["co_id"].ToString());
                    item.GuestId = int.Parse(dr["guest_id"].ToString());
                    item.Name = dr["name"].ToString();
                    item.tel = dr["tel"].ToString();
                    item.Gender = dr["gender"].ToString();
                    item.Birth = dr["birth"].ToString();
                    item.Email = dr["email"].ToString();
                    item.Address = dr["address"].ToString();
                    item.AddressDetail = dr["address_detail"].ToString();
                    // reg_dt is turned into text and parsed back with the current culture, then
                    // written as yyyy-MM-dd HH:mm:ss, e.g. 2:05 PM becomes 14:05:00.
                    item.RegDt = DateTime.Parse(dr["reg_dt"].ToString()).ToString("yyyy-MM-dd HH:mm:ss");

                    // Each Table1 row is mapped by BillKey.setBillKey; an empty Table1 yields an
                    // empty, non-null list.
                    item.BillKey = new List<BillKey>();
                    foreach (DataRow row in ds.Tables["Table1"].Rows)
                    {
                        BillKey bill = new BillKey();
                        bill.setBillKey(row);
                        item.BillKey.Add(bill);
                    }

                    var dt2 = ds.Tables["Table2"];
                    if (dt2.Rows.Count > 0)
                    {
                        // Replaces the shared merchant info with the first Table2 row; an empty
                        // Table2 leaves the previous value in place.
                        CommonValues.CBillInfo = new BillInfo
                        {
                            CoID = int.Parse(dt2.Rows[0]["corporationId"].ToString()),
                            MID = dt2.Rows[0]["mid"].ToString(),
                            EncodeKey = dt2.Rows[0]["encodeKey"].ToString(),
                            CancelPwd = dt2.Rows[0]["cancelpwd"].ToString(),
                        };
                    }

                }
            }
            return item;
        }

        /// <summary>
        ///  보호자 등록
        /// </summary>
        /// <param name="aCCoGeust"></param>
        /// <returns></returns>
        public ACCoGuest RegisterGuest(ACCoGuest aCCoGeust)
        {
            // A new guest (GuestId 0) gets the next free id; an existing one is updated below and then only re-read.
            bool isNew = aCCoGeust.GuestId == 0;
            // coalesce gives 1 when the table is empty; otherwise the id is one above the largest
            // guest_id of any center, since max is not filtered by co_id, e.g. max 41 gives 42.
            if (isNew) aCCoGeust.GuestId = iDB.RunCountQuery("select coalesce(max(guest_id), 0) + 1 from Guest");
            // An insert followed by a select of the same co_id and guest_id, so a new guest is
            // written and read back in one round trip; every value, numbers included, is wrapped
            // in quotes.
            string strQuery = "insert into Guest(reg_dt,co_id, guest_id, name, tel, gender, birth, email, address, address_detail) values (GETDATE(),"
                + "'" + aCCoGeust.CoId + "'" + ","
                + "'" + aCCoGeust.GuestId + "'" + ", "
                + "'" + EscapeSql(aCCoGeust.Name) + "'" + ", "
                + "'" + EscapeSql(aCCoGeust.Tel) + "'" + ", "
                + "'" + EscapeSql(aCCoGeust.Gender) + "'" + ", "
                + "'" + EscapeSql(aCCoGeust.Birth) + "'" + ", "
                + "'" + EscapeSql(aCCoGeust.Email) + "'" + ", "
                + "'" + EscapeSql(aCCoGeust.Address) + "'" + ", "
                + "'" + EscapeSql(aCCoGeust.AddressDetail) + "'" + "); select co_id,guest_id,name,tel,gender,birth,email,address,address_detail, reg_dt from Guest where co_id = " + aCCoGeust.CoId + " and guest_id = " + aCCoGeust.GuestId;

            if (!isNew)
            {
                using (SqlConnection conn = iDB.GetConnection())
                using (SqlCommand cmd = new SqlCommand("update Guest set name = @name, tel = @tel, gender = @gender, birth = @birth, email = @email, address = @address, address_detail = @address_detail where co_id = @co_id and guest_id = @guest_id", conn))
                {
                    cmd.Parameters.AddWithValue("@name", aCCoGeust.Name);
                    cmd.Parameters.AddWithValue("@tel", aCCoGeust.Tel);
                    cmd.Parameters.AddWithValue("@gender", aCCoGeust.Gender);
                    cmd.Parameters.AddWithValue("@birth", aCCoGeust.Birth);
                    cmd.Parameters.AddWithValue("@email", aCCoGeust.Email);
                    cmd.Parameters.AddWithValue("@address", aCCoGeust.Address);
                    cmd.Parameters.AddWithValue("@address_detail", aCCoGeust.AddressDetail);
                    cmd.Parameters.AddWithValue("@co_id", aCCoGeust.CoId);
                    cmd.Parameters.AddWithValue("@guest_id", aCCoGeust.GuestId);
                    cmd.ExecuteNonQuery();
                }
                // Keeps only the trailing select: LastIndexOf finds the appended "; select " even
                // if user text earlier contains those characters, and +2 skips "; ", so an
                // existing guest is re-read without running the insert.
                strQuery = strQuery.Substring(strQuery.LastIndexOf("; select ") + 2);
            }

            // The caller's object is replaced, so the result shows only what the table holds; if
            // the select finds no row, a blank ACCoGuest with default values is returned rather
            // than null.
            aCCoGeust = new ACCoGuest();

            using (SqlDataReader sdr = iDB.GetQueryToDataReader(strQuery))
            {
                // Should several rows come back, each overwrites the previous one and the last
                // read wins.
                while (sdr.Read())
                {
                    aCCoGeust.CoId = sdr.GetInt32("co_id");
                    aCCoGeust.GuestId = sdr.GetInt32("guest_id");
                    aCCoGeust.Name = sdr.GetString("name");
                    aCCoGeust.tel = sdr.GetString("tel");
                    aCCoGeust.Gender = sdr.GetString("gender");
                    aCCoGeust.Birth = sdr.GetString("birth");
                    aCCoGeust.Email = sdr.GetString("email");
                    aCCoGeust.Address = sdr.GetString("address");
                    aCCoGeust.AddressDetail = sdr.GetString("address_detail");
                    aCCoGeust.RegDt = sdr.GetDateTime("reg_dt").ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
            return aCCoGeust;
        }


        /// <summary>
        /// 보호자 검색
        /// </summary>
        /// <param name="co_id"></param>
        /// <param name="searchCondition"></param>
        /// <param name="searchKeyword"></param>
        /// <returns></returns>
        internal List<ACCoGuest> searchGuest(int co_id, string searchCondition, string searchKeyword)
        {
            List<ACCoGuest> list = new List<ACCoGuest>();

            // centerInfo holds the center with ACCo_ID = co_id plus every center whose
            // highMarkCorpoartionId equals co_id, each left-joined to its guests; because NULL
            // LIKE is never true, centers without guests drop out, so guest_id is present in every
            // row read below. The keyword is only quote-escaped, so % and _ still act as
            // wildcards, and an empty keyword matches every non-null name or tel.
            string strQuery = string.Format("select highmark.co_id, highmark.co_name,highmark.guest_id,highmark.name,highmark.tel,highmark.gender,highmark.birth,highmark.email,highmark.address,highmark.address_detail, highmark.reg_dt from (" +
                "select centerInfo.* , Guest.* from (select ACCo_id, coName co_name from ACCo where ACCo_ID = {0} OR highMarkCorpoartionId = {0}) as centerInfo left join Guest on centerInfo.ACCo_ID = Guest.co_id " +
                "where name Like '%{2}%' OR tel Like '%{2}%') highmark;", co_id, searchCondition, EscapeSql(searchKeyword));

            // Table1 (the center's merchant info) comes from the procedure run in the same batch.
            strQuery += " exec ACCo_Co_BillInfo_Select @co_id";
            using (DataSet ds = iDB.GetQueryToDataSet(strQuery, new[] { new SqlParameter("@co_id", co_id) }))
            {
                var dt3 = ds.Tables["Table"];
                // No match gives an empty list, not null; CenterName is filled only by this
                // method, from co_name.
                foreach (DataRow dr3 in dt3.Rows)
                {
                    ACCoGuest aCCoGeust = new ACCoGuest();
                    aCCoGeust.CoId = int.Parse(dr3["co_id"].ToString());
                    aCCoGeust.CenterName = dr3["co_name"].ToString();
                    aCCoGeust.GuestId = int.Parse(dr3["guest_id"].ToString());
                    aCCoGeust.Name = dr3["name"].ToString();
                    aCCoGeust.tel = dr3["tel"].ToString();
                    aCCoGeust.Gender = dr3["gender"].ToString();
                    aCCoGeust.Birth = dr3["birth"].ToString();
                    aCCoGeust.Email = dr3["email"].ToString();
                    aCCoGeust.Address = dr3["address"].ToString();
                    aCCoGeust.AddressDetail = dr3["address_detail"].ToString();
                    aCCoGeust.RegDt = DateTime.Parse(dr3["reg_dt"].ToString()).ToString("yyyy-MM-dd HH:mm:ss");

                    list.Add(aCCoGeust);
                }

                var dt2 = ds.Tables["Table1"];
                // Unlike selectGuest, the shared merchant info is replaced here whether or not any
                // guest matched.
                if (dt2.Rows.Count > 0)
                {
                    CommonValues.CBillInfo = new BillInfo
                    {
                        CoID = int.Parse(dt2.Rows[0]["corporationId"].ToString()),
                        MID = dt2.Rows[0]["mid"].ToString(),
                        EncodeKey = dt2.Rows[0]["encodeKey"].ToString(),
                        CancelPwd = dt2.Rows[0]["cancelpwd"].ToString(),
                    };
                }
            }
            return list;
        }


        /// <summary>
        /// 결제한 보호자 정보 조회
        /// </summary>
        /// <param name="coId"></param>
        /// <param name="guestId"></param>
        /// <returns></returns>
        public List<BillKey> selectBillKey(int coId, int guestId)
        {
            List<BillKey> list = new List<BillKey>();

            // Both ids are ints and are formatted straight in; each column is mapped by name, and
            // a guest with no keys gives an empty list.
            string strQuery = string.Format("select * from BillKey where co_id = {0} and guest_id = {1}", coId, guestId);
            using (SqlDataReader dr3 = iDB.GetQueryToDataReader(strQuery))
            {
                while (dr3.Read())
                {
                    BillKey b = new BillKey();
                    b.NID = dr3.GetInt32("NID");
                    b.MID = dr3.GetString("MID");
                    b.BID = dr3.GetString("BID");
                    b.EncodeKey = dr3.GetString("encodeKey");
                    b.CancelPwd = dr3.GetString("cancelpwd");
                    b.CardCI = dr3.GetString("CardCI");
                    b.CardNo = dr3.GetString("cardno");
                    b.CardName = dr3.GetString("cardname");
                    b.BuyerName = dr3.GetString("buyername");
                    b.BuyerTel = dr3.GetString("buyertel");
                    b.BuyerEmail = dr3.GetString("buyeremail");
                    b.MasterCard = dr3.GetString("mastercard");
                    list.Add(b);
                }
            }
            return list;
        }

        /// <summary>
        /// 전화번호 끝자리로 보호자 조회
        /// </summary>
        /// <param name="co_id"></param>
        /// <param name="tel4"></param>
        /// <returns></returns>
        internal List<object> selectGuestByTelEnd(int co_id, string tel4)
        {
            List<object> gList = new List<object>();
            // LIKE '%tel4' matches tels ending with the given text, e.g. 5678 matches
            // 010-1234-5678; an empty tel4 matches every non-null tel of the center.
            string strQuery = string.Format("select co_id,guest_id,name,tel from Guest where co_id = {0} and tel LIKE '%{1}'", co_id, EscapeSql(tel4));

            using (SqlDataReader dr3 = iDB.GetQueryToDataReader(strQuery))
            {
                while (dr3.Read())
                {
                    // Items are anonymous objects, hence List<object>; guest_id goes out as a
                    // string while co_id stays an int.
                    gList.Add(new { co_id = dr3.GetInt32("co_id"), guest_id = dr3["guest_id"].ToString(), name = dr3.GetString("name"), tel = dr3.GetString("tel") });
                }
            }

            return gList;
        }
    }
}
