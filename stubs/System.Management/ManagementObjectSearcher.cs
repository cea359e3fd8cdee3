// Stand-in for Windows Management Instrumentation (System.Management), which does not exist off
// Windows. It holds only what belmeto's getDriveSerialNumber calls and answers its two queries
// from this machine's drives (System.IO.DriveInfo): each Fixed or Removable drive stands for disk
// number i. On Windows the project references the real System.Management package instead.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string query;

        public ManagementObjectSearcher(string query)
        {
            this.query = query;
        }

        public IEnumerable Get()
        {
            List<DriveInfo> drives = DriveInfo.GetDrives()
                .Where(d => d.DriveType == DriveType.Fixed || d.DriveType == DriveType.Removable).ToList();
            List<ManagementObject> results = new List<ManagementObject>();
            for (int i = 0; i < drives.Count; i++)
            {
                ManagementObject result = new ManagementObject();
                if (query.EndsWith("Win32_LogicalDiskToPartition"))
                {
                    result.properties["Antecedent"] = "Win32_DiskPartition.DeviceID=\"Disk #" + i + ", Partition #0\"";
                    result.properties["Dependent"] = "Win32_LogicalDisk.DeviceID=\"" + drives[i].Name + "\"";
                }
                else if (query.EndsWith("Win32_DiskDrive"))
                {
                    result.properties["Name"] = @"\\.\PHYSICALDRIVE" + i;
                    result.properties["PNPDeviceID"] = @"STORAGE\DISK\" + drives[i].DriveFormat;
                    result.properties["Signature"] = drives[i].TotalSize;
                }
                else
                {
                    continue;
                }
                results.Add(result);
            }
            return results;
        }
    }

    public class ManagementObject
    {
        internal readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
        }
    }
}
