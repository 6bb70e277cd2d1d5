/*
 * Hosts a WebView2 that shows a server-rendered notice list, fills it with notices read from the
 * local database, and lets the page's script call back into the app through a COM-visible object
 * registered as "post". Setup creates the browser and navigates to a list URL built from the
 * server address and the session user key. Each completed navigation whose path contains
 * /app/notice/list reads the current page of notices and passes the rows and pagination links to
 * the page's __getNoticeList function. Script calls can change page_no and reload, open the
 * editor, or save or delete a notice. Saving or deleting asks for confirmation, writes to the
 * database and then returns to the list. page_no is the state shared between those calls and the
 * list rendering.
 */
using AccompanyPC.Class;
using AccompanyPC.Dialog;
using AccompanyPC.Models;
using AccompanyPC.Sql;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace AccompanyPC.Pages
{
    /// <summary>
    /// NoticePage.xaml の相互作用ロジック
    /// </summary>
    public partial class NoticePage : Page
    {
        /// <summary>
        /// InitializeAsync is not awaited, so the constructor returns before the browser exists and
        /// the first list is only filled once navigation completes.
        /// </summary>
        public NoticePage()
        {
            InitializeComponent();
            InitializeAsync();
        }

        /// <summary>
        /// The session is read once when the page is created, and its user_key goes into every list
        /// URL and every row object.
        /// </summary>
        private readonly ACCoUser session = SessionManager.GetSession("userSession");
        /// <summary>
        /// Because scheme is empty, Var.server_url must carry the scheme itself, or new Uri rejects
        /// the address.
        /// </summary>
        private string scheme = "";
        /// <summary>
        /// This is the 1-based page being shown. WebPost.NoticePage sets it, NavigationCompleted
        /// reads it, and an empty page beyond the first decrements it.
        /// </summary>
        private int page_no = 1;

        private async void InitializeAsync()
        {
            try
            {
                string tempPath = System.IO.Path.GetTempPath();
                // The browser profile data goes in the system temp folder, and passing null for
                // the browser folder uses the installed WebView2 runtime.
                CoreWebView2Environment environment = await CoreWebView2Environment.CreateAsync(null, tempPath, null);
                // This must finish before CoreWebView2 is touched, because every line below
                // dereferences it.
                await this.WebView_notice.EnsureCoreWebView2Async(environment);

                // JS側であるhtml内から呼び出すことが出来るように設定
                this.WebView_notice.CoreWebView2.AddHostObjectToScript("post", new WebPost(this));

                //読み込み開始イベント
                this.WebView_notice.CoreWebView2.NavigationStarting += CoreWebView2_NavigationStarting;
                this.WebView_notice.CoreWebView2.HistoryChanged += CoreWebView2_HistoryChanged;
                this.WebView_notice.CoreWebView2.SourceChanged += WebView2_SourceChanged;
                this.WebView_notice.CoreWebView2.DocumentTitleChanged += CoreWebView2_DocumentTitleChanged;
                this.WebView_notice.CoreWebView2.FrameNavigationCompleted += CoreWebView2_FrameNavigationCompleted;
                // With the context menu and DevTools off, the user cannot inspect or manipulate
                // the page from inside the app.
                this.WebView_notice.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                this.WebView_notice.CoreWebView2.Settings.AreDevToolsEnabled = false;
                //読み込み完了イベント
                this.WebView_notice.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
                // The handler for this event returns each string message to the page.
                this.WebView_notice.WebMessageReceived += WebView_notice_WebMessageReceived;

                // Setting Source starts navigation, and the rows are injected later in
                // CoreWebView2_NavigationCompleted, not here.
                this.WebView_notice.Source = new Uri($"{scheme}{Var.server_url}{Var.noticelist_url}{session.user_key}");
            }
            catch (COMException ex)
            {
                // If setup fails with a COMException, the error is shown and the page is left
                // without a working browser, and nothing retries.
                new ShowInfoDialog(I18n.Instance.info, ex.Message).Show();
            }
        }

        /// <summary>
        /// AutoDual and ComVisible let AddHostObjectToScript expose these public methods to the
        /// page script under the name "post". The cs field gives them access to the hosting page's
        /// state and WebView.
        /// </summary>
        [ClassInterface(ClassInterfaceType.AutoDual)]
        [System.Runtime.InteropServices.ComVisible(true)]
        public class WebPost
        {
            private readonly NoticePage cs;
            public WebPost(NoticePage form)
            {
                this.cs = form;
            }

            /// <summary>
            /// This stores the requested page and reloads. The reload raises NavigationCompleted,
            /// which reads that page, and a page past the end steps back there.
            /// </summary>
            public void NoticePage(int page_no)
            {
                cs.page_no = page_no;
                cs.WebView_notice.Reload();
            }

            public void NoticeEditor(string nid)
            {
                // The edit form is fetched with a synchronous HTTP POST, so the call blocks until
                // the server answers.
                string url = Var.server_url + Var.noticeedit_url;

                NameValueCollection values = new NameValueCollection
                {
                    { "nid", nid },
                    { "connected_by", "app" },
                    { "key", "value" },
                    { "user_email", Var.email },
                    { "locale", Var.language },
                    { "AndroidVersion", Var.appVersion }
                };
                using (WebClient client = new WebClient())
                {
                    try
                    {
                        client.Encoding = Encoding.UTF8;
                        // Posts the fields as a UTF-8 form and shows the returned HTML in place of
                        // the list. On a WebException the current page stays and the error is shown.
                        var response = client.UploadValues(url, values);
                        var html = Encoding.UTF8.GetString(response);
                        // The editor is shown from a string rather than the list URL, so the
                        // list-path check in NavigationCompleted is not meant to match it.
                        cs.WebView_notice.NavigateToString(html);
                    }
                    catch (WebException ex)
                    {
                        new ShowInfoDialog(I18n.Instance.info, ex.Message).Show();
                    }
                }
            }

            //お知らせ削除
            public void NoticeDelete(string token)
            {
                // This only forwards to the page, which asks for confirmation before deleting
                // anything.
                cs.NoticeDelete(token);
            }

            //お知らせ保存
            public void NoticeSave(string token, string caption, string content, bool isChecked, string start_dt, string end_dt)
            {
                // This forwards to the page, which confirms the action and writes to the database.
                cs.NoticeSave(token, caption, content, isChecked, start_dt, end_dt);
            }
        }

        //webViewのHTMLからのメッセージを受信
        private void WebView_notice_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // The string sent by the page is posted back to it unchanged.
            string messageSource = e.TryGetWebMessageAsString();
            this.WebView_notice.CoreWebView2.PostWebMessageAsString(messageSource);
        }

        //読み込み開始
        private void CoreWebView2_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {

        }

        /// <summary>
        /// This prepares a value for use between single quotes in generated script, and null
        /// becomes an empty string.
        /// </summary>
        private static string EscapeJs(object value)
        {
            if (value == null)
            {
                return "";
            }
            // Backslashes are doubled first so the escapes added afterwards are not doubled again.
            // For example, O'Brien followed by a newline becomes O\'Brien\n.
            return value.ToString().Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        //ページ読み込み完了処理
        private void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // The path check runs on every completed navigation, including reloads, and only the
            // list page receives data.
            Uri source = new Uri(WebView_notice.Source.AbsoluteUri);
            if (source.LocalPath.Contains("/app/notice/list"))
            {
                // The notices for the current page come from the local database, not from the
                // server.
                List<Notice> notice = MainWindow.dbManager.SQL.GetNoticeList(page_no);

                if (page_no > 1)
                {
                    // If an item is removed and its page ends up empty, for example page 3,
                    // page_no drops to 2 and the list reloads. This repeats until a page has rows
                    // or page 1 is reached.
                    if (notice.Count == 0)
                    {
                        page_no--;
                        this.WebView_notice.Reload();
                        return;
                    }
                }

                // When there are no rows, both strings stay empty and the script is called with
                // two empty arrays.
                string javascript = "";
                string paging = "";
                if (notice.Count > 0)
                {
                    int max_page_no = 1;

                    javascript = "";
                    foreach (Notice row in notice)
                    {
                        // Each row becomes a JS object literal followed by a comma, which an array
                        // literal allows. num is left unquoted and every text field is escaped.
                        javascript += String.Format(@"{{
                            num: {0},
                            id: '{1}',
                            user_key: '{2}',
                            caption: '{3}',
                            start_dt: '{4}',
                            end_dt: '{5}',
                            user_name: '{6}',
                            reg_dt: '{7}',
                            hit_count: '{8}'
                        }},",
                            row.row_num, EscapeJs(row.token), EscapeJs(session.user_key), EscapeJs(row.caption),
                            EscapeJs(row.start_dt), EscapeJs(row.end_dt), EscapeJs(row.user_name), EscapeJs(row.reg_dt), EscapeJs(row.hit_count));

                        // The last row's max_page_no is taken as the page total.
                        max_page_no = row.max_page_no;
                    }
                    // These lines compute a window of up to five page links. On page 4 of 10 the
                    // window is 2 to 6. On page 10 of 10 it starts as 8 to 10 and widens to 6 to
                    // 10.
                    int list_count = System.Math.Max(1, (page_no - 2));
                    int list_end = System.Math.Min(max_page_no, (page_no + 2));
                    if (page_no <= 3)
                    {
                        // For pages 1 to 3 the end is capped at page 3, or at max_page_no if that
                        // is smaller.
                        list_end = System.Math.Min(max_page_no, (page_no + (3 - page_no)));
                    }
                    if (((list_end - list_count) + 1) < 5)
                    {
                        // A window narrower than five links is widened leftward, but never below
                        // page 1.
                        list_count = System.Math.Max(1, (list_end - 4));
                    }
                    if (list_end > max_page_no)
                    {
                        list_end = max_page_no;
                    }
                    paging = "";
                    if (page_no > 1)
                    {
                        // The « link to page 1 appears only when the first page is not already
                        // shown.
                        paging = @"{ page_no: 1, title: '&laquo;' },";
                    }
                    for (int i = list_count; i <= list_end; i++)
                    {
                        String activeClass = "";
                        if (i == page_no)
                        {
                            activeClass = "active";
                        }
                        paging += String.Format(@"{{ page_no: {0}, active: '{1}', title: '{2}' }},", i, activeClass, i);
                    }
                    // The » link to the last page appears only when the current page is at least
                    // two before it. With 10 pages it shows up to page 8 but not on pages 9 or 10.
                    if (max_page_no > 1 && (page_no < (max_page_no - 1)))
                    {
                        paging += String.Format(@"{{ page_no: {0}, title: '&raquo;' }}", max_page_no);
                    }
                }

                javascript = @"__getNoticeList(["
                + javascript + @"], [" + paging + "]);";
                // The script result and any script error are not awaited or checked.
                _ = this.WebView_notice.CoreWebView2.ExecuteScriptAsync(javascript);
            }
        }

        //タイトルの取得
        private void CoreWebView2_DocumentTitleChanged(object sender, object e)
        {

        }

        //URLの取得
        private void WebView2_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
        }

        //ページ読み込み/指定完了イベント
        private void CoreWebView2_HistoryChanged(object sender, object e)
        {
        }

        private void CoreWebView2_FrameNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
        }

        //お知らせ編集
        private void NoticeSave(string token, string caption, string content, bool isChecked, string start_dt, string end_dt)
        {
            // An empty or null token means a new notice and picks the registration prompt, while
            // any other token picks the change prompt.
            ShowInfoDialog dlg = new ShowInfoDialog(Window.GetWindow(this), I18n.Instance.info, (String.IsNullOrEmpty(token)) ? I18n.Instance.registration_confirm : I18n.Instance.change_confirm);
            dlg.ResultCallback = (result) =>
            {
                // The database is written only if the user confirms, and the callback runs after
                // the dialog is answered.
                if (result == true)
                {
                    SqlResult sqlResult = MainWindow.dbManager.SQL.NoticeSave(token, caption, content, isChecked, start_dt, end_dt);
                    if (sqlResult.result == true)
                    {
                        // Navigating to the list URL leaves the editor content. page_no is kept,
                        // so the list opens on the page last viewed.
                        this.WebView_notice.Source = new Uri($"{scheme}{Var.server_url}{Var.noticelist_url}{session.user_key}");
                    }
                    else
                    {
                        // On failure the database message is shown in a separate dialog without an
                        // owner window.
                        dlg = new ShowInfoDialog(I18n.Instance.info, sqlResult.msg);
                        dlg.Show();
                    }
                }
            };
            dlg.Show();
        }

        //お知らせ削除
        private void NoticeDelete(string token)
        {
            // Deletion needs the user to confirm first, just as saving does.
            ShowInfoDialog dlg = new ShowInfoDialog(Window.GetWindow(this), I18n.Instance.info, I18n.Instance.delete_confirm);
            dlg.ResultCallback = (result) =>
            {
                if (result == true)
                {
                    SqlResult sqlResult = MainWindow.dbManager.SQL.NoticeDelete(token);
                    if (sqlResult.result == true)
                    {
                        // If the deleted notice was the only one on its page, the empty-page
                        // step-back in NavigationCompleted moves to the previous page.
                        this.WebView_notice.Source = new Uri($"{scheme}{Var.server_url}{Var.noticelist_url}{session.user_key}");
                    }
                    else
                    {
                        dlg = new ShowInfoDialog(I18n.Instance.info, sqlResult.msg);
                        dlg.Show();
                    }
                }
            };
            dlg.Show();
        }
    }
}
