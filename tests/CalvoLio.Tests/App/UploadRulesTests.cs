/*
 * Tests of UploadUtils rules that read the shared AppSettings instance: the auto-upload time
 * window and which file types are uploaded or skipped as RAW. Settings changed here stay on that
 * instance, so the last test sets UploadLimits back to null when it ends.
 */
using System;
using System.IO;
using CalvoLio.Library.Data;
using CalvoLio.Utils;
using Xunit;

namespace CalvoLio.Tests.App
{
    [Collection("App")]
    public class UploadRulesTests
    {
        /// <summary>
        /// Sets a window on whole hours and asks whether the current local time falls inside it.
        /// </summary>
        static bool IsValidAt(int startHours, int endHours)
        {
            var settings = AppSettings.GetInstance();
            settings.LimitAutoUploadTime = true;
            settings.AutoUploadStartTimeHours = startHours;
            settings.AutoUploadStartTimeMinutes = 0;
            settings.AutoUploadEndTimeHours = endHours;
            settings.AutoUploadEndTimeMinutes = 0;
            return UploadUtils.IsValidAutoUploadTime();
        }

        [Fact]
        public void AutoUploadTimeWindowsInsideADayAndAcrossMidnight()
        {
            bool daytime, insideDay, acrossMidnight;
            // The loop repeats only if the hour crossed 06:00 or 18:00 during the checks, so the
            // expectation and both results come from the same side of the boundary.
            do
            {
                int hour = DateTime.Now.Hour;
                daytime = hour >= 6 && hour < 18;
                insideDay = IsValidAt(6, 18);
                // A start after the end wraps past midnight; at 20:00, for example, 18 to 6 is
                // valid and 6 to 18 is not.
                acrossMidnight = IsValidAt(18, 6);
            }
            while (daytime != (DateTime.Now.Hour >= 6 && DateTime.Now.Hour < 18));   // the clock passed 06:00 or 18:00
            Assert.Equal(daytime, insideDay);
            Assert.Equal(!daytime, acrossMidnight);

            // With the limit off, any time of day is valid.
            AppSettings.GetInstance().LimitAutoUploadTime = false;
            Assert.True(UploadUtils.IsValidAutoUploadTime());
        }

        [Fact]
        public void FileTypesFollowTheUploadLimits()
        {
            // XDG_DATA_HOME was pointed at a temp folder by AppStorage, so the sample files land
            // there.
            string folder = Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "types")).FullName;
            FileInfo File(string name)
            {
                string path = Path.Combine(folder, name);
                System.IO.File.WriteAllText(path, "x");
                return new FileInfo(path);
            }
            var settings = AppSettings.GetInstance();
            settings.UploadLimits = new SmugUploadLimits { ImageFileTypes = "*.jpg;", VideoFileTypes = "*.mp4;", AdditionalRawFileTypes = "*.cr2;" };

            Assert.True(UploadUtils.IsValidFileType(File("a.jpg")));
            Assert.True(UploadUtils.IsValidFileType(File("b.mp4").FullName));
            // A name that starts with a dot is rejected even though its extension is listed.
            Assert.False(UploadUtils.IsValidFileType(File(".hidden.jpg")));
            Assert.False(UploadUtils.IsValidFileType(File("c.txt")));
            Assert.False(UploadUtils.IsSkippedRaw(File("c.txt")));
            // Only a whole extension from the lists counts.
            Assert.False(UploadUtils.IsValidFileType(File("noextension")));
            Assert.False(UploadUtils.IsSkippedRaw(File("noextension")));
            // "jp" is only the start of "jpg", so the file is not matched.
            Assert.False(UploadUtils.IsValidFileType(File("e.jp")));
            // cr2 is listed as an additional RAW type but not as accepted, so it is not uploaded
            // and counts as a skipped RAW.
            Assert.False(UploadUtils.IsValidFileType(File("d.cr2")));
            Assert.True(UploadUtils.IsSkippedRaw(File("d.cr2")));

            // Once the account accepts RAWs they are uploaded, not skipped.
            settings.UploadLimits.AcceptedRawFileTypes = "*.cr2;";
            Assert.True(UploadUtils.IsValidFileType(File("d.cr2")));
            Assert.False(UploadUtils.IsSkippedRaw(File("d.cr2")));
            // Clears the limits so later tests on the shared settings do not inherit them.
            settings.UploadLimits = null;
        }
    }
}
