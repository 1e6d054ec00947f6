/*
 * An invoice header as InvoiceService reads and writes it, where CustomerId 0 means a walk-in
 * customer stored as NULL; for example SubTotal 100 and DiscountAmount 10 give NetTotal 90, while
 * Total is stored, not derived.
 */
using System;

namespace ServicePOS.Models
{
    public class Invoice
    {
        public int Id { get; set; }
        public string InvoiceNumber { get; set; }
        public int CustomerId { get; set; }
        public DateTime IssueDate { get; set; }
        public decimal SubTotal { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal Total { get; set; }
        // No column holds it: the total after discount, before tax.
        public decimal NetTotal => SubTotal - DiscountAmount;
        public string Notes { get; set; }
        public int UserId { get; set; }
        public string Status { get; set; }
    }
}
