/*
 * Sends one diagnostic log entry per PostIISLog call unless DisableIISLog is set. Each call builds
 * a query string from its arguments, machine details from the registry and WMI, and warranty
 * values from Utilities. It hands that query to a separate report executable when the file passes
 * a signature check. If the executable fails that check, returns null or throws, the query is
 * appended to a fixed log URL and requested in the background. Param is a static value set
 * beforehand and added to every entry without encoding.
 */
using System;
using System.Net;
using System.Diagnostics;
using System.Globalization;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Web;
using System.Management;
using IXVEVO.SupportFramework.Common.Security;
using IXVEVO.SupportFramework.Common.Utilities;

namespace BRIVAZA
{
    class IISLog
    {
        public static bool DisableIISLog { get; set; }
        public static string Param { get; set; }

        public static void PostIISLog(string sn, string pn, string locale, string msgCodes, string errorDesc, string time, string skip = "0")
        {
            if (DisableIISLog)
            {
                return;
            }

            const string LOG_URL = "http://support-log.example/helpandsupport/npc/BRIVAZA/Log.aspx";
            string param = string.Empty;
            try
            {
                // Cuts the product number at the first "#" unless it starts with one: "ABC#12"
                // becomes "ABC", while "#12" is kept whole.
                if (!string.IsNullOrEmpty(pn) && pn.IndexOf("#") > 0)
                {
                    pn = pn.Substring(0, pn.IndexOf("#"));
                }

                string SN = sn;
                // SN is used only for the warranty lookups below. They receive an empty serial
                // when sn is this PC's own serial, while Serial still carries sn.
                if (Utilities.PCSerialNumber == SN)
                {
                    SN = "";
                }

                // Serial, Product, Locale, Uuid, MsgCodes and errorDesc are URL-encoded; the rest are
                // added as they are.
                param = "?Serial=" + HttpUtility.UrlEncode(sn) +
                    "&Product=" + HttpUtility.UrlEncode(pn) +
                    "&Locale=" + HttpUtility.UrlEncode(locale) +
                    "&Uuid=" + HttpUtility.UrlEncode(UUID) +
                    "&Parent=" + ParentProcessName +
                    "&HpsaVer=" + HPSAVersion +
                    "&BrivazaVer=" + Application.ProductVersion +
                    "&Param=" + Param +
                    "&Hpews=" + Utilities.GetWarrantyDateString(WarrantyCategory.HPEWS_Status, SN) +
                    "&LastCheck=" + Utilities.GetWarrantyDateString(WarrantyCategory.LastCheck, SN) +
                    "&WSD=" + Utilities.GetWarrantyDateString(WarrantyCategory.WSD, SN) +
                    "&WED=" + Utilities.GetWarrantyDateString(WarrantyCategory.WED, SN) +
                    "&CED=" + Utilities.GetWarrantyDateString(WarrantyCategory.CED, SN) +
                    "&WsdCheck=" + Utilities.GetWarrantyDateString(WarrantyCategory.WSD_Check, SN) +
                    "&Src=" + Utilities.GetWarrantyDateString(WarrantyCategory.WSD_Source, SN) +
                    "&MsgCodes=" + HttpUtility.UrlEncode(msgCodes) +
                    "&Time=" + time +
                    "&Skip=" + skip +
                    "&errorDesc=" + HttpUtility.UrlEncode(errorDesc) +
                    "&Date=" + CurrentDateTime +
                    "&end";
            }
            catch (Exception ex)
            {
                // If building fails part way, param stays empty and the entry is still sent,
                // carrying no query values.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("PostIISLog exception: " + ex.Message);
                }
            }

            try
            {
                // Load offline code reporting engine
                string filePath = Utilities.FrameworkPath + @"Modules\HPSFReport.exe";
                // The executable is loaded and invoked only if it passes the signature check; the
                // engine receives the relative log path and the query.
                bool isTrusted = WinTrust.VerifyHPSignature(filePath);
                if (isTrusted)
                {
                    object obj = DynamicInvoke.Invoke(filePath, "HPSFReport.ReportEngine", "SendReport", new object[] { "npc/BRIVAZA/Log.aspx", param }, null, false, false);
                    // A null result means the executable offers no such engine, so the entry goes
                    // straight to the web server.
                    if (obj == null)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("HPSFReport.exe doesn't support offline engine.");
                        }

                        AsyncPingWebServer(LOG_URL + param);
                    }
                }
                else
                {
                    AsyncPingWebServer(LOG_URL + param);
                }
            }
            catch (Exception ex)
            {
                AsyncPingWebServer(LOG_URL + param);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("PostIISLog exception: " + ex.Message);
                }
            }
        }

        public static string CurrentDateTime
        {
            get
            {
                // Invariant "G" gives month/day/year with 24-hour time, the same under any machine
                // culture.
                return DateTime.Now.ToString("G", DateTimeFormatInfo.InvariantInfo);
            }
        }

        public static string HPSAVersion
        {
            get
            {
                try
                {
                    using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\" + Utilities.set64BitPath() + "MellaDor\\HPActiveSupport"))
                    {
                        return (string)key.GetValue("Version", "0.0.0.0");
                    }

                }
                catch
                {
                    return "";
                }

            }
        }

        public static string ParentProcessName
        {
            get
            {
                try
                {
                    string query = string.Format("SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = {0}",
                    Process.GetCurrentProcess().Id);
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", query))
                    {
                        foreach (ManagementObject obj in searcher.Get())
                        {
                            // WMI returns ParentProcessId as a boxed UInt32, so it must be unboxed
                            // to that type before the int cast. Only the first result is used, and
                            // a parent that has exited makes GetProcessById throw, giving "".
                            return Process.GetProcessById((int)(UInt32)obj["ParentProcessId"]).ProcessName;
                        }

                    }
                }
                catch
                {
                }

                return "";
            }

        }

        public static string UUID
        {
            get
            {
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\" + Utilities.set64BitPath() + "MellaDor\\System Properties"))
                    {
                        if (key != null)
                        {
                            return (string)key.GetValue("UUID", "");
                        }
                    }
                    // Reached when the key is absent.
                    return String.Empty;
                }
                catch
                {
                }

                return "";
            }

        }

        private static void AsyncPingWebServer(string url)
        {
            // Fire-and-forget: the response is closed unread when it comes, and no errors are reported.
            WebRequest request = WebRequest.Create(url);
            request.BeginGetResponse(result =>
            {
                try
                {
                    // EndGetResponse completes the request, and closing the response frees its
                    // connection.
                    request.EndGetResponse(result).Close();
                }
                catch
                {
                }
            }, null);

            // The log line is written as soon as the request starts, before any reply arrives.
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("PostIISLog: " + url);
            }
        }

    }
}
