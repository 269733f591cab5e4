// Stand-in for the support framework's service manager, another program that can't be had here.
// It has only the call this project makes, readMount, and reads HP_WSD.dat from a folder that
// stands for the hidden recovery volume instead of mounting the volume.
using System;
using System.IO;

namespace HPSupportFrameworkServiceManager
{
    public class ServiceInterface
    {
        /// <summary>
        /// The text of HP_WSD.dat in the folder Volumes\&lt;mountFolder&gt; of the folder the program
        /// runs from, which stands for the hidden volume of that label; "" when there is none.
        /// </summary>
        public string readMount(string mountFolder)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Volumes", mountFolder, "HP_WSD.dat");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }
    }
}
