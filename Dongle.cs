using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Management;

using System.Runtime.InteropServices;

namespace belmeto
{
    [ProgId("belmeto.interopDongle")]
    [ClassInterface(ClassInterfaceType.None)] //very important setting to avoid unwanted .net methods default to be  automatically in the COM interface
    [ComVisible(true)]
    public class interopDongle : _interopDongle
    {
        private dongle dongleObject = new dongle();


        public bool tester(ref string SlData)
        {
            return true;
        }

        public bool sliirdX(out string SlData)
        {
            SlData = dongleObject.readDataFromLicense();
            if (SlData.Length < 1) { return false; }
            if (SlData.Contains("Error In Decrypt")) { return false; }

            return true;
        }

        public bool sliiwrX(string password, int address, int newlength, ref string newString)
        {
            dongle.dongleRecord record = new dongle.dongleRecord();
            string strData;
            char[]charData;
            char[] newData;
            string stringData;

            strData = dongleObject.readDataFromLicense();
            if (strData.Length < 1) { return false; }
            if (strData.Contains("Error In Decrypt")) { return false; }

            charData = strData.ToCharArray();
            newData = newString.ToCharArray();

            for (int i = 0; i < newlength; i++)
            {
                int addressPos = address + i;
                charData[addressPos] = newData[i];
            }

            stringData = "";
            for (int i = 0; i < charData.Length; i++)
            {
                stringData += charData[i].ToString();
            }

            record.importDongleString(stringData);

            dongleObject.writeDataToLicenseNoLog(record.ToString());
            return true;
        }

    }



    public class dongle
    {

        public string licensePath = "";
        public bool hasLicenseFile;
        private string driveSerialNumber = "";



        public static List<string> getDriveList()
        {
            List<string> physicalDrives = new List<string>();
            var drives = DriveInfo.GetDrives();
            foreach (DriveInfo d in drives)
            {
                if ((d.DriveType == DriveType.Fixed) || (d.DriveType == DriveType.Removable))
                {
                    physicalDrives.Add(d.Name);
                }
            }

            return physicalDrives;

        }


        public void createEmptyLicense(string drive)
        {


            if (File.Exists(drive + "BELMETO"))
            {
                File.WriteAllText(drive + "BELMETO\\dtx.lic", "");
            } else
            {
                Directory.CreateDirectory(drive + "BELMETO");
                File.WriteAllText(drive + "BELMETO\\dtx.lic", "");
            }



        }
        public string checkLicensePath(string checkPath = "BELMETO\\dtx.lic")
        {
            string driveletter = "";
            driveSerialNumber = "";
            hasLicenseFile = false;
            var drives = DriveInfo.GetDrives();
            foreach (DriveInfo d in drives)
            {
                if (File.Exists(d.Name + checkPath))
                {
                    driveletter = d.Name;
                    licensePath = d.Name + checkPath;
                    hasLicenseFile = true;
                    driveSerialNumber = getDriveSerialNumber(d.Name);
                }
            }

            return driveletter;
        }

        public string encryptString(string inputstring, string specialKey)
        {
            return EncryptStringAES(inputstring, specialKey);
        }

        public string decryptString(string inputstring, string specialKey)
        {
            return DecryptStringAES(inputstring, specialKey);
        }

        private static byte[] randomPadding = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER_0000");

        public string getDriveSerialNumber(string newDriveLetter)
        {

            string driveletter = newDriveLetter.Replace("\\", "");
            string seriuslyFuckMeSerial = "";

            var drives = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDiskToPartition").Get().Cast<ManagementObject>();
            var bla = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive").Get().Cast<ManagementObject>();

            string fukherounwhy = "";
            try
            {
                ManagementObject first = drives.Where(p => p["Dependent"].ToString().Contains(driveletter)).FirstOrDefault();

                string key = first["Antecedent"].ToString().Split('#')[1].Split(',')[0];

                ManagementObject onemore = bla.Where(p => p["Name"].ToString() == @"\\.\PHYSICALDRIVE" + key).FirstOrDefault();
                fukherounwhy = onemore["PNPDeviceID"].ToString().Split('\\').Last();
                seriuslyFuckMeSerial = onemore["Signature"].ToString();
            } catch
            {

            }

            return fukherounwhy + seriuslyFuckMeSerial;

        }

        public void writeDataToLicense(string inputData,string licenseNumber, string driveSerialKey, bool remoteKey = false)
        {
            checkLicensePath("BELMETO\\dtx.lic");

            if (hasLicenseFile)
            {
                string encData = EncryptStringAES(inputData, driveSerialKey);
                if (!remoteKey)
                {
                    File.WriteAllText(licensePath, encData);
                }

                if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + "licenseFiles"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "licenseFiles");
                }

                if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + "licenseFiles\\" + licenseNumber))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "licenseFiles\\" + licenseNumber);
                }


                //write to licensing server log
                File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "licenseFiles\\" + licenseNumber + "\\dtx.lic", inputData);

            }


        }

        public void writeDataToLicenseNoLog(string inputData)
        {
            checkLicensePath("BELMETO\\dtx.lic");

            if (hasLicenseFile)
            {
                // only want to change the serial file- no other changes
                string encData = EncryptStringAES(inputData, driveSerialNumber);
                File.WriteAllText(licensePath, encData);

            }


        }



        public void writeDataToLicense(string inputData, string licenseNumber)
        {
            checkLicensePath("BELMETO\\dtx.lic");

            if (hasLicenseFile)
            {
                string encData = EncryptStringAES(inputData, driveSerialNumber);
                File.WriteAllText(licensePath, encData);

                if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + "licenseFiles"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "licenseFiles");
                }

                if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + "licenseFiles\\" + licenseNumber))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "licenseFiles\\" + licenseNumber);
                }


                //write to licensing server log
                File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "licenseFiles\\" + licenseNumber + "\\dtx.lic", inputData);

            }


        }

        public string readDataFromLicense()
        {

            string returnvalue = "";
            checkLicensePath("BELMETO\\dtx.lic");

            if (hasLicenseFile)
            {
                string fileContent = File.ReadAllText(licensePath);
                try
                {
                    returnvalue = DecryptStringAES(fileContent, driveSerialNumber);
                }
                catch
                {
                    returnvalue = "";
                }

            }
            return returnvalue;
        }


        private static string EncryptStringAES(string plainText, string sharedSecret)
        {
            if (string.IsNullOrEmpty(plainText))
                throw new ArgumentNullException("plainText");
            if (string.IsNullOrEmpty(sharedSecret))
                throw new ArgumentNullException("sharedSecret");

            string outStr = null;                       // Encrypted string to return
            RijndaelManaged aesAlg = null;              // RijndaelManaged object used to encrypt the data.

            try
            {
                // generate the key from the shared secret and the salt
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, randomPadding);

                // Create a RijndaelManaged object
                aesAlg = new RijndaelManaged();
                aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);

                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for encryption.
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    // prepend the IV
                    msEncrypt.Write(BitConverter.GetBytes(aesAlg.IV.Length), 0, sizeof(int));
                    msEncrypt.Write(aesAlg.IV, 0, aesAlg.IV.Length);
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                    }
                    outStr = Convert.ToBase64String(msEncrypt.ToArray());
                }
            }
            catch
            {

            }
            finally
            {
                // Clear the RijndaelManaged object.
                if (aesAlg != null)
                    aesAlg.Clear();
            }

            // Return the encrypted bytes from the memory stream.
            return outStr;
        }

        private static string DecryptStringAES(string cipherText, string sharedSecret)
        {

            bool haserror = false;
            string returnvalue = "";

            if (string.IsNullOrEmpty(cipherText))
                throw new ArgumentNullException("cipherText");
            if (string.IsNullOrEmpty(sharedSecret))
                throw new ArgumentNullException("sharedSecret");

            // Declare the AesManaged object
            // used to decrypt the data.
            AesManaged aesAlg = null;

            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            try
            {
                // generate the key from the shared secret and the salt
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, randomPadding);

                // Create the streams used for decryption.                
                using (MemoryStream msDecrypt = new MemoryStream(Convert.FromBase64String(cipherText)))
                {
                    // Create an AesManaged object
                    // with the specified key and IV.
                    aesAlg = new AesManaged();

                    aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                    // Get the initialization vector from the encrypted stream
                    aesAlg.IV = ReadByteArray(msDecrypt);
                    // Create a decrytor to perform the stream transform.
                    ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        try
                        {
                            using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                            {

                                // Read the decrypted bytes from the decrypting stream
                                // and place them in a string.
                                plaintext = srDecrypt.ReadToEnd();
                            }
                        }
                        catch (Exception)
                        {
                            haserror = true;
                        }
                        
                    }
                }
            }
            finally
            {
                // Clear the AesManaged object.
                if (aesAlg != null)
                    aesAlg.Clear();
            }

            if (haserror)
            {
                returnvalue = "Error In Decrypt";
            }
            else
            {
                returnvalue = plaintext;
            }

            return returnvalue;
        }

        private static byte[] ReadByteArray(Stream s)
        {
            byte[] rawLength = new byte[sizeof(int)];
            if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length)
            {
                throw new SystemException("Stream did not contain properly formatted byte array");
            }

            byte[] buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
            if (s.Read(buffer, 0, buffer.Length) != buffer.Length)
            {
                throw new SystemException("Did not read byte array properly");
            }

            return buffer;
        }

        public static string ByteArrayToString(byte[] bytes)
        {
            StringBuilder builder = new StringBuilder();
            foreach (byte b in bytes)
            {
                builder.Append(Convert.ToChar(b).ToString());
            }
            return builder.ToString();
        }

        public static byte[] StringToByteArray(String inputString)
        {
            return Encoding.ASCII.GetBytes(inputString);
        }

        public static string ByteArrayToHexString(byte[] ba)
        {
            return BitConverter.ToString(ba).Replace("-", "");
        }


        public class dongleRecord
        {
            private string nullChar = "";

            // preset these ones
            public string header { get; set; } // 5 max header
            public string licenseNumber { get; set; }  // 4 max license number
            public string showUserName { get; set; }  // 1 max username visble to users
            public string userName { get; set; }  // 40 max username
            public string sanityCheck { get; set; }  // 10 max sanity check

            public string modules { get; set; }  // 10 max list of modules licensed
            public string loginsAfterExpire { get; set; }  // 1 max - number of logins allowed after expiry
            public string expiryDate { get; set; }  // 8 max date in yyyymmdd format

            public string subHeader { get; set; }  // 2, possible module limit
            public string modulesext { get; set; }  // 20 max list of modules licensed

            public string footer { get; set; }


            public void importDongleString(string inputData)
            {
                int currentPosition = 0; // increment this

                header = inputData.Substring(currentPosition, 5);
                currentPosition = currentPosition + 5;

                licenseNumber = inputData.Substring(currentPosition, 4);
                currentPosition = currentPosition + 4;

                showUserName = inputData.Substring(currentPosition, 1);
                currentPosition = currentPosition + 1;

                userName = inputData.Substring(currentPosition, 40);
                currentPosition = currentPosition + 40;

                sanityCheck = inputData.Substring(currentPosition, 10);
                currentPosition = currentPosition + 10;

                modules = inputData.Substring(currentPosition, 10);
                currentPosition = currentPosition + 10;

                loginsAfterExpire = inputData.Substring(currentPosition, 1);
                currentPosition = currentPosition + 1;

                expiryDate = inputData.Substring(currentPosition, 8);
                currentPosition = currentPosition + 8;

                currentPosition = currentPosition + 2; // skip the subheader

                modulesext = inputData.Substring(currentPosition, 20);

            }

            public dongleRecord()
            {
                nullChar = Convert.ToChar(0).ToString();

                header = nullChar + nullChar + nullChar + nullChar + nullChar;
                subHeader = nullChar + nullChar;
                showUserName = "Y";

                sanityCheck = "0123456789";



                footer = "";
                for (int i = 0; i < 239; i++)
                {
                    footer = footer + nullChar;
                }
                footer = footer + "X";




                modules = "";
                modulesext = "";
                loginsAfterExpire = "@";



                for (int i = 0; i < 8; i++)
                {
                    expiryDate = expiryDate + "\0";
                }




                for (int i = 0; i < 10; i++)
                {
                    modules = modules + "\0";
                }

                for (int i = 0; i < 20; i++)
                {
                    modulesext = modulesext + "\0";
                }


                for (int i = 0; i < 140; i++)
                {
                    footer = footer + "\0";
                }
            }

            public void setExpiry(int year, int month, int day)
            {

                string newMonth = month.ToString();
                string newDay = day.ToString();

                if (newMonth.Length < 2) {
                    newMonth = "0" + newMonth;            
                }
                if (newDay.Length < 2)
                {
                    newDay = "0" + newDay;
                }


                expiryDate = year.ToString() + newMonth + newDay;
            }


            public void setLoginAfterExpire(int loginNumber)
            {
                loginsAfterExpire = Convert.ToChar(loginNumber > 254 ? 254 : loginNumber).ToString(); // take 254 as max on the char
            }

            public string charArrayToString(char[] cArray)
            {
                var sb = new StringBuilder();
                foreach (char c in cArray)
                {
                    sb.Append(c);
                }
                return sb.ToString();
            }



            public void setModuleDesign(bool flag)
            {
                char[] cModuleArray = modules.ToCharArray();

                if (flag)
                {
                    cModuleArray[0] = '?';
                }
                else
                {
                    cModuleArray[0] = '\0';
                }

                modules = charArrayToString(cModuleArray);
            }

            public void setModuleRoadworks(bool flag)
            {
                char[] cModuleArray = modules.ToCharArray();

                if (flag)
                {
                    cModuleArray[1] = '?';
                }
                else
                {
                    cModuleArray[1] = '\0';
                }

                modules = charArrayToString(cModuleArray);
            }


            public void setModuleCrossSection(bool flag)
            {
                char[] cModuleArray = modules.ToCharArray();

                if (flag)
                {
                    cModuleArray[2] = '?';
                }
                else
                {
                    cModuleArray[2] = '\0';
                }

                modules = charArrayToString(cModuleArray);
            }
            public void setModuleVolume(bool flag)
            {
                char[] cModuleArray = modules.ToCharArray();

                if (flag)
                {
                    cModuleArray[3] = '?';
                }
                else
                {
                    cModuleArray[3] = '\0';
                }

                modules = charArrayToString(cModuleArray);
            }
            public void setModuleDTM(bool flag)
            {
                char[] cModuleArray = modules.ToCharArray();

                if (flag)
                {
                    cModuleArray[4] = '?';
                }
                else
                {
                    cModuleArray[4] = '\0';
                }

                modules = charArrayToString(cModuleArray);
            }
            public void setModuleDrainage(bool flag)
            {
                char[] cModuleArray = modules.ToCharArray();

                if (flag)
                {
                    cModuleArray[5] = '?';
                }
                else
                {
                    cModuleArray[5] = '\0';
                }

                modules = charArrayToString(cModuleArray);
            }
            public void setModuleTunnels(bool flag)
            {
                char[] cModuleArray = modules.ToCharArray();

                if (flag)
                {
                    cModuleArray[6] = '?';
                }
                else
                {
                    cModuleArray[6] = '\0';
                }

                modules = charArrayToString(cModuleArray);
            }
            public void setModuleMonitoring(bool flag)
            {
                char[] cModuleArray = modules.ToCharArray();

                if (flag)
                {
                    cModuleArray[7] = '?';
                }
                else
                {
                    cModuleArray[7] = '\0';
                }

                modules = charArrayToString(cModuleArray);
            }
            public void setModuleSetout(bool flag)
            {
                char[] cModuleArray = modules.ToCharArray();

                if (flag)
                {
                    cModuleArray[8] = '?';
                }
                else
                {
                    cModuleArray[8] = '\0';
                }

                modules = charArrayToString(cModuleArray);
            }

            public void setModuleMossExtractor(bool flag)
            {
                char[] cModuleArray = modules.ToCharArray();

                if (flag)
                {
                    cModuleArray[9] = '?';
                }
                else
                {
                    cModuleArray[9] = '\0';
                }

                modules = charArrayToString(cModuleArray);
            }

            public void setModule3DRender(bool flag)
            {
                char[] cModuleArray = modulesext.ToCharArray();

                if (flag)
                {
                    cModuleArray[0] = '?';
                }
                else
                {
                    cModuleArray[0] = '\0';
                }

                modulesext = charArrayToString(cModuleArray);
            }

            public void setModuleEngCalc(bool flag)
            {
                char[] cModuleArray = modulesext.ToCharArray();

                if (flag)
                {
                    cModuleArray[1] = '?';
                }
                else
                {
                    cModuleArray[1] = '\0';
                }

                modulesext = charArrayToString(cModuleArray);
            }

            public void setModuleLevelBook(bool flag)
            {
                char[] cModuleArray = modulesext.ToCharArray();

                if (flag)
                {
                    cModuleArray[2] = '?';
                }
                else
                {
                    cModuleArray[2] = '\0';
                }

                modulesext = charArrayToString(cModuleArray);
            }

            public void setlicenseNumber(string newNumber)
            {
                licenseNumber = newNumber;

            }

            public void setUserName(string newUserName)
            {
                userName = newUserName;

                int extras = 40 - userName.Length;
                for (int i = 0; i < extras; i++)
                {
                    userName = userName + "\0";
                }
            }


            public override string ToString()
            {
                return ByteArrayToString(StringToByteArray(header + licenseNumber + showUserName + userName + sanityCheck + modules + loginsAfterExpire + expiryDate + subHeader + modulesext + footer));
            }

            private string stringBuffer = "";

            public string ToStringHex()
            {

                byte[] ByteArray = StringToByteArray(header + licenseNumber + showUserName + userName + sanityCheck + modules + loginsAfterExpire + expiryDate + subHeader + modulesext + footer);
                stringBuffer = ByteArrayToHexString(ByteArray);
                return stringBuffer;

            }



        }



    }



}
