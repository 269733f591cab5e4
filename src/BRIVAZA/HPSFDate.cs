/*
 * Holds one date kept as yyyyMMdd text, which may sit on a volume with no drive letter, and stores
 * it as a midnight Gregorian DateTime. A location starts as a volume label plus a relative path.
 * When the label has no ":", isWritable calls GetDriveLetter, which rewrites fileLocation either
 * to a lettered drive or to a folder under the system root ending in "_mountBRIVAZA\". readDate
 * then gets the text in one of three ways: from the file directly, through a service's readMount
 * call, or by mounting the volume with MountDrives. It passes that text to setDate. Only past
 * dates after 2000-01-01 are accepted; anything else leaves the default DateTime, which isValid
 * rejects.
 */
using System;
using System.IO;
using System.Management;
using System.Globalization;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.Utilities;


namespace BRIVAZA
{
    internal class HPSFDate
    {
        private string fileLocation;
        private DateTime dateValue;
        private bool isReg;

        /// <summary>
        /// Only its Calendar (Gregorian for en-US) is used, so each DateTime built here ignores the
        /// current culture's calendar.
        /// </summary>
        private static DateTimeFormatInfo normDate =
      new CultureInfo("en-US").DateTimeFormat;

        private bool ASLInstalled = true;
        
        public HPSFDate()
        {
        }

        public HPSFDate(DateTime date)
        {
            // Drops the time of day, so ToString and compare see only the date.
            this.dateValue = new DateTime(date.Year, date.Month, date.Day, normDate.Calendar);
        }

        public HPSFDate(string path)
        {
            this.fileLocation = path;
        }

        public HPSFDate(bool isRegEntry)
        {
            this.isReg = true;
        }

        public string FileLocation
        {

            get
            {
                return fileLocation;
            }

            set
            {
                fileLocation = value;
            }
        }

        public bool isRegistryEntry()
        {
            return this.isReg;
        }

        /// <summary>
        /// fileLocation must be set before this call. When a direct path does not exist, dateValue
        /// keeps its previous value.
        /// </summary>
        public void readDate()
        {
            // A path containing "_mountBRIVAZA\" points into a folder where the recovery volume is
            // mounted only while it is being read, so it cannot be opened directly.
            if (this.fileLocation.Contains("_mountBRIVAZA\\"))
            {
                try
                {
                    // If the check throws, the mount path is read through MountDrives instead.
                    ASLInstalled = Utilities.isASLInstalled();
                }
                catch
                {
                    ASLInstalled = false;
                }

                if (ASLInstalled)
                {
                    this.writeDateASLInstalled();
                }
                else
                {
                    // extractMountFolder turns "C:\eien_mountBRIVAZA\x.dat" back into the label
                    // "eien", which MountDrives uses to find the volume without a letter. ReadFile
                    // returns "" when nothing was read, and setDate turns that into the invalid
                    // default date.
                    MountDrives myDrives = new MountDrives(this.extractMountFolder(this.fileLocation));
                    String text = myDrives.ReadFile();
                    this.setDate(text);
                }
            }
            else
            {
                if (File.Exists(fileLocation))
                {
                    StreamReader fileSR = null;
                    try
                    {
                        fileSR = new StreamReader(this.fileLocation, System.Text.Encoding.Default);
                        String text = fileSR.ReadToEnd();
                        this.setDate(text);
                    }
                    finally
                    {
                        if (fileSR != null)
                            fileSR.Close();
                    }
                }
            }
        }

        private void writeDateASLInstalled()
        {
            try
            {
                // The service receives only the label part of the mount path, such as "eien".
                object[] readMountArgs = { extractMountFolder(this.fileLocation) };
                String text = String.Empty;
                // The version flags choose the assembly, the class, the target instance and the
                // last Invoke argument. The result's ToString is parsed the same way as file text.
                if (Utilities.isHPSA6)
                {
                    text = DynamicInvoke.Invoke(Utilities.HPSupportFrameworkServiceManagerDll_6, Utilities.ServiceInterfaceClass_6, "readMount", readMountArgs, null, true, false).ToString();
                }
                else if (Utilities.isHPSA7)
                {
                    text = DynamicInvoke.Invoke(Utilities.HPSupportFrameworkServiceManagerDll, Utilities.ServiceInterfaceClass, "readMount", readMountArgs, null, true, true).ToString();
                }
                else
                {
                    text = DynamicInvoke.Invoke(Utilities.HPSupportFrameworkServiceManagerDll, Utilities.ServiceInterfaceClass, "readMount", readMountArgs, Utilities.ServiceInstance, true, false).ToString();
                }

                this.setDate(text);
            }
            catch (Exception ex)
            {
                // On any failure dateValue keeps its previous value.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in writeDateASLInstalled: " + ex.Message);
                }
            }
        }

        public bool isWritable()
        {
            // A location such as "D:\x.dat" gives "D:" and is accepted at once. A label such as
            // "eien" is looked up instead, which also rewrites fileLocation.
            string mountDrive = this.stripLabel();

            if (!mountDrive.Contains(":"))
            {
                mountDrive = GetDriveLetter(mountDrive);
            }
            else
            {
                return true;
            }

            // GetDriveLetter returns "" only when no volume carries the label.
            if (mountDrive.Equals(""))
            {
                return false;
            }

            return true;
        }

        internal void setDate(String text)
        {
            //First see if we are given acceptable information
            try
            {
                if (this.isValidDate(text))
                {
                    //We are given acceptable information
                    int year = Convert.ToInt32(text.Substring(0, 4));
                    int month = Convert.ToInt32(text.Substring(4, 2));
                    int day = Convert.ToInt32(text.Substring(6, 2));

                    this.dateValue = new DateTime(year, month, day, normDate.Calendar);
                }
                else
                {
                    //Otherwise, set date invalid.
                    this.dateValue = new DateTime();
                }
            }
            catch
            {
                // Conversion errors, including null text, fall back to the same default value
                // (0001-01-01) that isValid rejects.
                this.dateValue = new DateTime();
            }
        }

        public Boolean isValidDate(String text)
        {
            try
            {
                // This check comes first so the Substring calls cannot run past the end; "2024315"
                // is rejected here.
                if (text.Length != 8)
                {
                    return false;
                }

                int year = Convert.ToInt32(text.Substring(0, 4));
                int month = Convert.ToInt32(text.Substring(4, 2));
                int day = Convert.ToInt32(text.Substring(6, 2));

                DateTime checkDate = new DateTime(year, month, day, normDate.Calendar);


                // checkDate is at midnight, so today's date passes and only dates from tomorrow
                // onward count as future.
                if (checkDate.CompareTo(DateTime.Now) == 1)
                {
                    return false;
                }
                else if (checkDate.Year < 2000 || (checkDate.Year == 2000 && checkDate.Month == 1 && checkDate.Day == 1))
                {
                    // Years before 2000, and 2000-01-01 itself, are rejected, matching the two
                    // values isValid treats as unset.
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch
            {
                // Non-digit text, an impossible date such as month 13, and null text all end here.
                return false;
            }
        }

        public DateTime getDate()
        {
            return this.dateValue;
        }

        public override string ToString()
        {
            // Produces the same eight-digit form that setDate parses, so the two round-trip.
            return this.dateValue.ToString("yyyyMMdd", new CultureInfo("en-US"));
        }

        public Boolean isValid()
        {
            //check if our date is 1/1/0001 or 1/1/2000.
            //If it is, then it's invalid.
            if ((this.dateValue.CompareTo(DateTime.MinValue) == 0) || (this.dateValue.CompareTo(new DateTime(2000, 1, 1, normDate.Calendar)) == 0))
            {
                return false;
            }

            return true;
        }

        public Boolean compare(HPSFDate compare)
        {
            // DateTime equality compares ticks; dates built here sit at midnight, and addDays
            // keeps that, so they match only on the same calendar day.
            if (compare.getDate().Equals(this.dateValue))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the volume whose label matches, case-insensitively, and points fileLocation at it.
        /// A lettered volume gives e.g. "D:\" + rest of path; an unlettered one gives "&lt;system
        /// root&gt;&lt;label&gt;_mountBRIVAZA\" + rest. Returns "" when no label matches.
        /// </summary>
        public string GetDriveLetter(string volLabel)
        {

            // The system drive root, such as "C:\", is where a volume without a letter gets its
            // mount folder.
            string mountString = Path.GetPathRoot(Environment.SystemDirectory);
            PropertyDataCollection properties;
            string label = null;
            string driveLetter = null;
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_Volume"))
            using (ManagementObjectCollection collection = searcher.Get())
            foreach (ManagementObject volume in collection)
            {
                properties = volume.Properties;
                // A volume with no label or no letter yields null here, which the checks below
                // rely on.
                label = (properties["Label"].Value == null ? null : properties["Label"].Value.ToString());
                driveLetter = (properties["DriveLetter"].Value == null ? null : properties["DriveLetter"].Value.ToString() + "\\");
                // The first volume whose label matches wins; the match ignores case under the
                // current culture.
                if (label != null && label.Equals(volLabel, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (driveLetter != null)
                    {
                        // Replaces the label and its backslash: "eien\x.dat" on a volume lettered
                        // D: becomes "D:\x.dat", and the value returned is "D:\".
                        this.fileLocation = driveLetter + this.fileLocation.Substring(stripLabel().Length + 1, this.fileLocation.Length - stripLabel().Length - 1);
                    }
                    else
                    {
                        //maybe we are not having any drive letter, for win7 ei
                        //we need to mount ourselves
                        driveLetter = mountString + volLabel + "_mountBRIVAZA\\";
                        // For example, "eien\x.dat" becomes "C:\eien_mountBRIVAZA\x.dat", the form
                        // that readDate recognises and extractMountFolder takes apart.
                        this.fileLocation = mountString + volLabel + "_mountBRIVAZA\\" + this.fileLocation.Substring(stripLabel().Length + 1, this.fileLocation.Length - stripLabel().Length - 1);

                    }
                    return driveLetter;
                }
            }
            return "";

        }

        public String stripLabel()
        {
            // Returns the text before the first backslash, such as "eien" from "eien\x.dat"; a
            // location with no backslash makes Substring throw.
            return this.fileLocation.Substring(0, this.fileLocation.IndexOf("\\"));
        }

        public static string weeksToDate(int year, int weeks)
        {
            // Counts whole weeks from 1 January of the given year; convertDay then moves the
            // result to the Friday of its Saturday-to-Friday week.
            DateTime date = new DateTime(year, 1, 1, normDate.Calendar);
            date = date.AddDays(weeks * 7);
            // DayOfWeek.ToString gives the English enum name under any culture. For year 2020 and
            // weeks 1, this lands on Wednesday 8 January, adds 2 days and returns "20200110".
            date = date.AddDays(convertDay(date.DayOfWeek.ToString()));

            return new HPSFDate(date).ToString();
        }

        public void addDays(int days)
        {
            this.dateValue = this.dateValue.AddDays(days);
        }

        private static double convertDay(string dayOfWeek)
        {
            // Each offset lands on a Friday: Saturday and Sunday step back to the previous Friday,
            // and Monday to Thursday step forward.
            switch (dayOfWeek)
            {
                case "Sunday":
                    return -2;
                case "Saturday":
                    return -1;
                case "Monday":
                    return 4;
                case "Tuesday":
                    return 3;
                case "Wednesday":
                    return 2;
                case "Thursday":
                    return 1;
                case "Friday":
                    return 0;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Skips a 3-character root such as "C:\" and keeps the text up to "_mountBRIVAZA", e.g.
        /// "C:\eien_mountBRIVAZA\x" gives "eien".
        /// </summary>
        private String extractMountFolder(String folderName)
        {
            int relativePathLength = 3;
            // Expects a three-character root and the "_mountBRIVAZA" marker; without the marker
            // IndexOf gives -1 and Substring throws.
            return folderName.Substring(relativePathLength, folderName.IndexOf("_mountBRIVAZA") - relativePathLength);
        }

    }
}
