using Xunit;

namespace AccompanyPC.Tests
{
    /// <summary>
    /// The notice board's data as NoticePage reaches it (MainWindow.dbManager.SQL).
    /// </summary>
    public class NoticeTests
    {
        [Fact]
        public void SavedNoticesListNewestFirstTenAPage()
        {
            var user = TestDb.SignIn();
            // Eleven notices fill one page of ten and spill one onto page 2.
            for (int i = 1; i <= 11; i++)
                Assert.True(TestDb.Db.SQL.NoticeSave("", "목록" + i, "내용", false, "2024-01-01", "2024-12-31").result);

            var page1 = TestDb.Db.SQL.GetNoticeList(1);
            var page2 = TestDb.Db.SQL.GetNoticeList(2);

            Assert.Equal(10, page1.Count);
            Assert.Equal("목록11", page1[0].caption);
            // row_num falls by one per row, so the newest row carries the highest number.
            Assert.Equal(page1[1].row_num + 1, page1[0].row_num);
            // max_page_no rounds row_num up to whole pages of ten: 11 gives (11 + 9) / 10 = 2.
            Assert.Equal((page1[0].row_num + 9) / 10, page1[0].max_page_no);
            Assert.Equal(new[] { "2024-01-01", "2024-12-31", "관리자", "" },
                new[] { page1[0].start_dt, page1[0].end_dt, page1[0].user_name, page1[0].check_dt });
            Assert.Equal(user.co_id, page1[0].co_id);
            Assert.Equal("목록1", page2[0].caption);
            Assert.Empty(TestDb.Db.SQL.GetNoticeList(page1[0].max_page_no + 1));
        }

        [Fact]
        public void ChangedNoticeShowsItsNewTextAndADeletedOneIsGone()
        {
            TestDb.SignIn();
            // A null token saves a new notice, the same as "" does.
            TestDb.Db.SQL.NoticeSave(null, "변경전", "내용", false, "", "");
            string token = TestDb.Db.SQL.GetNoticeList(1)[0].token;

            // An apostrophe and a backslash in the content have to read back unchanged.
            var saved = TestDb.Db.SQL.NoticeSave(token, "변경후", "it's \\n", true, "2024-02-01", "");
            var changed = TestDb.Db.SQL.GetNoticeList(1)[0];
            var deleted = TestDb.Db.SQL.NoticeDelete(token);

            Assert.Equal((true, "저장완료"), (saved.result, saved.msg));
            Assert.Equal(new[] { token, "변경후", "it's \\n", "2024-02-01", "", "관리자" },
                new[] { changed.token, changed.caption, changed.content, changed.start_dt, changed.end_dt, changed.upt_user_name });
            Assert.NotEqual("", changed.check_dt);
            Assert.Equal((true, "삭제완료"), (deleted.result, deleted.msg));
            Assert.DoesNotContain(TestDb.Db.SQL.GetNoticeList(1), n => n.token == token);

            // A deleted token is refused both by a second delete and by a save.
            var again = TestDb.Db.SQL.NoticeDelete(token);
            var saveGone = TestDb.Db.SQL.NoticeSave(token, "없음", "", false, "", "");
            Assert.Equal((false, "공지사항이 없습니다."), (again.result, again.msg));
            Assert.Equal((false, "공지사항이 없습니다."), (saveGone.result, saveGone.msg));
        }
    }
}
