using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AccompanyPC.Class
{
    /// <summary>
    /// 프로그램 설정 파일(섹션/키 형식의 ini 파일)을 읽고 쓴다.
    /// 기본 위치는 %APPDATA%\AccompanyPC\setting.ini 이다.
    /// </summary>
    public static class FileSettingUtility
    {
        /// <summary>
        /// The folder is created only on the first write; while the file does not exist, every read
        /// returns its default value.
        /// </summary>
        public static string FilePath { get; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AccompanyPC", "setting.ini");

        /// <summary>
        /// Each read and write reloads the whole file under this lock, so two writes in this
        /// process never overwrite each other's changes.
        /// </summary>
        private static readonly object _lock = new object();

        public static string ReadSetting(string section, string key, string defaultValue)
        {
            lock (_lock)
            {
                var data = Load();
                // A missing section or key gives defaultValue. A key present with nothing after
                // '=' gives "".
                return data.TryGetValue(section, out var keys) && keys.TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public static bool ReadBoolean(string section, string key)
        {
            // Any stored text other than "true" or "false" (in any letter case) reads as false,
            // and so does a missing key.
            return bool.TryParse(ReadSetting(section, key, "false"), out bool value) && value;
        }

        public static void WriteSetting(string section, string key, string value)
        {
            lock (_lock)
            {
                var data = Load();
                if (!data.TryGetValue(section, out var keys))
                    data[section] = keys = new Dictionary<string, string>();
                // A null value is stored as "key=". It reads back as "", not as the default.
                keys[key] = value ?? "";
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                // The whole file is rewritten from the parsed dictionary. Comments, blank lines
                // and lines before the first section are lost.
                File.WriteAllLines(FilePath, data.SelectMany(s => new[] { "[" + s.Key + "]" }
                    .Concat(s.Value.Select(k => k.Key + "=" + k.Value))));
            }
        }

        public static void WriteBooleanSetting(string section, string key, bool value)
        {
            WriteSetting(section, key, value.ToString());
        }

        /// <summary>
        /// A repeated [section] replaces the earlier one, and a repeated key keeps its last value.
        /// Each line splits at its first '=': "a=b=c" gives key "a" and value "b=c". Only the whole
        /// line is trimmed, so "a = b" gives key "a " and value " b".
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> Load()
        {
            var data = new Dictionary<string, Dictionary<string, string>>();
            if (!File.Exists(FilePath)) return data;
            Dictionary<string, string> current = null;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                string t = line.Trim();
                if (t.StartsWith("[") && t.EndsWith("]"))
                    data[t.Substring(1, t.Length - 2)] = current = new Dictionary<string, string>();
                else if (current != null && t.Contains("="))
                    current[t.Substring(0, t.IndexOf('='))] = t.Substring(t.IndexOf('=') + 1);
            }
            return data;
        }
    }
}
