/*
 * Holds one balance-history entry: a transaction's date and its decimal amount.
 */
using System;

namespace CardManager.Models
{
    public class BalanceHistoryModel
    {
        public BalanceHistoryModel()
        {
        }

        public DateTime TransactionDate { get; set; }

        public decimal TransactionAmount { get; set; }
    }
}
