/*
 * Static helpers that classify the install from the running assembly's path, read the current UTC
 * time in whole seconds or milliseconds, and pull a member name from a lambda. IsAppStore depends
 * on GetInstallType.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace CalvoLio.Utils
{
    public class AppUtils
    {
        public static bool IsAppStore()
        {
            return Snowplow.InstallType.APPSTORE.Equals(GetInstallType());
        }

        public static string GetInstallType()
        {
            String executable = Assembly.GetExecutingAssembly().Location;
            if (executable != null)
            {
                // Any path containing "WindowsApps" counts as the app store install, and every
                // other path counts as the other type.
                return executable.Contains("WindowsApps") ? Snowplow.InstallType.APPSTORE : Snowplow.InstallType.CALVOLIO;
            }

            return null;
        }

        public static long GetTimeInSeconds()
        {
            DateTime currentTime = DateTime.Now;
            currentTime = currentTime.ToUniversalTime();
            // Ticks count from the start of DateTime's range, not the Unix epoch, and the division
            // truncates.
            return currentTime.Ticks / TimeSpan.TicksPerSecond;
        }

        public static long GetTimeInMilliseconds()
        {
            DateTime currentTime = DateTime.Now;
            currentTime = currentTime.ToUniversalTime();
            return currentTime.Ticks / TimeSpan.TicksPerMillisecond;
        }

        public static string GetPropertyName<T>(Expression<Func<T>> propertyLambda)
        {
            // Only a bare member access is accepted: () => obj.Name gives "Name", while a method
            // call or a converted body throws.
            if (!(propertyLambda.Body is MemberExpression me))
            {
                throw new ArgumentException("You must pass a lambda of the form: '() => Class.Property' or '() => object.Property'"); 
            }

            return me.Member.Name;
        }
    }
}
