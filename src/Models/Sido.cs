/*
 * Pairs one sido string with a list of sigungu strings.
 */
using System.Collections.Generic;

namespace AccompanyPC.Models
{
    public class Sido
    {
        public string sido { get; set; }
        public List<string> sigungu { get; set; }

        public Sido(string sido)
        {
            this.sido = sido;
            // Starts empty so callers can add entries right after construction.
            this.sigungu = new List<string>();
        }
    }
}
