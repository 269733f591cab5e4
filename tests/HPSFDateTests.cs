/*
 * Checks that HPSFDate reads yyyyMMdd text from a file, rejects bad or out-of-range text, maps a
 * year and week to a Friday, and treats a path with a drive letter as writable.
 */
using System;
using System.IO;
using Xunit;

namespace BRIVAZA.Tests
{
    public class HPSFDateTests
    {
        [Fact]
        public void ReadDateReadsTheFile()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "20130415");

            HPSFDate date = new HPSFDate(path);
            date.readDate();

            Assert.True(date.isValid());
            Assert.Equal(new DateTime(2013, 4, 15), date.getDate());
            Assert.Equal("20130415", date.ToString());
        }

        [Fact]
        public void RejectedTextLeavesTheDateInvalid()
        {
            string future = DateTime.Now.AddDays(1).ToString("yyyyMMdd");
            foreach (string text in new[] { future, "19991231", "20000101", "2013041x", "2013041" })
            {
                // Starting from a valid date shows that a rejected setDate turns an already valid
                // date invalid.
                HPSFDate date = new HPSFDate(new DateTime(2013, 4, 15));
                date.setDate(text);
                Assert.False(date.isValid(), text);
            }
        }

        [Fact]
        public void WeeksToDateLandsOnTheFridayOfThatWeek()
        {
            // 1 January 2013 is a Tuesday, 1 January 2012 a Sunday.
            Assert.Equal("20130104", HPSFDate.weeksToDate(2013, 0));
            // The week holding 1 January runs from Monday, so in 2012 it starts on 26 December and
            // its Friday falls in 2011.
            Assert.Equal("20111230", HPSFDate.weeksToDate(2012, 0));
        }

        [Fact]
        public void PathWithDriveLetterIsWritable()
        {
            Assert.True(new HPSFDate("C:\\Users\\HP_WSD.dat").isWritable());
        }
    }
}
