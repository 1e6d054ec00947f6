using ServicePOS.Models;

namespace ServicePOS
{
    /// <summary>
    /// The signed-in user and what that user may open, from login until Log Off.
    /// </summary>
    public static class SessionManager
    {
        public static User CurrentUser { get; set; }

        public static UserPermissions CurrentPermissions { get; set; }

        public static void ClearSession()
        {
            CurrentUser = null;
            CurrentPermissions = null;
        }
    }
}
