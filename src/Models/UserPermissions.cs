/*
 * One flag for each menu area a user may open, keyed by UserId; all start false, and
 * UserManagementWindow fills a user with no saved row with POS, Invoices and Customers.
 */
namespace ServicePOS.Models
{
    public class UserPermissions
    {
        public int PermissionID { get; set; }
        public int UserId { get; set; }
        public bool CanAccessPOS { get; set; }
        public bool CanAccessInvoices { get; set; }
        public bool CanAccessServices { get; set; }
        public bool CanAccessCustomers { get; set; }
        public bool CanAccessExpenses { get; set; }
        public bool CanAccessReports { get; set; }
        public bool CanAccessAdmin { get; set; }
        public bool CanAccessTools { get; set; }
    }
}
