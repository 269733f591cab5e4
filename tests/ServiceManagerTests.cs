/*
 * Sets the support application's version in the sandbox registry, optionally writes HP_WSD.dat
 * under Volumes\label beside the program, then reads a date from a path that names that label.
 */
using System.IO;
using IXVEVO.SupportFramework.Common.Utilities;
using Xunit;

namespace BRIVAZA.Tests
{
    /// <summary>
    /// readDate on the hidden volume while the support application is installed, through the
    /// service manager's stand-in, which reads the folder Volumes\label beside it.
    /// </summary>
    public class ServiceManagerTests : Sandbox
    {
        private static HPSFDate ReadFromVolume(string version, string label, string text)
        {
            Key("HPActiveSupport").SetValue("Version", version);
            if (text != null)
            {
                // FrameworkPath is the base directory that readMount also combines with Volumes
                // and the label.
                string folder = Path.Combine(Utilities.FrameworkPath, "Volumes", label);
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "HP_WSD.dat"), text);
            }

            HPSFDate date = new HPSFDate("C:\\" + label + "_mountBRIVAZA\\HP_WSD.dat");
            date.readDate();
            return date;
        }

        [Theory]
        [InlineData("7.0.12.3")]
        [InlineData("8.1.0.0")]
        public void ReadDateGoesThroughTheService(string version)
        {
            Assert.Equal("20130415", ReadFromVolume(version, "eien", "20130415").ToString());
        }

        [Fact]
        public void VolumeWithoutTheFileLeavesTheDateInvalid()
        {
            Assert.False(ReadFromVolume("8.1.0.0", "eija", null).isValid());
        }
    }
}
