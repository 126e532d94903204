using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace taldario.Tools
{
    /// <summary>
    /// Splits a command line into switches and their values.
    /// </summary>
    public static class CommandLineParser
    {
        // A switch is "/" and a name of letters, or "/?". Anything else, "/tmp/a.jpg" too, is a value.
        private static readonly Regex switchPattern = new Regex(@"^/([A-Za-z]+|\?)$");

        /// <summary>
        /// Returns every switch name with the values that follow it; a switch without values maps
        /// to null, and values before the first switch stand under the key "".
        /// </summary>
        /// <param name="args">The command line arguments.</param>
        /// <param name="ignoreCase">The names become lower case, so "/I" and "/i" are the same switch.</param>
        /// <param name="collectRepeatedSwitches">A repeated switch adds its values to the same list;
        /// otherwise the last one replaces the earlier ones.</param>
        public static Dictionary<string, List<string>> ParseCommandLine(string[] args, bool ignoreCase, bool collectRepeatedSwitches)
        {
            Dictionary<string, List<string>> parameters = new Dictionary<string, List<string>>();

            string key = "";

            foreach (string arg in args)
            {
                if (switchPattern.IsMatch(arg))
                {
                    key = ignoreCase ? arg.Substring(1).ToLowerInvariant() : arg.Substring(1);

                    if (!collectRepeatedSwitches || !parameters.ContainsKey(key)) parameters[key] = null;
                }
                else
                {
                    if (!parameters.ContainsKey(key) || parameters[key] == null) parameters[key] = new List<string>();

                    parameters[key].Add(arg);
                }
            }

            return parameters;
        }
    }
}
