/*
 * A user account record with no behaviour; nothing in this class hashes the password or checks the
 * security answer, which are plain strings here.
 */
using System;

namespace ServicePOS.Models
{
    public class User
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string PasswordHash { get; set; }
        public string SecurityQuestion { get; set; }
        public string SecurityAnswer { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreatedDate { get; set; }
        public string Role { get; set; }
    }
}
