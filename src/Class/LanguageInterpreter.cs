using System;
using System.Collections.Generic;
using System.IO;

namespace AccompanyPC
{
    /// <summary>
    /// 번호로 찾는 화면 문구. 문구표(language.txt, 한 줄에 "번호=문구")는 프로그램과 함께 배포되지 않으므로
    /// 없는 번호는 "#번호" 로 보인다.
    /// </summary>
    public static class LanguageInterpreter
    {
        /// <summary>
        /// Read only on the first lookup. Changing it later has no effect, because the table stays
        /// cached.
        /// </summary>
        public static string TablePath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "language.txt");

        private static Dictionary<string, string> _table;

        public static string Get(int id)
        {
            return Get(id.ToString());
        }

        public static string Get(string id)
        {
            // The table is loaded once, on the first call. A missing file gives an empty table, so
            // every id falls back to "#id".
            if (_table == null)
            {
                var table = new Dictionary<string, string>();
                if (File.Exists(TablePath))
                    foreach (string line in File.ReadAllLines(TablePath))
                        if (line.Contains("="))
                            table[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
                _table = table;
            }
            // For example, Get(12) with no entry returns "#12".
            return _table.TryGetValue(id, out string text) ? text : "#" + id;
        }
    }
}
