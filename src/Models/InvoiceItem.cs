/*
 * One line of an invoice; a null ServiceId is stored as NULL, and Total is written as given, not
 * worked out here from quantity, price and percents.
 */
namespace ServicePOS.Models
{
    public class InvoiceItem
    {
        public int Id { get; set; }
        public int InvoiceId { get; set; }
        public int? ServiceId { get; set; }
        public string ServiceName { get; set; }
        public string Description { get; set; }
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal DiscountPercent { get; set; }
        public decimal TaxPercent { get; set; }
        public decimal Total { get; set; }
    }
}
