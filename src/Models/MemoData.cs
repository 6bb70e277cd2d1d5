/*
 * Plain data holder for one memo record: company, date, title, contents, author id and name, and
 * registration date.
 */
namespace AccompanyPC.Models
{
    public class MemoData
    {

        public int Id { get; set; }
        public int CoId { get; set; }           //회사
        public string Date { get; set; }        //진행일자        
        public string Title { get; set; }       //제목
        public string Contents { get; set; }    //내용
        public int UserId { get; set; }         //작성자
        public string UserName { get; set; }    //작성자명
        public string RegDt { get; set; }       //등록일
        /// <summary>
        /// IsDelete and DelDt are independent properties, and setting one leaves the other
        /// unchanged.
        /// </summary>
        public bool IsDelete { get; set; }      //삭제여부
        public string DelDt { get; set; }       //삭제일

        public MemoData() { }

    }
}
