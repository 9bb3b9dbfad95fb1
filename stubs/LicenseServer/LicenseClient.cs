// Stand-in for the client of the licence server, which cannot be had here. The program is never
// activated by it: every activation, online (key) or offline (licence file), is refused with a reason.
using System;
using System.IO;

namespace LicenseServer;

public class LicenseClient
{
    public const string Unreachable = "The licence server cannot be reached from this machine, so the product could not be activated.";

    public LicenseClient(byte[] initChunk)
    {
        if (initChunk == null || initChunk.Length == 0)
            throw new ArgumentException("The licence client needs its init chunk.", nameof(initChunk));
    }

    public bool IsActivated => false;

    public bool IsPersonalLicense => false;

    public string ActivateOnline(string key) =>
        string.IsNullOrWhiteSpace(key) ? "Please enter a licence key." : Unreachable;

    public string ActivateOffline(string licenseFilePath) =>
        File.Exists(licenseFilePath) ? "The licence file could not be verified with the licence server. " + Unreachable : "The licence file was not found.";
}
