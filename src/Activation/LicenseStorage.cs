/*
 * Keeps the activation token as plain text in license.dat under the user's roaming application
 * data folder and reads it back.
 */
using System;
using System.IO;

namespace ServicePOS.Activation;

public static class LicenseStorage
{
    private static string folder = Path.Combine(
           Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
           "ServicePOS"
       );

    private static string file = Path.Combine(folder, "license.dat");


    public static void SaveToken(string token)
    {
        // The folder is created first so the first save does not fail, and any existing file is
        // overwritten.
        Directory.CreateDirectory(folder);
        File.WriteAllText(file, token);
    }

    public static string GetToken()
    {
        if (!File.Exists(file))
            return null;

        return File.ReadAllText(file);
    }

    /// <summary>
    /// Only checks that the file is there, so an empty file still counts.
    /// </summary>
    public static bool LicenseExists()
    {
        return File.Exists(file);
    }
}
