/*
 * Holds two small data types: BankList pairs a bank code with a display name, and SqlResult
 * carries a success flag with a message.
 */
using AccompanyPC.Common;
using System.Data.SqlClient;

namespace AccompanyPC.Sql
{
    public class BankList
    {
        string name;
        string code;

        public BankList(string bank_code, string bank_name)
        {
            Code = bank_code;
            Name = bank_name;
        }

        public string Name { get => name; set => name = value; }
        public string Code { get => code; set => code = value; }


        /// <summary>
        /// Returning Name lets list controls that display items through ToString show the bank name
        /// while the code stays on the item.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    public class SqlResult
    {
        bool _result;
        string _msg;

        /// <summary>
        /// Defaults to failure with an empty message, so a result never filled in reads as
        /// unsuccessful.
        /// </summary>
        public SqlResult()
        {
            result = false;
            msg = "";
        }

        public SqlResult(bool result, string msg)
        {
            this.result = result;
            this.msg = msg;
        }

        public bool result { get => _result; set => _result = value; }
        public string msg { get => _msg; set => _msg = value; }

    }

}
