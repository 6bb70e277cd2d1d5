/*
 * Keeps one static BillInfo shared across the whole process, and it is null until something
 * assigns CBillInfo.
 */
namespace AccompanyPC.Models
{
    public class CommonValues
    {
        public CommonValues() { }

        static BillInfo cBillInfo;
        
        public static BillInfo CBillInfo { get => cBillInfo; set => cBillInfo = value; }
    }
}
