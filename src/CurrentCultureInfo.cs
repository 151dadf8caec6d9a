/*
 * Returns the current thread's UI culture, read fresh on each call rather than cached.
 */
using System.Threading;
using System.Globalization;

namespace NationalInstruments.VeriStand.Internal
{
    internal static class CurrentCultureInfo
    {
        public static CultureInfo GetActiveUICulture()
        {
            return Thread.CurrentThread.CurrentUICulture;
        }
    }
}
