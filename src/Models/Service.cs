/*
 * A service on sale; IsActive is stored as 1 or 0, and DeleteService only clears it.
 */
namespace ServicePOS.Models
{
    public class Service
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public decimal Price { get; set; }
        public bool IsActive { get; set; }
    }
}
