/*
 * A category record: an Id, a name and its expense group.
 */
namespace ServicePOS.Models
{
    public class ExpenseCategory
    {
        public int CategoryID { get; set; }
        public string CategoryName { get; set; }
        public string ExpenseGroup { get; set; }
    }
}
