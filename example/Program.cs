// Uses the library as its callers do: the licensing tool issues a licence onto a dongle drive,
// the COM caller reads and patches it, and a drawing program converts a PDF to GPF rows.
// Usage: example <drive> <drawing.pdf> <features file> <out.gpf>
using System;
using belmeto;

if (args.Length < 4)
{
    Console.WriteLine("usage: example <drive> <drawing.pdf> <features file> <out.gpf>");
    return 1;
}
string drive = args[0], pdfFile = args[1], featuresFile = args[2], gpfFile = args[3];

// 1. the licensing tool
dongle licenseTool = new dongle();
licenseTool.createEmptyLicense(drive);
dongle.dongleRecord licenseRecord = new dongle.dongleRecord();
licenseRecord.setlicenseNumber("0042");
licenseRecord.setUserName("Example User");
licenseRecord.setExpiry(2027, 12, 31);
licenseRecord.setLoginAfterExpire(5);
licenseRecord.setModuleDesign(true);
licenseRecord.setModuleDTM(true);
licenseTool.writeDataToLicense(licenseRecord.ToString(), licenseRecord.licenseNumber);

// 2. the COM caller
interopDongle com = new interopDongle();
if (!com.sliirdX(out string data))
{
    Console.WriteLine("no licence found");
    return 1;
}
dongle.dongleRecord read = new dongle.dongleRecord();
read.importDongleString(data);
Console.WriteLine("licence " + read.licenseNumber + ", user " + read.userName.TrimEnd('\0') + ", expiry " + read.expiryDate);

string newExpiry = "20281231";
com.sliiwrX("", 71, 8, ref newExpiry);
com.sliirdX(out data);
read.importDongleString(data);
Console.WriteLine("expiry after patch " + read.expiryDate);

// 3. the drawing program
pdf converter = new pdf();
if (!converter.loadPDF(pdfFile))
{
    Console.WriteLine("cannot load " + pdfFile);
    return 1;
}
Console.Write(converter.getPDFInformation());
converter.loadFeatures(featuresFile);
Console.Write(converter.convertStreamListToGPF(0, 0, true));
converter.combineLayersToGPF(pdfFile, gpfFile, featuresFile, "BRK");
Console.WriteLine("written " + gpfFile);
return 0;
