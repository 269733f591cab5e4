using System;
using System.Globalization;
using System.Threading;

namespace BRIVAZA.Example
{
    /// <summary>
    /// Reads a warranty start date from a file, writes a warranty end date into the entitlement
    /// file and posts the usage log.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("usage: BRIVAZA.Example.exe <date file> <warranty end date yyyyMMdd> <serial number> <product number>");
                return 1;
            }

            HPSFDate startDate = new HPSFDate(args[0]);
            startDate.readDate();
            Console.WriteLine(startDate.isValid() ? "Warranty start date: " + startDate : "The date in " + args[0] + " is not valid.");

            EntitlementXml entitlement = new EntitlementXml();
            entitlement.CreateFile();
            entitlement.UpdateFile("CombinedUnitEntitlement/OverallWarrantyEndDate", args[1]);

            IISLog.PostIISLog(args[2], args[3], CultureInfo.CurrentCulture.Name, "", "", "0");
            // PostIISLog does not wait for its request; give it time to go out before the process ends.
            Thread.Sleep(2000);
            return 0;
        }
    }
}
