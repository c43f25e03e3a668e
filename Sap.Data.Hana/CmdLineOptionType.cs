/*
 * Command-line option value kinds: a flag, one string, or several.
 */
using System;

namespace Sap.Data.Hana
{
    internal enum CmdLineOptionType { Bool, String, StringArray };
}
