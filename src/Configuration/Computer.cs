/*
 * Gathers a hardware and software profile of the local Windows machine into public string fields
 * and turns it into JSON. The constructor assigns every field except the VC runtime pair and the
 * two timestamps by calling the getters in turn. Most getters go through getInfo, which reads one
 * property from a WMI class; screen size comes from Windows Forms, disk size from DriveInfo, and
 * the DirectX and .NET versions from the registry. Failures are logged through ErrorLog and leave
 * a placeholder or the field's previous value rather than throwing. getJsonData serializes the
 * filled object with the data-contract JSON serializer.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows.Forms;

namespace seldanix.Configuration
{
    /// <summary>
    /// The class is marked Serializable and has no data-contract attributes, so getJsonData's
    /// serializer writes its fields and each field name below becomes a JSON key.
    /// </summary>
    [Serializable()]
    class Computer
    {

        public String machine_id = "";
        public String os = "";
        public String cpu = " ";
        public String ram = "";
        public String hdd = "";
        public String graphics_card = "";
        public String screen_w = "";
        public String screen_h = "";
        public String mac_address = "";
        public String dx_ver_major = "";
        public String dx_ver_minor = "";
        public String dx_ver_tiny = "";
        public String dot_net_ver_major = "";
        public String dot_net_ver_minor = "";
        public String dot_net_ver_tiny = "";
        public String vc_rt_ver_major = "111";
        public String vc_rt_ver_minor = "111";
        /// <summary>
        /// The constructor never touches these two timestamps or the two VC runtime fields, so they
        /// keep their initial values.
        /// </summary>
        public String created_at = "";
        public String updated_at = "";
        /// <summary>
        /// Each getter writes only its own field or fields, so the order of these calls does not
        /// change the result.
        /// </summary>
        public Computer()
        {
            machine_id = getMachine_id();
            cpu = getCpuInfo();
            ram = getTotalPhysicalMemory();
            os = getOsInfo();
            graphics_card = getGraphics_card();
            hdd = getDiskSize();
            mac_address = getMacAddress();
            screen_w = getScreenWidth();
            screen_h = getScreenHeight();
            setDxVer();

            setDotVer();
        }


        /// <summary>
        /// Returns the serial number of the first baseboard instance that has one. If no instance
        /// has one, or the query throws, it returns an empty string, not getInfo's placeholder.
        /// </summary>
        public static string getMachine_id()
        {
            try
            {

                ManagementObjectSearcher objMOS = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
                ManagementObjectCollection objMoc = objMOS.Get();

                foreach (ManagementObject mo in objMoc)
                {
                    if (mo["SerialNumber"] != null)
                    {
                        return mo["SerialNumber"].ToString();
                    }
                }

            }
            catch (Exception e)
            {
                ErrorLog.WriteErrorLog(e);
            }
            return string.Empty;

        }

        private string getCpuInfo()
        {
            return getInfo("Win32_Processor", "Name");
        }

        private string getTotalPhysicalMemory()
        {
            string phicicalMemory = getInfo("Win32_ComputerSystem", "TotalPhysicalMemory");
            ulong memory;
            // A failed query gives getInfo's placeholder, which is passed on as it is.
            if (!UInt64.TryParse(phicicalMemory, out memory))
            {
                return phicicalMemory;
            }
            // Converts bytes to mebibytes by integer division; for example, 8589934592 / 1024 /
            // 1024 = 8192.
            return ((memory / 1024 / 1024)).ToString();
        }

        private string getOsInfo()
        {
            return getInfo("Win32_OperatingSystem", "Caption");
        }

        private string getScreenWidth()
        {
            // The working area excludes the taskbar and docked toolbars, so it can be smaller than
            // the screen's full resolution.
            return Screen.PrimaryScreen.WorkingArea.Width.ToString();
        }

        private string getScreenHeight()
        {
            return Screen.PrimaryScreen.WorkingArea.Height.ToString();
        }

        private string getGraphics_card()
        {
            return getInfo("Win32_VideoController", "Caption");
        }

        /// <summary>
        /// Adds up the total size of every drive that reports ready, which includes any ready
        /// removable or network drive, and returns the sum in MiB by integer division. Drives that
        /// are not ready, such as an empty optical drive, are skipped.
        /// </summary>
        private string getDiskSize()
        {
            long diskSize = 0;
            DriveInfo[] drives = DriveInfo.GetDrives();

            foreach (DriveInfo drive in drives)
            {
                if (drive.IsReady)
                {
                    diskSize += drive.TotalSize;
                }
            }
            return (diskSize / 1024 / 1024).ToString();
        }

        public static string getCpuId()
        {
            return getInfo("Win32_Processor", "ProcessorId");
        }

        public static string getHddSN()
        {
            return getInfo("Win32_DiskDrive", "SerialNumber");
        }

        /// <summary>
        /// Picks the adapter with the highest reported speed whose physical address is at least 12
        /// hex characters, so adapters with empty or short addresses are ignored. On a tie the
        /// first adapter seen wins, because the test is strictly greater. Returns an empty string
        /// when no adapter qualifies, and the placeholder only when enumeration throws.
        /// </summary>
        public static string getMacAddress()
        {

            try
            {
                //获取网卡硬件地址 
                string macAddress = string.Empty;
                long speed = -1;
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    string tempMac = adapter.GetPhysicalAddress().ToString();

                    if (adapter.Speed > speed && !String.IsNullOrEmpty(tempMac) && (tempMac.Length >= 12))
                    {
                        speed = adapter.Speed;
                        macAddress = tempMac;
                    }
                }

                return macAddress;
            }
            catch (Exception e)
            {
                ErrorLog.WriteErrorLog(e);
                return "unknowMacAddress";
            }
        }

        /// <summary>
        /// Reads one property from every instance of the named WMI class and keeps the value from
        /// the last instance, so with two video controllers only the second caption is returned.
        /// Returns an empty string when the class has no instances. Returns the placeholder when
        /// the query throws or a property value is null, because ToString on null throws.
        /// </summary>
        private static string getInfo(string key, string Properties)
        {
            try
            {

                string info = "";
                ManagementClass mc = new ManagementClass(key);
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    info = mo.Properties[Properties].Value.ToString();
                }
                moc = null;
                mc = null;
                return info;

            }
            catch (Exception e)
            {
                ErrorLog.WriteErrorLog(e);
                return "unknowInfo";
            }
        }

        /// <summary>
        /// Returns the Name of the logical disk with the most free space, counting only disks that
        /// report a Size, or an empty string if none qualifies; on a tie the first disk wins.
        /// Nothing here catches, so connection or conversion errors reach the caller.
        /// </summary>
        public static string GetMaxDisk()
        {
            ConnectionOptions oConn = new ConnectionOptions();
            ManagementScope oMs = new ManagementScope(@"\\localhost\root\cimv2", oConn);
            oMs.Connect();

            ObjectQuery oQuery = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");

            SelectQuery driveQuery = new SelectQuery("Select * from Win32_LogicalDisk");

            ManagementObjectSearcher oSearcher1 = new ManagementObjectSearcher(oMs, oQuery);
            ManagementObjectCollection oReturnCollection1 = oSearcher1.Get();
            ManagementObjectSearcher oDrivesSearcher = new ManagementObjectSearcher(oMs, driveQuery);

            ManagementObjectCollection oReturnDrives = oDrivesSearcher.Get();
            StringWriter stringAppender = new StringWriter();

            ulong maxFreeSpace = 0;
            string maxDrive = "";
            foreach (ManagementObject mo in oReturnDrives)
            {
                if (mo["Size"] != null && (Convert.ToUInt64(mo["FreeSpace"].ToString()) > maxFreeSpace))
                {
                    maxFreeSpace = Convert.ToUInt64(mo["FreeSpace"].ToString());
                    maxDrive = mo["Name"].ToString();
                }
            }
            return maxDrive;
        }

        /// <summary>
        /// Scans the Active Setup components under HKLM whose default value contains ".NET
        /// Framework" and keeps the highest comma-separated Version, comparing major, then minor,
        /// then the third part; for example, "4,0,30319" beats "3,5,21022" on major. If nothing
        /// matches, all three fields become "0". Any exception, such as a missing key or a version
        /// with fewer than three parts, skips the assignments and leaves the fields as they were.
        /// </summary>
        private void setDotVer()
        {
            try
            {
                string key = @"SOFTWARE\Microsoft\Active Setup\Installed Components";
                RegistryKey regkey = Registry.LocalMachine.OpenSubKey(key);
                string[] subkeyNames;
                subkeyNames = regkey.GetSubKeyNames();

                int major = 0;
                int minor = 0;
                int tiny = 0;
                foreach (string subkey in subkeyNames)
                {
                    RegistryKey k = regkey.OpenSubKey(subkey);
                    string id = (string)k.GetValue(null);
                    if (id != null && id.IndexOf(".NET Framework") >= 0)
                    {
                        string value = (string)k.GetValue("Version");
                        string[] version = value.Split(',');
                        if (int.Parse(version[0]) > major ||
                           (int.Parse(version[0]) == major && (int.Parse(version[1]) > minor)) ||
                           (int.Parse(version[0]) == major && int.Parse(version[1]) == minor && int.Parse(version[2]) > tiny))
                        {
                            major = int.Parse(version[0]);
                            minor = int.Parse(version[1]);
                            tiny = int.Parse(version[2]);
                        }
                    }
                    k.Close();

                }
                regkey.Close();

                dot_net_ver_major = major.ToString();
                dot_net_ver_minor = minor.ToString();
                dot_net_ver_tiny = tiny.ToString();
            }
            catch (Exception e)
            {
                ErrorLog.WriteErrorLog(e);
            }

        }

        private void setDxVer()
        {
            try
            {
                String key = @"SOFTWARE\Microsoft\DirectX";
                RegistryKey regkey = Registry.LocalMachine.OpenSubKey(key);

                String dXVersionKey;

                dXVersionKey = (String)regkey.GetValue("Version");
                regkey.Close();
                string[] version = dXVersionKey.Split('.');

                dx_ver_major = version[0];
                dx_ver_minor = version[1];
                dx_ver_tiny = version[2];

            }
            catch (Exception e)
            {
                ErrorLog.WriteErrorLog(e);
            }
        }

        /// <summary>
        /// Serializes this instance using its runtime type and decodes the UTF-8 bytes the
        /// serializer wrote, giving one JSON object keyed by field name.
        /// </summary>
        public String getJsonData()
        {

            DataContractJsonSerializer serializer = new DataContractJsonSerializer(GetType());
            MemoryStream ms = new MemoryStream();
            serializer.WriteObject(ms, this);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

    }
}
