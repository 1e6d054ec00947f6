/*
 * Builds a machine identifier by joining the machine name, processor count and OS version string,
 * hashing the UTF-8 bytes with SHA-256 and Base64-encoding the 32-byte digest.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ServicePOS.Activation;

public static class MachineFingerprint
{
    public static string GetFingerprint()
    {
        string machine =
            Environment.MachineName +
            Environment.ProcessorCount +
            Environment.OSVersion.VersionString;

        using var sha = SHA256.Create();

        var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(machine));

        return Convert.ToBase64String(hash);
    }
}
