/*
 * A plain record of company details, with the logo held as raw bytes; it has no behaviour and
 * checks none of its values.
 */
namespace ServicePOS.Models
{
    public class Company
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string InvoiceType { get; set; }
        public byte[] Logo { get; set; }
        public string VATNumber { get; set; }
        public string CRNumber { get; set; }
        public string BranchNumber { get; set; }
        public string Address { get; set; }
        public string Contact { get; set; }
        public string Note { get; set; }
    }
}
