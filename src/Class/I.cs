using AccompanyPC.Class;

namespace AccompanyPC
{
    /// <summary>
    /// MSP 설정값과 MSP 화면의 번호 문구
    /// </summary>
    public static class I
    {
        /// <summary>
        /// A single shared instance. All of its values live in the "MSP" section of
        /// FileSettingUtility's file.
        /// </summary>
        public static readonly LanguageSetting TY = new LanguageSetting();

        public class LanguageSetting
        {
            // 설정 파일의 MSP 섹션
            private const string Section = "MSP";

            public string GetLanguage(string key, string def)
            {
                return FileSettingUtility.ReadSetting(Section, key, def);
            }

            public void SetLanguage(string key, string value)
            {
                FileSettingUtility.WriteSetting(Section, key, value);
            }

            // 알려진 기본값이 없다.
            public string GetDefault(string key)
            {
                return "";
            }

            /// <summary>
            /// The table key is built from the id: id 3 looks up "MSP_Title_3" and shows
            /// "#MSP_Title_3" when that entry is missing.
            /// </summary>
            public string GetShowTitle(int id) => LanguageInterpreter.Get("MSP_Title_" + id);

            /// <summary>
            /// For example, id 3 and sub "a" look up "MSP_Content_3_a".
            /// </summary>
            public string GetShowContent(int id, string sub) => LanguageInterpreter.Get("MSP_Content_" + id + "_" + sub);

            public string GetShowOk() => LanguageInterpreter.Get("MSP_Ok");

            public string GetShowType(int id) => LanguageInterpreter.Get("MSP_Type_" + id);
        }
    }
}
