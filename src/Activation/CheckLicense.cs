/*
 * Checks for a stored license. When none is found, it clears isActivated, shows ActivationWindow
 * modally and returns false, whatever happened in the dialog.
 */
using ServicePOS.Database;

namespace ServicePOS.Activation
{
    public static class CheckLicense
    {
        /// <summary>
        /// Starts true and is only ever set to false, by Main.
        /// </summary>
        public static bool isActivated = true;

        public static bool Main()
        {
            if (!LicenseManager.IsActivated())
            {
                isActivated = false;
                var win = new ActivationWindow();
                win.ShowDialog();
                return false;
            }                        
            return true;
        }
    }
}
