/*
 * Parses command-line arguments in three forms: /key=value pairs, bare /token switches and plain
 * values without a leading slash. Every public query reads the process arguments unless
 * UpdateCommandLine has supplied a replacement array. Each public method forwards to an internal
 * overload that takes an explicit array, and value lookup relies on the private index search for
 * the first argument whose key matches.
 */
using System.Collections.Generic;

namespace NationalInstruments.VeriStand.Internal
{
    internal static class EnvironmentUtilities
    {
        /// <summary>
        /// Null until UpdateCommandLine runs; once set, it replaces the process arguments for all
        /// later queries.
        /// </summary>
        private static string[] _updatedCommandLine;

        public static string[] CommandLineArguments
        {
            get { return _updatedCommandLine ?? System.Environment.GetCommandLineArgs(); }
        }

        public static void UpdateCommandLine(string commandLine)
        {
            _updatedCommandLine = NativeMethods.CommandLineToArguments(commandLine);
        }

        private static string _kSeparator = "=";
        public static string GetCommandLineArgumentValueFromKey(string key)
        {
            return GetCommandLineArgumentValueFromKey(CommandLineArguments, key);
        }

        private static string _kCommand = "/";
        public static List<string> GetCommandLineArgumentValuesWithoutAKey()
        {
            return GetCommandLineArgumentValuesWithoutAKey(CommandLineArguments);
        }

        public static bool IsValidCommandLineArgumentKey(string key)
        {
            return IsValidCommandLineArgumentKey(CommandLineArguments, key) > -1;
        }

        public static List<string> GetCommandLineArgumentTokens()
        {
            return GetCommandLineArgumentTokens(CommandLineArguments);
        }

        internal static string GetCommandLineArgumentValueFromKey(string[] commandLineArguments, string key)
        {
            int count = IsValidCommandLineArgumentKey(commandLineArguments, key);
            // Everything after the first separator is the value, so "/mode=a=b" gives "a=b" and
            // "/mode=" gives an empty string; null means no argument carried the key.
            if (count != -1)
                return commandLineArguments[count].Substring(commandLineArguments[count].IndexOf(_kSeparator) + 1);
            return null;
        }

        internal static List<string> GetCommandLineArgumentValuesWithoutAKey(string[] commandLineArguments)
        {
            List<string> valuesWithoutAKey = new List<string>();
            foreach (string commandLineArg in commandLineArguments)
            {
                if (!commandLineArg.StartsWith(_kCommand))
                    valuesWithoutAKey.Add(commandLineArg);
            }

            return valuesWithoutAKey;
        }

        internal static List<string> GetCommandLineArgumentTokens(string[] commandLineArguments)
        {
            List<string> tokens = new List<string>();
            foreach (string commandLineArg in commandLineArguments)
            {
                // Only switches with no separator count, returned without the slash: "/debug"
                // gives "debug", while "/k=v" and "k" are skipped.
                if (commandLineArg.StartsWith(_kCommand) && commandLineArg.IndexOf(_kSeparator) < 0)
                    tokens.Add(commandLineArg.Substring(1));
            }

            return tokens;
        }

        private static int IsValidCommandLineArgumentKey(string[] commandLineArguments, string key)
        {
            int count = 0;
            foreach (string commandLineArg in commandLineArguments)
            {
                // A separator index above 1 requires at least one character between the slash and
                // "=", and both sides are compared in lower case, so "/Project=x" matches
                // "project"; the first match wins.
                if (commandLineArg.StartsWith(_kCommand)
                    && commandLineArg.IndexOf(_kSeparator) > 1
                    && commandLineArg.Substring(1, commandLineArg.IndexOf(_kSeparator) - 1).ToLower() == key.ToLower())
                    return count;
                count++;
            }

            return -1;
        }
    }
}
