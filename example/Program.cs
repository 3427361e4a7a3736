/*
 * Runs each Compare check on sample strings and numbers and prints every call with its result. It
 * then writes a sample Uninstall entry under HKEY_LOCAL_MACHINE with a DisplayVersion and a
 * Completed value, and runs the registry-based checks against that entry. A finally block deletes
 * the entry, so it is removed even when a check throws. Creating keys under HKEY_LOCAL_MACHINE
 * needs write access to that hive.
 */
using System;

using Microsoft.Win32;

using CompareExtensions.NativeTypes;

namespace CompareExtensions.Example
{
    /// <summary>
    /// Plays an installer: calls each of the library's checks on sample values and prints the results.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// The trailing backslash lets the product name be appended directly to form the subkey
        /// path.
        /// </summary>
        private const string UninstallPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        /// <summary>
        /// CheckForNewerDisplayVersion takes only this name, while IsRegistryKeyValueSet takes the
        /// full path built from UninstallPath.
        /// </summary>
        private const string ProductName = "CompareExtensionsExample";

        public static void Main()
        {
            Compare compare = new Compare();

            Console.WriteLine("IsStringEqualWithInvariantCultureIgnoreCase(\"Setup\", \"SETUP\") = {0}", compare.IsStringEqualWithInvariantCultureIgnoreCase("Setup", "SETUP"));
            Console.WriteLine("IsStringEqualWithOrdinalIgnoreCase(\"Setup\", \"Setup2\") = {0}", compare.IsStringEqualWithOrdinalIgnoreCase("Setup", "Setup2"));
            Console.WriteLine("IsValueGreaterAsDoubles(\"10\", \"9.5\") = {0}", compare.IsValueGreaterAsDoubles("10", "9.5"));
            // Dotted text is parsed as one number rather than as a version, so "2.1.3" is compared
            // with 2.2 as a double.
            Console.WriteLine("IsValueGreatherOrEqualAsDoubles(\"2.1.3\", \"2.2\") = {0}", compare.IsValueGreatherOrEqualAsDoubles("2.1.3", "2.2"));

            // What Windows and a previous install would hold.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallPath + ProductName))
            {
                key.SetValue("DisplayVersion", "2.1.3");
                // An int is stored as a DWORD, and 1 marks the earlier install as finished.
                key.SetValue("Completed", 1);
            }

            try
            {
                // The stored version is 2.1.3, so it is at least 2.1.
                Console.WriteLine("CheckForNewerDisplayVersion(\"{0}\", \"2.1\") = {1}", ProductName, compare.CheckForNewerDisplayVersion(ProductName, "2.1"));
                // The stored version 2.1.3 is below 3.0.
                Console.WriteLine("CheckForNewerDisplayVersion(\"{0}\", \"3.0\") = {1}", ProductName, compare.CheckForNewerDisplayVersion(ProductName, "3.0"));
                Console.WriteLine("IsRegistryKeyValueSet(\"{0}\", \"DisplayVersion\", \"2.1.3\") = {1}", UninstallPath + ProductName, compare.IsRegistryKeyValueSet(UninstallPath + ProductName, "DisplayVersion", "2.1.3"));
                Console.WriteLine("IsRegistryKeyValueSet(\"{0}\", \"DisplayVersion\", \"3.0\") = {1}", UninstallPath + ProductName, compare.IsRegistryKeyValueSet(UninstallPath + ProductName, "DisplayVersion", "3.0"));
            }
            finally
            {
                // Passing false means no exception is raised when the key is already gone.
                Registry.LocalMachine.DeleteSubKeyTree(UninstallPath + ProductName, false);
            }
        }
    }
}
