/*
 * Pairs a code with a name, and ToString returns Name, so lists bound to Branch objects show the
 * name.
 */
namespace AccompanyPC.Models
{
    public class Branch
    {
        public Branch(string code, string name)
        {
            this.Code = code;
            this.Name = name;
        }

        public string Name { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Not set by the constructor, so it stays 0 until assigned.
        /// </summary>
        public int _id { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
