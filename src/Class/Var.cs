using System.Configuration;
using System.Globalization;
using System.Reflection;

namespace AccompanyPC.Class
{
    /// <summary>
    /// 공지사항 화면의 서버·페이지 주소(App.config)와 편집 페이지에 보내는 사용자 값.
    /// server_url 은 scheme 까지 포함한다 (NoticePage 의 scheme 은 "").
    /// </summary>
    public static class Var
    {
        public static string server_url => ConfigurationManager.AppSettings["NoticeServerUrl"];
        public static string noticelist_url => ConfigurationManager.AppSettings["NoticeListUrl"];
        public static string noticeedit_url => ConfigurationManager.AppSettings["NoticeEditUrl"];
        public static string email => SessionManager.GetSession("userSession")?.email ?? "";
        public static string language => CultureInfo.CurrentUICulture.Name;
        public static string appVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }
}
