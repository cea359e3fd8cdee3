using System;
using System.IO;
using belmeto;
using Xunit;

// The dongle here is the root drive "/": the licence is the file "/BELMETO\dtx.lic".
public class DongleTests : IDisposable
{
    /// <summary>
    /// createEmptyLicense("/") puts the licence here, so the tests read and overwrite this file
    /// directly.
    /// </summary>
    private const string licenseFile = "/BELMETO\\dtx.lic";
    /// <summary>
    /// Each write keeps a plain-text copy in licenseFiles\&lt;number&gt;\dtx.lic beside the test
    /// binaries.
    /// </summary>
    private static readonly string logFolder = AppDomain.CurrentDomain.BaseDirectory + "licenseFiles\\";

    private static dongle.dongleRecord filledRecord(string licenseNumber)
    {
        dongle.dongleRecord record = new dongle.dongleRecord();
        record.setlicenseNumber(licenseNumber);
        record.setUserName("Test User");
        record.setExpiry(2027, 3, 9);
        record.setLoginAfterExpire(3);
        record.setModuleDTM(true);
        record.setModuleEngCalc(true);
        return record;
    }

    private static string issue(string licenseNumber)
    {
        dongle licenseTool = new dongle();
        licenseTool.createEmptyLicense("/");
        string data = filledRecord(licenseNumber).ToString();
        licenseTool.writeDataToLicense(data, licenseNumber);
        return data;
    }

    /// <summary>
    /// xUnit calls this after every test, so no test sees another's licence or log folders. Every
    /// write in these tests uses number 0042 or 0044, so only those two log folders are removed.
    /// </summary>
    public void Dispose()
    {
        File.Delete(licenseFile);
        foreach (string licenseNumber in new[] { "0042", "0044" })
        {
            if (Directory.Exists(logFolder + licenseNumber))
            {
                Directory.Delete(logFolder + licenseNumber, true);
            }
        }
    }

    [Fact]
    public void IssuedLicenseIsEncryptedLoggedAndReadByComCaller()
    {
        string data = issue("0042");

        Assert.Equal(481, data.Length);
        // The licence file holds the encrypted text, while the log copy holds it unencrypted.
        Assert.NotEqual(data, File.ReadAllText(licenseFile));
        Assert.Equal(data, File.ReadAllText(logFolder + "0042\\dtx.lic"));
        Assert.True(new interopDongle().sliirdX(out string read));
        Assert.Equal(data, read);
    }

    [Fact]
    public void ComReadFailsOnEmptyOrUndecodableLicense()
    {
        new dongle().createEmptyLicense("/");
        // A freshly created empty licence does not read as a valid one.
        Assert.False(new interopDongle().sliirdX(out _));

        File.WriteAllText(licenseFile, "not a licence!");
        Assert.False(new interopDongle().sliirdX(out _));
    }

    [Fact]
    public void ComPatchRewritesOnlyTheGivenCharacters()
    {
        string data = issue("0042");
        string newNumber = "0043";

        // Writes the 4 characters at offset 5, which is the licence number field, and leaves the
        // rest of the record as it was.
        Assert.True(new interopDongle().sliiwrX("", 5, 4, ref newNumber));

        Assert.True(new interopDongle().sliirdX(out string read));
        dongle.dongleRecord record = new dongle.dongleRecord();
        record.importDongleString(read);
        Assert.Equal("0043", record.licenseNumber);
        Assert.Equal(data.Substring(0, 5) + "0043" + data.Substring(9), read);
    }

    [Fact]
    public void LicenseForRemoteDongleUsesGivenKeyAndOnlyLogsWhenRemote()
    {
        issue("0042");
        dongle licenseTool = new dongle();
        string data = filledRecord("0044").ToString();

        // With an explicit key the licence is encrypted with that key, and only the same key
        // decrypts it.
        licenseTool.writeDataToLicense(data, "0044", "remote serial");
        Assert.Equal(data, licenseTool.decryptString(File.ReadAllText(licenseFile), "remote serial"));

        string before = File.ReadAllText(licenseFile);
        string remoteData = filledRecord("0045").ToString();
        // With the last argument true, the licence file is left unchanged and only the log copy is
        // written.
        licenseTool.writeDataToLicense(remoteData, "0044", "remote serial", true);
        Assert.Equal(before, File.ReadAllText(licenseFile));
        Assert.Equal(remoteData, File.ReadAllText(logFolder + "0044\\dtx.lic"));
    }

    [Fact]
    public void RecordLayoutKeepsFieldsAtTheirOffsets()
    {
        dongle.dongleRecord record = filledRecord("0042");
        // A value of 300 is stored as the single character 254.
        record.setLoginAfterExpire(300);
        string data = record.ToString();

        Assert.Equal(481, data.Length);
        // Layout: offsets 0-4 are NUL padding, 5-8 the number, 9 'Y', 10-49 the NUL-padded user
        // name, 71-78 the expiry as yyyyMMdd.
        Assert.Equal("\0\0\0\0\00042Y", data.Substring(0, 10));
        Assert.Equal("Test User", data.Substring(10, 40).TrimEnd('\0'));
        Assert.Equal("0123456789", data.Substring(50, 10));
        Assert.Equal("\0\0\0\0?\0\0\0\0\0", data.Substring(60, 10));
        Assert.Equal(((char)254).ToString(), record.loginsAfterExpire);
        Assert.Equal("20270309", data.Substring(71, 8));
        Assert.Equal('?', data[82]);
        // Each character becomes two hex digits, so '0' gives 30 and 'Y' gives 59.
        Assert.StartsWith("00000000003030343259", record.ToStringHex());

        dongle.dongleRecord read = new dongle.dongleRecord();
        read.importDongleString(data);
        Assert.Equal("0042", read.licenseNumber);
        Assert.Equal(record.userName, read.userName);
        Assert.Equal(record.modules, read.modules);
        Assert.Equal("20270309", read.expiryDate);
        Assert.Equal(record.modulesext, read.modulesext);
    }

    [Fact]
    public void EncryptedStringDecryptsWithItsKey()
    {
        dongle d = new dongle();
        string encrypted = d.encryptString("licence text", "key");

        Assert.NotEqual("licence text", encrypted);
        Assert.Equal("licence text", d.decryptString(encrypted, "key"));
        // Empty plain text throws instead of producing an empty cipher.
        Assert.Throws<ArgumentNullException>(() => d.encryptString("", "key"));
    }

    [Fact]
    public void DriveListHoldsTheRootDrive()
    {
        Assert.Contains("/", dongle.getDriveList());
    }
}
