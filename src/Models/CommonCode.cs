/*
 * Plain holder of a type, a sequence number and a name as public fields.
 */
namespace AccompanyPC.Models
{
    public class CommonCode
    {
        public CommonCode() { }
        public string type;
        public int seq;
        public string name;
    }
}
