namespace AccompanyPC.Models
{
    /// <summary>
    /// The dates are plain strings, so nothing here checks their format or that start_dt comes
    /// before end_dt.
    /// </summary>
    public class Notice
    {
        public int nid { get; set; }                //공지사항 일련번호 
        public string token { get; set; }           //토큰
        public int co_id { get; set; }
        public string check_dt { get; set; }        //확인기준일
        public string start_dt { get; set; }        //공개시작
        public string end_dt { get; set; }          //공개종료
        public string caption { get; set; }         //공지사항 제목
        public string content { get; set; }         //공지사항 내용
        public int user_id { get; set; }            //공지사항 작성자
        public string user_name { get; set; }       //작성자이름
        public string reg_dt { get; set; }          //공지사항 최초작성일
        public string upt_user_name { get; set; }   //수정이름
        public string upt_dt { get; set; }          //최후갱신일
        public int hit_count { get; set; }          //공지사항 조회수
        /// <summary>
        /// Paging figures are stored on each notice object rather than in a separate wrapper.
        /// </summary>
        public int row_num { get; set; }            //공지사항 건수
        public int max_page_no { get; set; }        //총 페이지 수
    }
}
