/*
 * Extends the manager model with a set of per-manager counters and exposes each one as display
 * text. A count of zero or less becomes an empty string, and a positive count becomes its number.
 */
namespace AccompanyPC.Models
{
    public class ACCoManagerAssign : ACCoManager
    {
        /// <summary>
        /// These are public fields, not properties. The string properties below read them each time
        /// they are accessed, so changing a field changes the text at once.
        /// </summary>
        public int total_count = 0;
        public int isaccompany = 0;
        public int state2_count = 0;
        public int state3_count = 0;
        public int state4_count = 0;
        public int state5_count = 0;

        /// <summary>
        /// For example, total_count = 3 gives "3", while 0 or -1 both give "".
        /// </summary>
        public string TotalCount
        {
            get
            {
                if (total_count <= 0)
                    return "";
                else
                    return total_count.ToString();
            }
        }
        public string IsAccompany
        {
            get
            {
                // isaccompany goes through the same rule as the counters, so 0 gives "" and 1
                // gives "1".
                if (isaccompany <= 0)
                    return "";
                else
                    return isaccompany.ToString();
            }
        }
        public string State2Count
        {
            get
            {
                if (state2_count <= 0)
                    return "";
                else
                    return state2_count.ToString();
            }
        }
        public string State3Count
        {
            get
            {
                if (state3_count <= 0)
                    return "";
                else
                    return state3_count.ToString();
            }
        }
        public string State4Count
        {
            get
            {
                if (state4_count <= 0)
                    return "";
                else
                    return state4_count.ToString();
            }
        }
        public string State5Count
        {
            get
            {
                if (state5_count <= 0)
                    return "";
                else
                    return state5_count.ToString();
            }
        }
    }
}
