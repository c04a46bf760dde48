/*
 * Record of one transaction, holding a Guid id, description text, Xp and Coins amounts and a list
 * of purchase ints. Purchases stays null until it is assigned.
 */
using System;
using System.Collections.Generic;

namespace NetworkTypes
{
    public class EarnableTransaction
    {
        public EarnableTransaction() { }
        public Guid Id { get; set; }
        public string Description { get; set; }
        public int Xp { get; set; }
        public int Coins { get; set; }
        public List<int> Purchases { get; set; }
    }
}
