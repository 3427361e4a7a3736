/*
 * Tests the Compare checks with xUnit, which builds a new instance for every test, so the
 * constructor and Dispose wrap each test. Each instance uses its own GUID-named Uninstall subkey
 * under HKEY_LOCAL_MACHINE. It also redirects standard error to a StringWriter. GlobalLog writes
 * "LEVEL: message" lines to that stream, so tests can check whether WARN lines appeared. Dispose
 * restores the stream and deletes the subkey.
 */
using System;
using System.Globalization;
using System.IO;

using Microsoft.Win32;

using Xunit;

using CompareExtensions.NativeTypes;

namespace CompareExtensions.Tests
{
    /// <summary>
    /// Each test that touches the registry works on an Uninstall subkey of its own, deleted afterwards.
    /// </summary>
    public class CompareTests : IDisposable
    {
        private const string UninstallPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        private readonly Compare compare = new Compare();
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so parallel or leftover runs never
        /// share a key.
        /// </summary>
        private readonly string productName = "CompareExtensionsTests-" + Guid.NewGuid().ToString("N");
        private readonly StringWriter log = new StringWriter();
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the real stream
        /// before it is replaced.
        /// </summary>
        private readonly TextWriter originalError = Console.Error;

        public CompareTests()
        {
            Console.SetError(log);
        }

        public void Dispose()
        {
            Console.SetError(originalError);
            // Passing false avoids a throw for tests that never wrote the key.
            Registry.LocalMachine.DeleteSubKeyTree(UninstallPath + productName, false);
        }

        /// <summary>
        /// CreateSubKey opens the key if it exists, so repeated calls add values to the same
        /// subkey.
        /// </summary>
        private void WriteProduct(string name, object value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallPath + productName))
            {
                key.SetValue(name, value);
            }
        }

        [Fact]
        public void StringsAreEqualIgnoringCase()
        {
            Assert.True(compare.IsStringEqualWithInvariantCultureIgnoreCase("Setup", "sETUP"));
            Assert.True(compare.IsStringEqualWithOrdinalIgnoreCase("Setup", "sETUP"));
            // Ignoring case does not hide a difference in length.
            Assert.False(compare.IsStringEqualWithOrdinalIgnoreCase("Setup", "Setup2"));
        }

        [Fact]
        public void ValuesCompareAsNumbers()
        {
            Assert.True(compare.IsValueGreaterAsDoubles("10", "9.5"));
            Assert.False(compare.IsValueGreaterAsDoubles("9.5", "9.5"));
            // Equal values are where the strict and non-strict checks differ.
            Assert.True(compare.IsValueGreatherOrEqualAsDoubles("9.5", "9.5"));
            Assert.False(compare.IsValueGreatherOrEqualAsDoubles("9", "9.5"));

            // The dot stays the decimal point where the culture uses a comma.
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.True(compare.IsValueGreaterAsDoubles("10", "9.5"));
            }
            finally
            {
                // Restoring the culture keeps the change from leaking into later tests on this
                // thread.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CompletedInstallAtLeastTheGivenVersionIsNewer()
        {
            WriteProduct("DisplayVersion", "2.1.3");
            WriteProduct("Completed", 1);

            Assert.True(compare.CheckForNewerDisplayVersion(productName, "2.1.3"));
            Assert.True(compare.CheckForNewerDisplayVersion(productName, "2.1"));
            // A trailing zero component counts as equal to 2.1.3.
            Assert.True(compare.CheckForNewerDisplayVersion(productName, "2.1.3.0"));
            Assert.False(compare.CheckForNewerDisplayVersion(productName, "2.2"));
            // 2.1.10 is above 2.1.3 component by component. Read as doubles, 2.110 would fall
            // below 2.13, so a false result shows the comparison works on version components.
            Assert.False(compare.CheckForNewerDisplayVersion(productName, "2.1.10"));
        }

        [Fact]
        public void RegistryValueMatchesExpectedValue()
        {
            WriteProduct("Publisher", "Acme");

            Assert.True(compare.IsRegistryKeyValueSet(UninstallPath + productName, "Publisher", "Acme"));
            Assert.Equal(string.Empty, log.ToString());

            Assert.False(compare.IsRegistryKeyValueSet(UninstallPath + productName, "Publisher", "Other"));
            // A value that exists but differs is reported as unexpected.
            Assert.Contains("WARN: Unexpected registry key value.", log.ToString());
        }

        [Fact]
        public void BlankOrNullInputGivesFalse()
        {
            Assert.False(compare.IsStringEqualWithInvariantCultureIgnoreCase(" ", " "));
            Assert.False(compare.IsStringEqualWithOrdinalIgnoreCase(null, null));
            Assert.False(compare.IsValueGreaterAsDoubles("1", ""));
            Assert.False(compare.IsValueGreatherOrEqualAsDoubles(null, "1"));
            Assert.False(compare.IsValueGreatherOrEqualAsDoubles(" ", " "));
            Assert.False(compare.IsRegistryKeyValueSet(null, "Publisher", "Acme"));
            // Blank or null input gives false, even for two identical blanks, and writes no log
            // line.
            Assert.Equal(string.Empty, log.ToString());
        }

        [Fact]
        public void DottedAndUnparsableTextConvertToDoubles()
        {
            // "2.1.3" keeps its first dot only and reads as 2.13.
            Assert.True(compare.IsValueGreaterAsDoubles("2.1.3", "2.12"));
            // 2.13 is below 2.14.
            Assert.False(compare.IsValueGreaterAsDoubles("2.1.3", "2.14"));

            // Unparsable text reads as 0.0, with a WARN line.
            Assert.True(compare.IsValueGreaterAsDoubles("abc", "-1"));
            Assert.True(compare.IsValueGreatherOrEqualAsDoubles("abc", "0"));
            Assert.Contains("WARN:", log.ToString());
        }

        /// <summary>
        /// The cases are: Completed set to 0, Completed absent, and the whole key absent. The
        /// stored 3.0 is well above 1.0, so only the completion state decides the result.
        /// </summary>
        [Theory]
        [InlineData(0, true)]
        [InlineData(null, true)]
        [InlineData(null, false)]
        public void IncompletePriorInstallIsNotNewer(object completed, bool keyExists)
        {
            if (keyExists)
            {
                WriteProduct("DisplayVersion", "3.0");
                // Null is skipped because SetValue rejects a null value, which leaves Completed
                // absent.
                if (completed != null) { WriteProduct("Completed", completed); }
            }

            Assert.False(compare.CheckForNewerDisplayVersion(productName, "1.0"));
        }

        [Fact]
        public void MissingRegistryValueIsLogged()
        {
            WriteProduct("Publisher", "  ");

            // A value made only of spaces counts as missing, the same as an absent value name or
            // an absent key.
            Assert.False(compare.IsRegistryKeyValueSet(UninstallPath + productName, "Publisher", "Acme"));
            Assert.False(compare.IsRegistryKeyValueSet(UninstallPath + productName, "Contact", "Acme"));
            Assert.False(compare.IsRegistryKeyValueSet(UninstallPath + productName + "-missing", "Publisher", "Acme"));
            Assert.Contains("WARN: Missing registry key value.", log.ToString());
            Assert.DoesNotContain("Unexpected", log.ToString());
        }

        [Fact]
        public void RegistryValueIgnoresCaseAndSurroundingSpaces()
        {
            WriteProduct("Publisher", " ACME Corp ");

            // Spaces around the path and the value name are ignored. The stored " ACME Corp "
            // matches "acme corp" despite its padding and case.
            Assert.True(compare.IsRegistryKeyValueSet(" " + UninstallPath + productName + " ", " Publisher ", "acme corp"));
            Assert.False(compare.IsRegistryKeyValueSet(UninstallPath + productName, "publisher", "acme corp"));
        }
    }
}
