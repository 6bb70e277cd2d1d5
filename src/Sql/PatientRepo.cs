/*
 * Reads and writes rows of the ACCoPatient table through one SQLHelper. Some methods build SQL
 * text with string.Format, passing text values through Escape and leaving numbers unquoted. Others
 * bind values as parameters on a connection from iDB.GetConnection. Every read copies columns by
 * name into new ACCoPatient objects, one per row. The only state the methods share is the helper
 * created in the constructor.
 */
using AccompanyPC.Common;
using AccompanyPC.Models;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Data;

namespace AccompanyPC.Sql
{
    public class PatientRepo
    {
        /// <summary>
        /// Created once in the constructor and used by every query method in this class.
        /// </summary>
        private SQLHelper iDB;

        public PatientRepo()
        {
            iDB = new SQLHelper();
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; a null input gives null through the ?. operator.
        /// </summary>
        private static string Escape(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// 간호사의 관리환자 조회
        /// </summary>
        internal List<ACCoPatient> selectPatientListForNurse(int nurseId, string isHomeCare)
        {
            List<ACCoPatient> resultData = new List<ACCoPatient>();

            // For nurseId 7 and isHomeCare "Y" this builds ...WHERE [NurseId]=7 AND
            // [IsHomeCare]='Y'; the number goes in unquoted, and the text is quoted and escaped.
            string queryStr = string.Format(@"SELECT * FROM [dbo].[ACCoPatient] WHERE [NurseId]={0} AND [IsHomeCare]='{1}'", nurseId, Escape(isHomeCare));

            // The using block disposes the reader once the loop ends, even if a column read
            // throws.
            using (SqlDataReader rw = iDB.GetQueryToDataReader(queryStr))
            {
                while (rw.Read())
                {
                    // Weight is not read in this loop, unlike in selectCompanionList, so items
                    // from this method leave it unset.
                    ACCoPatient item = new ACCoPatient();
                    item.PatientId = rw.GetInt32("PatientId");
                    item.GuestId = rw.GetInt32("GuestId");
                    item.GuestTel = rw.GetString("GuestTel");
                    item.Relationship = rw.GetString("Relationship");
                    item.Name = rw.GetString("Name");
                    item.Tel = rw.GetString("Tel");
                    item.Gender = rw.GetString("Gender");
                    item.BirthYear = rw.GetInt32("BirthYear");
                    item.Age = rw.GetInt32("Age");
                    // Only the date part is kept, as text; the time of day is dropped.
                    item.RegDt = rw.GetDateTime("RegDt").ToString("yyyy-MM-dd");

                    resultData.Add(item);
                }
            }

            return resultData;
        }

        /// <summary>
        /// 환자 삭제
        /// </summary>
        public SqlResult deletePatient(int patientId)
        {
            string queryStr = string.Format(@"DELETE [dbo].[ACCoPatient] WHERE [PatientId]={0}", patientId);

            // The success flag is true only when RunQueryEx returns 0, and the message is always
            // empty.
            return new SqlResult(iDB.RunQueryEx(queryStr) == 0, "");
        }

        /// <summary>
        /// 보호자(동행 환자) 등록: PatientId 가 0 이면 새로 넣고, 아니면 그 행을 고친다.
        /// </summary>
        public void RegistCompanion(ACCoPatient patient, out bool isSuccess)
        {
            // A PatientId of 0 selects INSERT; any other value updates the row with that
            // PatientId. GuestId and GuestTel appear only in the INSERT, so an update never moves
            // a companion to another guest.
            string queryStr = patient.PatientId == 0
                ? "INSERT INTO ACCoPatient (GuestId, GuestTel, Relationship, Name, Tel, Gender, BirthYear, Weight) VALUES (@GuestId, @GuestTel, @Relationship, @Name, @Tel, @Gender, @BirthYear, @Weight)"
                : "UPDATE ACCoPatient SET Relationship = @Relationship, Name = @Name, Tel = @Tel, Gender = @Gender, BirthYear = @BirthYear, Weight = @Weight WHERE PatientId = @PatientId";
            using (SqlConnection conn = iDB.GetConnection())
            using (SqlCommand cmd = new SqlCommand(queryStr, conn))
            {
                // Both statements share this one set of nine parameters; PatientId is bound even
                // for the INSERT, whose text does not use it.
                cmd.Parameters.AddWithValue("@PatientId", patient.PatientId);
                cmd.Parameters.AddWithValue("@GuestId", patient.GuestId);
                cmd.Parameters.AddWithValue("@GuestTel", patient.GuestTel);
                cmd.Parameters.AddWithValue("@Relationship", patient.Relationship);
                cmd.Parameters.AddWithValue("@Name", patient.Name);
                cmd.Parameters.AddWithValue("@Tel", patient.Tel);
                cmd.Parameters.AddWithValue("@Gender", patient.Gender);
                cmd.Parameters.AddWithValue("@BirthYear", patient.BirthYear);
                cmd.Parameters.AddWithValue("@Weight", patient.Weight);
                // Success means exactly one row changed, so an update whose PatientId matches no
                // row reports false.
                isSuccess = cmd.ExecuteNonQuery() == 1;
            }
        }

        /// <summary>
        /// 의뢰자의 보호자(동행 환자) 목록: GuestPage 가 보여주고, 고를 때 CompanionInputDialog 가 그 값을 보여준다.
        /// </summary>
        public List<ACCoPatient> selectCompanionList(int guestId)
        {
            List<ACCoPatient> resultData = new List<ACCoPatient>();
            // The connection and command are disposed when the method returns or throws.
            using (SqlConnection conn = iDB.GetConnection())
            using (SqlCommand cmd = new SqlCommand("SELECT PatientId, GuestId, GuestTel, Relationship, Name, Tel, Gender, BirthYear, Weight FROM ACCoPatient WHERE GuestId = @GuestId ORDER BY PatientId", conn))
            {
                // Returns that guest's companions in ascending PatientId; an unknown guestId gives
                // an empty list rather than null.
                cmd.Parameters.AddWithValue("@GuestId", guestId);
                using (SqlDataReader rw = cmd.ExecuteReader())
                {
                    while (rw.Read())
                    {
                        // Age and RegDt are not selected here, so these items leave them unset.
                        resultData.Add(new ACCoPatient
                        {
                            PatientId = rw.GetInt32("PatientId"),
                            GuestId = rw.GetInt32("GuestId"),
                            GuestTel = rw.GetString("GuestTel"),
                            Relationship = rw.GetString("Relationship"),
                            Name = rw.GetString("Name"),
                            Tel = rw.GetString("Tel"),
                            Gender = rw.GetString("Gender"),
                            BirthYear = rw.GetInt32("BirthYear"),
                            Weight = rw.GetInt32("Weight"),
                        });
                    }
                }
            }
            return resultData;
        }

        /// <summary>
        /// 보호자 로그인 처리
        /// </summary>
        internal ACCoPatient selectLoginInfo(ACCoPatient user, out bool IsSuccess)
        {
            // This object is returned even when no row matches, so callers must check IsSuccess
            // rather than test for null.
            ACCoPatient item = new ACCoPatient();

            IsSuccess = false;

            string[] queryarrStr = new string[24];
            // The SELECT returns a BirthYear or Age below 1 as 10, and turns IsHomeCare into 1 for
            // 'Y' and 0 for anything else, including NULL.
            queryarrStr[0] = @"SELECT PatientId, GuestId, GuestTel, Relationship, "+
                              @"Name, Tel, Gender, "+
                              @"IIF(BirthYear<1, '10', BirthYear) AS BirthYear, "+
                              @"IIF(Age<1, '10', Age) AS Age, RegDt, IIF(IsHomeCare = 'Y',1,0) as IsHomeCare FROM [dbo].[ACCoPatient] WHERE ";
            // Every supplied field must match exactly: the ids and BirthYear go in unquoted, and
            // the text fields are quoted and escaped. Each piece ends with the space the next one
            // needs, except the last.
            queryarrStr[1] = string.Format(@"[PatientId] = {0} ", user.PatientId);
            queryarrStr[2] = string.Format(@"AND [GuestId] = {0} ", user.GuestId);
            queryarrStr[3] = @"AND [GuestTel] = ";
            queryarrStr[4] = string.Format(@"'{0}' ", Escape(user.GuestTel));
            queryarrStr[5] = @"AND [Relationship] = ";
            queryarrStr[6] = string.Format(@"'{0}' ", Escape(user.Relationship));
            queryarrStr[7] = @"AND [Name] = ";
            queryarrStr[8] = string.Format(@"'{0}' ", Escape(user.Name)); 
            queryarrStr[9] = @"AND [Tel] = ";
            queryarrStr[10] = string.Format(@"'{0}' ", Escape(user.Tel));
            queryarrStr[11] = @"AND [Gender] = ";
            queryarrStr[12] = string.Format(@"'{0}' ", Escape(user.Gender));
            queryarrStr[13] = @"AND [BirthYear] = ";
            queryarrStr[14] = string.Format(@"{0}", user.BirthYear);

            string queryStr = $"{queryarrStr[0]}{queryarrStr[1]}{queryarrStr[2]}{queryarrStr[3]}{queryarrStr[4]}{queryarrStr[5]}{queryarrStr[6]}{queryarrStr[7]}{queryarrStr[8]}{queryarrStr[9]}{queryarrStr[10]}{queryarrStr[11]}{queryarrStr[12]}{queryarrStr[13]}{queryarrStr[14]}";
            using (SqlDataReader rw = iDB.GetQueryToDataReader(queryStr))
            {
                // Each matching row overwrites IsSuccess, so when several rows match, the last one
                // decides the result.
                while (rw.Read())
                {
                    // IsHomeCare is selected as IIF(...,1,0), an int.
                    IsSuccess = rw.GetInt32("IsHomeCare") == 1;
                    // A row whose IsHomeCare is not 'Y' sets IsSuccess to false and leaves item as
                    // it was.
                    if (IsSuccess)
                    {
                        item.PatientId = rw.GetInt32("PatientId");
                        item.GuestId = rw.GetInt32("GuestId");
                        item.GuestTel = rw.GetString("GuestTel");
                        item.Relationship = rw.GetString("Relationship");
                        item.Name = rw.GetString("Name");
                        item.Tel = rw.GetString("Tel");
                        item.Gender = rw.GetString("Gender");
                        // IIF(x<1, '10', x) may come back as text, so these two are parsed.
                        item.BirthYear = int.Parse(rw["BirthYear"].ToString());
                        // A stored Age of 0 is read back as 10 because of the IIF in the SELECT.
                        item.Age = int.Parse(rw["Age"].ToString());
                        item.RegDt = rw.GetDateTime("RegDt").ToString("yyyy-MM-dd");
                    }
                }
            }
            return item;
        }
    }
}
