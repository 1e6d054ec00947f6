/*
 * Runs each database task of the program through the real service classes, against whichever
 * database this class's fixture built. xUnit makes a new instance for every test, so the
 * constructor sets the static Settings.Default again each time; RulesTests and the other fixture
 * write to the same settings. All tests in a class share one database, so clashing names come from
 * Unique, and checks either pick out their own rows by id or compare counts taken before and
 * after. The two sealed classes at the end run the same tests once on a SQLite file and once on a
 * MariaDB schema.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ServicePOS.Data;
using ServicePOS.Models;
using ServicePOS.Services;
using Xunit;

namespace ServicePOS.Tests
{
    /// <summary>
    /// One test for each task of the program that rests on the database, then the rules those
    /// tasks need, through the program's own services. Each runs on SQLite and on MariaDB.
    /// </summary>
    public abstract class JobTests
    {
        /// <summary>
        /// This runs before every test because RulesTests and the other test class also set
        /// Settings.Default; without it, the services would reach whichever database was set last.
        /// </summary>
        protected JobTests(TestDatabase database)
        {
            database.Use();
        }

        /// <summary>
        /// This joins name, an underscore and the 32 hex digits of a new Guid, then keeps the first
        /// 20 characters, so Substring never runs short. For "cashier" that leaves 8 fixed
        /// characters and 12 random ones. A name of 19 characters or more would keep no random
        /// part.
        /// </summary>
        private static string Unique(string name) => $"{name}_{Guid.NewGuid():N}".Substring(0, 20);

        // Invoices name their user by a foreign key on MySQL.
        private static int NewUser() => UserService.CreateUser(Unique("seller"), "pw", "q", "a");

        /// <summary>
        /// The two line totals add up to 100: 2 × 20 less 10% is 36, and 1 × 64 is 64. Only the
        /// first line gets serviceId, so a test can tie one line to a service and leave the other
        /// line unlinked.
        /// </summary>
        private static List<InvoiceItem> TwoItems(int? serviceId = null) => new List<InvoiceItem>
        {
            new InvoiceItem { ServiceId = serviceId, ServiceName = "Haircut", Quantity = 2, UnitPrice = 20m, DiscountPercent = 10m, Total = 36m },
            new InvoiceItem { ServiceName = "Wash", Description = "Quick", Quantity = 1, UnitPrice = 64m, Total = 64m }
        };

        [Fact]
        public void LogIn_AcceptsOnlyTheRightPasswordOfAnActiveUser()
        {
            string name = Unique("cashier");
            int id = UserService.CreateUser(name, "secret1", "Pet?", "rex");

            // The ?. turns a failed login into null, so a mismatch shows up as a failed Equal
            // rather than as an exception.
            Assert.Equal(id, UserService.AuthenticateUser(name, "secret1")?.Id);
            Assert.Null(UserService.AuthenticateUser(name, "wrong"));

            // Passing false as the third argument makes the user inactive. After that, even the
            // right password no longer logs in.
            Assert.True(UserService.UpdateUserInfo(id, name, false));
            Assert.Null(UserService.AuthenticateUser(name, "secret1"));
        }

        [Fact]
        public void ForgotPassword_QuestionAnswerThenNewPassword()
        {
            string name = Unique("forgot");
            UserService.CreateUser(name, "old-pass", "First school?", "Oak");

            Assert.Equal("First school?", UserService.GetSecurityQuestion(name));
            Assert.False(UserService.VerifySecurityAnswer(name, "Elm"));
            Assert.True(UserService.VerifySecurityAnswer(name, "Oak"));
            // UpdatePassword finds the user by name. Once it runs, only the new password may log
            // in.
            Assert.True(UserService.UpdatePassword(name, "new-pass"));

            Assert.NotNull(UserService.AuthenticateUser(name, "new-pass"));
            Assert.Null(UserService.AuthenticateUser(name, "old-pass"));
        }

        [Fact]
        public void Sale_WalkInInvoiceReadsBackWithItsLines()
        {
            int userId = NewUser();

            // This is a walk-in sale with a null customer. Its totals are given as they stand: 104
            // less 4 discount plus 15 tax is 115.
            int id = InvoiceService.CreateInvoice(null, 104m, 4m, 15m, 115m, "thanks", userId, TwoItems());
            int second = InvoiceService.CreateInvoice(null, 64m, 0m, 0m, 64m, "", userId, TwoItems().Take(1).ToList());

            var invoice = InvoiceService.GetInvoiceById(id);
            Assert.Equal("Valid", invoice.Status);
            // A null customer reads back as 0, not null.
            Assert.Equal(0, invoice.CustomerId);
            // NetTotal is not passed in. The expected 100 equals 104 − 4, also 115 − 15, and also
            // the sum of the two line totals.
            Assert.Equal((104m, 4m, 15m, 115m, 100m), (invoice.SubTotal, invoice.DiscountAmount, invoice.TaxAmount, invoice.Total, invoice.NetTotal));
            Assert.Equal(DateTime.Today, invoice.IssueDate.Date);
            Assert.Equal(new[] { "Haircut", "Wash" }, InvoiceService.GetInvoiceItems(id).Select(i => i.ServiceName));
            Assert.Equal(36m, InvoiceService.GetInvoiceItems(id)[0].Total);
            // Two sales made one after the other must not share an invoice number.
            Assert.NotEqual(invoice.InvoiceNumber, InvoiceService.GetInvoiceById(second).InvoiceNumber);

            // An id that matches no row gives null rather than throwing.
            Assert.Null(InvoiceService.GetInvoiceById(int.MaxValue));
        }

        [Fact]
        public void Invoices_CancelledSaleIsFoundByStatusAndDate()
        {
            int customerId = CustomerService.AddCustomer(new Customer { Name = Unique("Dana"), Phone = "555" });
            int id = InvoiceService.CreateInvoice(customerId, 10m, 0m, 0m, 10m, null, NewUser(), TwoItems());

            // Changing the status of an existing invoice gives true; an id with no row gives
            // false.
            Assert.True(InvoiceService.UpdateInvoiceStatus(id, "Cancelled"));
            Assert.False(InvoiceService.UpdateInvoiceStatus(int.MaxValue, "Cancelled"));

            // Shaped like InvoicesPage.LoadInvoices.
            string Query(DateTime from, DateTime to) => $@"
                SELECT i.*, COALESCE(c.Name, 'Walk-in Customer') as CustomerName
                FROM Invoices i LEFT JOIN Customers c ON i.CustomerId = c.Id
                WHERE Status Like '%Cancelled%'
                    AND IssueDate BETWEEN '{from.Date:yyyy-MM-dd}' AND '{to.Date:yyyy-MM-dd 23:59:59}'
                ORDER BY i.IssueDate DESC";

            // The upper bound is the to date at 23:59:59, so a sale from any time on the last day
            // still matches. The range from 30 days ago through today takes in the sale just made.
            var today = InvoiceService.GetAllInvoicesWithDetailsToDB(Query(DateTime.Today.AddDays(-30), DateTime.Today));
            // Single fails if the id is missing or appears twice. The LEFT JOIN supplies the
            // customer's name because this sale has a customer.
            var row = today.Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["Id"]) == id);
            Assert.Equal(CustomerService.GetCustomerById(customerId).Name, row["CustomerName"]);

            // A range that ends yesterday must return no rows. This holds because every Cancelled
            // invoice in this class's database is made today; the earlier-dated imported invoice
            // is Refunded, so the LIKE filter leaves it out.
            var earlier = InvoiceService.GetAllInvoicesWithDetailsToDB(Query(DateTime.Today.AddDays(-30), DateTime.Today.AddDays(-1)));
            Assert.Equal(0, earlier.Rows.Count);
        }

        [Fact]
        public void Services_DeactivateThenDeleteOnlyWhenNoInvoiceUsesIt()
        {
            var service = new Service { Name = Unique("Massage"), Description = "60 min", Price = 50m, IsActive = true };
            // AddService returns the new id, which is stored back on the object so UpdateService
            // can find the row.
            service.Id = ServiceService.AddService(service);
            Assert.True(service.Id > 0);

            service.Price = 55.5m;
            Assert.True(ServiceService.UpdateService(service));
            Assert.Equal(55.5m, ServiceService.GetAllServices().Single(s => s.Id == service.Id).Price);

            // DeleteService only clears IsActive; the row stays in GetAllServices.
            Assert.True(ServiceService.DeleteService(service.Id));
            Assert.False(ServiceService.GetAllServices().Single(s => s.Id == service.Id).IsActive);

            // An invoice line now names this service by serviceId, so deleting it for good must
            // fail. ThrowsAny accepts whatever exception either database raises.
            InvoiceService.CreateInvoice(null, 1m, 0m, 0m, 1m, null, NewUser(), TwoItems(service.Id));
            Assert.ThrowsAny<Exception>(() => ServiceService.DeleteInActiveService(service.Id));

            int unused = ServiceService.AddService(new Service { Name = Unique("Unused"), Price = 1m });
            // A service that no invoice uses is removed outright and drops out of the list.
            Assert.True(ServiceService.DeleteInActiveService(unused));
            Assert.DoesNotContain(ServiceService.GetAllServices(), s => s.Id == unused);
        }

        [Fact]
        public void Customers_AddReadUpdateDelete()
        {
            var customer = new Customer { Name = Unique("Lee"), Phone = "123", Email = "lee@example.com" };
            // The id from AddCustomer is kept on the object so UpdateCustomer and DeleteCustomer
            // work on this row.
            customer.Id = CustomerService.AddCustomer(customer);

            Assert.Equal("lee@example.com", CustomerService.GetCustomerById(customer.Id).Email);
            customer.Address = "1 Main St";
            Assert.True(CustomerService.UpdateCustomer(customer));
            Assert.Equal("1 Main St", CustomerService.GetAllCustomers().Single(c => c.Id == customer.Id).Address);

            Assert.True(CustomerService.DeleteCustomer(customer.Id));
            Assert.Null(CustomerService.GetCustomerById(customer.Id));
        }

        [Fact]
        public void Admin_SettingsCompanyAndUsers()
        {
            // USD comes from the default settings written when the fixture built the schema.
            // TaxRate is overwritten here and keeps the new value for later tests in this class.
            Assert.Equal("USD", DatabaseManager.GetSetting("Currency"));
            DatabaseManager.SetSetting("TaxRate", "15");
            Assert.Equal("15", DatabaseManager.GetSetting("TaxRate"));

            // This reads the company row made when the schema was built. The logo must come back
            // byte for byte.
            var company = CompanyService.GetCompany();
            company.Name = "Bright Salon";
            company.Logo = new byte[] { 1, 2, 3 };
            Assert.True(CompanyService.UpdateCompany(company));
            Assert.Equal("Bright Salon", CompanyService.GetCompany().Name);
            Assert.Equal(new byte[] { 1, 2, 3 }, CompanyService.GetCompany().Logo);

            string name = Unique("clerk");
            int id = UserService.CreateUser(name, "pw", "q", "a");
            // A new user has no permissions row, so the getter gives null.
            Assert.Null(UserService.GetUserPermissions(id));
            Assert.True(UserService.SaveUserPermissions(new UserPermissions { UserId = id, CanAccessReports = true }));
            // Saving again for the same user replaces the first save instead of failing. Flags
            // that were never set read back as false.
            Assert.True(UserService.SaveUserPermissions(new UserPermissions { UserId = id, CanAccessReports = true, CanAccessTools = true }));
            var permissions = UserService.GetUserPermissions(id);
            Assert.Equal((true, true, false), (permissions.CanAccessReports, permissions.CanAccessTools, permissions.CanAccessPOS));

            Assert.True(UserService.ResetUserPassword(id, "reset-pw"));
            Assert.NotNull(UserService.AuthenticateUser(name, "reset-pw"));

            Assert.True(UserService.DeleteUser(id));
            Assert.DoesNotContain(UserService.GetAllUsers(), u => u.Id == id);
            // Deleting the user also removes its permissions.
            Assert.Null(UserService.GetUserPermissions(id));
        }

        [Fact]
        public void UserSettings_SecurityQuestionAndPassword()
        {
            string name = Unique("self");
            int id = UserService.CreateUser(name, "pw1", "Old question?", "old");

            Assert.True(UserService.UpdateSecurityQuestion(id, "Favourite city?", "Paris"));
            Assert.Equal("Favourite city?", UserService.GetSecurityQuestion(name));
            Assert.True(UserService.VerifySecurityAnswer(name, "Paris"));

            // This one call changes the password, the question and the answer. Both the new
            // password and the new answer must then work.
            Assert.True(UserService.UpdatePasswordAndSecurity(id, "pw2", "Favourite food?", "Rice"));
            Assert.NotNull(UserService.AuthenticateUser(name, "pw2"));
            Assert.True(UserService.VerifySecurityAnswer(name, "Rice"));
        }

        [Fact]
        public void Import_KeepsNumberDateAndStatusAndLaterSalesSkipTheNumber()
        {
            // Once this is imported, the next sale would count its way to this very number.
            string number = $"INV-{InvoiceService.GetAllInvoices().Count + 2:D6}";
            // Suppose 5 invoices are already stored: the number is then INV-000007, since D6 pads
            // to six digits. The import makes the count 6, and numbering by count plus one would
            // reach 7. The issue time includes seconds, so the check below shows whether they
            // survive storage.
            var issued = new DateTime(2025, 3, 4, 5, 6, 7);

            // Customer 0 and the status Refunded are stored as given, whereas the Sale test shows
            // that CreateInvoice sets Valid by itself.
            int id = InvoiceService.CreateInvoiceWithDetails(number, issued, 0, 10m, 0m, 0m, 10m, "old", NewUser(), "Refunded", TwoItems());

            var invoice = InvoiceService.GetAllInvoices().Single(i => i.Id == id);
            Assert.Equal((number, issued, "Refunded", 0), (invoice.InvoiceNumber, invoice.IssueDate, invoice.Status, invoice.CustomerId));

            // The importer counts a failed row as skipped; it must leave no half invoice behind.
            int count = InvoiceService.GetAllInvoices().Count;
            // NewUser runs inside the lambda, so it adds a user but no invoice. Only a leftover
            // invoice row would change the count.
            Assert.ThrowsAny<Exception>(() => InvoiceService.CreateInvoiceWithDetails(number, issued, null, 1m, 0m, 0m, 1m, "", NewUser(), "Valid", TwoItems()));
            Assert.Equal(count, InvoiceService.GetAllInvoices().Count);

            int sale = InvoiceService.CreateInvoice(null, 1m, 0m, 0m, 1m, "", NewUser(), TwoItems());
            // The sale has to step past the imported number even though counting alone would land
            // on it.
            Assert.NotEqual(number, InvoiceService.GetInvoiceById(sale).InvoiceNumber);
        }
    }

    /// <summary>
    /// Each sealed class gets its own fixture through IClassFixture, so the SQLite run and the
    /// MariaDB run never share a database.
    /// </summary>
    public sealed class SqliteJobTests : JobTests, IClassFixture<SqliteDatabase>
    {
        public SqliteJobTests(SqliteDatabase database) : base(database)
        {
        }
    }

    /// <summary>
    /// These tests need the MariaDB server that the fixture connects to. If the server is not
    /// there, the fixture's constructor throws and every test in this class fails.
    /// </summary>
    public sealed class MariaDbJobTests : JobTests, IClassFixture<MariaDbDatabase>
    {
        public MariaDbJobTests(MariaDbDatabase database) : base(database)
        {
        }
    }
}
