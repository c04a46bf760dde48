/*
 * Response that returns Xp and Coins counts and a list of purchase ints.
 */
using System.Collections.Generic;

namespace NetworkTypes
{
    public class PostEarnablesResponse : ResponseBase
    {
        public PostEarnablesResponse() { }
        public int Xp { get; set; }
        public int Coins { get; set; }
        public List<int> Purchases { get; set; }
    }
}
