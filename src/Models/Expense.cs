/*
 * An expense record with no behaviour; beside CategoryID it holds CategoryName and ExpenseGroup,
 * the same fields ExpenseCategory has, and the owning UserId as a plain int.
 */
using System;

namespace ServicePOS.Models
{
    public class Expense
    {
        public int ExpenseID { get; set; }
        public DateTime Date { get; set; }
        public decimal Amount { get; set; }
        public int CategoryID { get; set; }
        public string CategoryName { get; set; }
        public string ExpenseGroup { get; set; }
        public string Type { get; set; }
        public bool IsDirect { get; set; }
        public string Description { get; set; }
        public string Notes { get; set; }
        public int UserId { get; set; }
    }
}
