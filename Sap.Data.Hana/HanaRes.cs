/*
 * Looks up the provider's messages by numeric id, filling in placeholders when arguments are
 * given.
 */
using System.Globalization;
using System.Resources;

namespace Sap.Data.Hana
{
    /// <summary>
    /// The provider's messages, kept in HanaRes.resx under their numeric ids.
    /// </summary>
    internal static class HanaRes
    {
        private static readonly ResourceManager s_resources =
            new ResourceManager("Sap.Data.Hana.HanaRes", typeof(HanaRes).Assembly);

        internal static string GetString(int id, params object[] args)
        {
            // The key is the id in invariant digits, so id 1234 looks up "1234" under any culture.
            string text = s_resources.GetString(id.ToString(CultureInfo.InvariantCulture), CultureInfo.CurrentUICulture);
            return args.Length == 0 ? text : string.Format(CultureInfo.CurrentCulture, text, args);
        }
    }
}
