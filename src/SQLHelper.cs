using AccompanyPC.Common;
using AccompanyPC.Sql;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Text;


/// <summary>
/// One instance holds one connection, opened in the constructor, and every query method runs on it.
/// Each call replaces SQLCMD, SQLADAP and DATASET, so they only ever hold the objects of the latest
/// query.
/// </summary>
public sealed class SQLHelper
{
    SqlConnection _conn;

    SqlCommand _cmd;

    SqlDataAdapter _adap;

    DataSet _ds;

    /// <summary>
    /// 기본 Constructor
    /// </summary>
    public SQLHelper()
    {
        _conn = new SqlConnection(ConnectionString);
        _conn.Open();
    }

    /// <summary>
    /// App.config의 AccompanyPC 연결 문자열
    /// </summary>
    public static string ConnectionString
    {
        // The indexer returns null for a missing "AccompanyPC" entry, so this line then throws
        // NullReferenceException.
        get { return ConfigurationManager.ConnectionStrings["AccompanyPC"].ConnectionString; }
    }

    /// <summary>
    /// 호출자가 직접 닫는 새 연결을 열어서 반환
    /// </summary>
    public SqlConnection GetConnection()
    {
        // This is a separate connection from SQLCONN, so the caller owns it and must close it.
        SqlConnection conn = new SqlConnection(ConnectionString);
        conn.Open();
        return conn;
    }

    public SqlConnection SQLCONN
    {
        get { return _conn; }
        set { _conn = value; }
    }

    public SqlCommand SQLCMD
    {
        get { return _cmd; }
        set { _cmd = value; }
    }

    public SqlDataAdapter SQLADAP
    {
        get { return _adap; }
        set { _adap = value; }
    }

    public DataSet DATASET
    {
        get { return _ds; }
        set { _ds = value; }
    }

    void Set_SQLCMD(string strSQL)
    {
        SQLCMD = new SqlCommand(strSQL, SQLCONN);
    }

    /// <summary>
    /// SQL문을 실행해 DataSet을 반환
    /// </summary>
    /// <param name="strSQL"></param>
    /// <returns></returns>
    public DataSet GetQueryToDataSet(string strSQL)
    {
        Set_SQLCMD(strSQL);         // SqlCommand생성
   
        SQLADAP = new SqlDataAdapter(SQLCMD);    // SqlDataAdapter생성 
        DATASET = new DataSet();
        this.SQLADAP.Fill(DATASET);      // 데이터셋에 덧붙임.
        
        return DATASET;
    }

    /// <summary>
    /// SQL문을 실행해 DataSet을 반환. 결과 테이블은 순서대로 tableNames의 이름을 가진다.
    /// </summary>
    public DataSet GetQueryToDataSet(string strSQL, params string[] tableNames)
    {
        return GetQueryToDataSet(strSQL, new SqlParameter[0], tableNames);
    }

    /// <summary>
    /// SQL문을 매개변수와 함께 실행해 DataSet을 반환. 결과 테이블은 순서대로 tableNames의 이름(없으면 Table, Table1, ...)을 가진다.
    /// </summary>
    public DataSet GetQueryToDataSet(string strSQL, SqlParameter[] parameters, params string[] tableNames)
    {
        Set_SQLCMD(strSQL);
        // An empty array adds nothing. A SqlParameter that already belongs to another command's
        // collection makes AddRange throw.
        SQLCMD.Parameters.AddRange(parameters);
        SQLADAP = new SqlDataAdapter(SQLCMD);
        for (int i = 0; i < tableNames.Length; i++)
            SQLADAP.TableMappings.Add(i == 0 ? "Table" : "Table" + i, tableNames[i]);
        DATASET = new DataSet();
        this.SQLADAP.Fill(DATASET);
        return DATASET;
    }

    /// <summary>
    /// SQL문을 실행해 DataTable을 반환.
    /// </summary>
    /// <param name="strSQL">실행할 SQL문</param>
    /// <returns></returns>
    public DataTable GetQueryToTable(string strSQL)
    {

        Set_SQLCMD(strSQL);
        SQLADAP = new SqlDataAdapter(SQLCMD);

        DATASET = new DataSet();
        this.SQLADAP.Fill(DATASET);

        // Throws if the statement produces no result set.
        return DATASET .Tables[0];
    }

    /// <summary>
    /// SQL문을 실행해 DataRow를 반환.
    /// </summary>
    /// <param name="strSQL">실행할 SQL문</param>
    /// <returns></returns>
    public DataRow GetRowToDataRow(string strSQL)
    {
        Set_SQLCMD(strSQL);
        SQLADAP = new SqlDataAdapter(SQLCMD);

        DATASET = new DataSet();
        this.SQLADAP.Fill(DATASET);
		DataRow r;
		// Only the first row of the first result set is returned, or null when there are no rows.
		if (DATASET.Tables[0].Rows.Count > 0)
			r = DATASET.Tables[0].Rows[0];
        else
            r = null;

        DATASET.Dispose();
		return r;
    }

    /// <summary>
    /// SQL문을 실행해 SqlDataReader를 반환.
    /// </summary>
    /// <param name="strSQL">실행할 SQL문</param>
    /// <returns></returns>
    public SqlDataReader GetQueryToDataReader(string strSQL)
    {
        try
        {
            SqlCommand _cmd = new SqlCommand(strSQL, _conn);
            // The reader stays open on the shared connection, so the caller must close it before
            // this instance runs another command. Any failure returns null instead of throwing.
            return _cmd.ExecuteReader();
        }
        catch(System.Exception ex)
        {
            return null;
        }
    }


    /// <summary>
    /// Query 실행결과 를 반환
    /// </summary>
    /// <param name="strSQL"></param>
    /// <returns></returns>
    public int RunQueryEx(string strSQL)
    {
        try
        {
            SQLCMD = new SqlCommand(strSQL, this.SQLCONN);

            this.SQLCMD.ExecuteNonQuery();
            // Returns 0 on success and 1 on failure. The affected row count is not returned.
            return 0;
        }
        catch (System.Exception err)
        {
            Log(err.Message);
            return 1;
        }
    }

    void Log(string msg)
    {
    }

    /// <summary>
    /// SQL문 실행결과 scalar값 반환 
    /// </summary>
    /// <param name="strSQL"></param>
    /// <returns></returns>
    public int RunCountQuery(string strSQL)
    {
        SQLCMD = new SqlCommand(strSQL, this.SQLCONN);
        // Convert.ToInt32 turns a null result (no rows) into 0. A DBNull result throws
        // InvalidCastException.
        return System.Convert.ToInt32(SQLCMD.ExecuteScalar());
    }

    public string Query_GetString(string _sql, string  fieldName)
    {
        SqlDataReader reader = null;
        string str = null;
        try
        {
            SqlCommand cmd = new SqlCommand(_sql, _conn);

            reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                // Reads the first row only. A DBNull value becomes an empty string, while no rows
                // or any failure gives null.
                str = reader[fieldName].ToString();
            }

        }
        catch
        {
            return null;
        }
        finally
        {
            // Closing the reader here frees the shared connection for the next command.
            if (reader != null)
                reader.Close();
        }

        return str;
    }
    /// <summary>
    /// 프로시저 실행 
    /// </summary>
    /// <param name="strSQL"></param>
    /// <returns></returns>
    public SqlResult RunProcedure(string strSQL)
    {
        // Stays false with an empty msg if the procedure returns no row. Only the first row's
        // result and msg columns are read. On an exception, result stays false and msg holds the
        // exception message.
        SqlResult _ret = new SqlResult(false, "");
        SqlDataReader reader = null;

        try
        {
            SqlCommand cmd = new SqlCommand(strSQL, _conn);

            reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                _ret.result = reader.GetBoolean("result");
                _ret.msg = reader.GetString("msg");
            }

        }
        catch (System.Exception ex)
        {
            _ret.msg = ex.Message;
        }
        finally
        {
            if (reader != null)
                reader.Close();
        }

        return _ret;
    }

}
