using System;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;

namespace BRIVAZA
{
    /// <summary>
    /// This class is used when we need to write a file to the EISYSLOGO partition,
    /// which is generally not mounted and cannot be changed permanently.
    /// 
    /// Mount --> Read OR Write --> Unmount
    /// 
    /// </summary>
    internal class MountDrives
    {
        /// <summary>
        /// Mount folder name relative to the system drive root, e.g. "eien_mountBRIVAZA\".
        /// </summary>
        private String RECVOLPATH = "";

        private ManagementObject RecVol;

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool SetVolumeMountPoint(
             string lpszVolumeMountPoint,
             string lpszVolumeName);
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool DeleteVolumeMountPoint(string lpszVolumeMountPoint);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern string GetLastError();

        /// <summary>
        /// The constructor that does the work for us.
        /// </summary>
        /// <param name="mountFolder">
        /// caller has to indicate the mount point folder, the type of the folder must be eiXXXX,
        /// XXXX stands for the language code, such as eien, eisp, eija, etc
        /// </param>
        public MountDrives(String mountFolder)
        {
            RECVOLPATH = mountFolder + "_mountBRIVAZA\\";
            PropertyDataCollection properties;
            String label = null;

            // If several volumes match, the last one wins; if none match, RecVol stays null and
            // every operation then does nothing.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_Volume"))
            using (ManagementObjectCollection collection = searcher.Get())
            foreach (ManagementObject volume in collection)
            {
                properties = volume.Properties;
                label = (properties["Label"].Value == null ? null : properties["Label"].Value.ToString());

                //recovery volume should not have a drive letter, otherwise it may be accessed by user
                if ((properties["DriveLetter"].Value == null ? null : properties["DriveLetter"].Value.ToString()) == null &&
                    label != null &&
                    label.Equals(mountFolder, StringComparison.CurrentCultureIgnoreCase))
                {
                    RecVol = volume;

                }
            }
        }

        /// <summary>
        /// writes a file with content to the mounted partition folder
        /// under the system drive root + "mountFolder_mountBRIVAZA\"
        /// </summary>
        /// <param name="date"></param>
        public void WriteFile(String date)
        {
            // Mounts, writes the file and unmounts; the unmount runs even if the write throws.
            String mountPoint = String.Format("{0}{1}", Path.GetPathRoot(Environment.SystemDirectory), RECVOLPATH);
            bool isMounted = false;
            try
            {
                isMounted = this.MountRecoveryVolume(mountPoint);
                if (isMounted)
                {
                    StreamWriter sr = new StreamWriter(mountPoint + "HP_WSD.dat");
                    sr.Write(date);
                    sr.Close();
                }
            }
            finally
            {
                if (isMounted)
                    this.UnmountRecoveryVolume(mountPoint);
            }
        }

        /// <summary>
        /// read contents from the mounted partition folder
        /// under the system drive root + "mountFolder_mountBRIVAZA\"
        /// </summary>
        /// <returns></returns>
        public String ReadFile()
        {
            String mountPoint = String.Format("{0}{1}", Path.GetPathRoot(Environment.SystemDirectory), RECVOLPATH);
            bool isMounted = false;
            try
            {
                isMounted = this.MountRecoveryVolume(mountPoint);
                // Returns "" when the volume cannot be mounted or the file is missing.
                if (isMounted && File.Exists(mountPoint + "HP_WSD.dat"))
                {
                    StreamReader sr = new StreamReader(mountPoint + "HP_WSD.dat", System.Text.Encoding.Default);
                    String retVal = sr.ReadToEnd();
                    sr.Close();
                    return retVal;

                }
            }
            finally
            {
                if (isMounted)
                    this.UnmountRecoveryVolume(mountPoint);
            }

            return "";
        }

        public String DeleteFile()
        {
            String mountPoint = String.Format("{0}{1}", Path.GetPathRoot(Environment.SystemDirectory), RECVOLPATH);
            bool isMounted = false;
            try
            {
                isMounted = this.MountRecoveryVolume(mountPoint);
                if (isMounted)
                {
                    File.Delete(mountPoint + "HP_WSD.dat");
                }
            }
            finally
            {
                if (isMounted)
                    this.UnmountRecoveryVolume(mountPoint);
            }

            return "";
        }

        /// <summary>
        /// Creates the empty folder first because a mount point must be an existing directory. The
        /// trailing backslash is required by SetVolumeMountPoint. DeviceID is the volume GUID path.
        /// </summary>
        private Boolean MountRecoveryVolume(String mountPoint)
        {
            if (this.RecVol == null)
            {
                return false;
            }
            System.IO.Directory.CreateDirectory(mountPoint);
            String volName = mountPoint.EndsWith("\\") ? mountPoint : mountPoint + "\\";
            String volGUID = this.RecVol.Properties["DeviceID"].Value.ToString();
            return MountDrives.SetVolumeMountPoint(volName, volGUID);
        }
        private Boolean UnmountRecoveryVolume(String mountPoint)
        {
            bool flag = MountDrives.DeleteVolumeMountPoint(mountPoint.EndsWith("\\") ? mountPoint : mountPoint + "\\");
            // The folder is removed only once it is no longer a mount point.
            if (flag)
                System.IO.Directory.Delete(mountPoint);
            return flag;
        }
    }

}
