using System;

using Installer.InstallerUtil;
using Installer.InstallerUtil.Cmd;

using Microsoft.Win32;

using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Security.Principal;


using NATIVETYPES = CompareExtensions.NativeTypes;

namespace CompareExtensions
{
    namespace NativeTypes
    {
        public class Compare
        {
            /// <summary>
            /// Check for string equality.
            /// Invariant culture, ignore case.
            /// </summary>
            /// <param name="FirstString"></param>
            /// <param name="SecondString"></param>
            /// <returns></returns>
            public bool IsStringEqualWithInvariantCultureIgnoreCase(string FirstString, string SecondString)
            {
                return IsStringEqual(FirstString, SecondString,StringComparison.InvariantCultureIgnoreCase);
            }

            /// <summary>
            /// Check for string equality.
            /// Ordinal check (sometimes referred to as 'binary'), ignore case.
            /// </summary>
            /// <param name="FirstString"></param>
            /// <param name="SecondString"></param>
            /// <returns></returns>
            public bool IsStringEqualWithOrdinalIgnoreCase(string FirstString, string SecondString)
            {
                return IsStringEqual(FirstString, SecondString, StringComparison.OrdinalIgnoreCase);
            }


            /// <summary>
            /// Compare a source value with a target value.  Attempt to cast both values to double.  
            /// </summary>
            /// <param name="SourceComparisonValue">Value you want GT the target value.</param>
            /// <param name="TargetComparisonValue">Value you want LT the Source value</param>
            /// <returns>true if source value is greater than target value.</returns>
            public bool IsValueGreaterAsDoubles(string SourceComparisonValue, string TargetComparisonValue)
            {
                bool result = false;
                // If either string is null, empty or whitespace, the result is false and no
                // conversion happens. Unparsable text still converts to 0.0, so "abc" compared
                // with "-1" is greater.
                if (AreStringsComparable(SourceComparisonValue, TargetComparisonValue))
                {
                    double dSrcComparisonValue = CastStringToDouble(SourceComparisonValue);
                    double dTargetComparisonValue = CastStringToDouble(TargetComparisonValue);

                    result = IsGreater(dSrcComparisonValue, dTargetComparisonValue);
                }

                return result;
            }

            /// <summary>
            /// Compare a source value with a target value.  Attempt to cast both values to double.  
            /// </summary>
            /// <param name="SourceComparisonValue">Value you want GE the target value.</param>
            /// <param name="TargetComparisonValue">Value you want LE the Source value</param>
            /// <returns>true if source value is greater than or equal to the target value.</returns>
            public bool IsValueGreatherOrEqualAsDoubles(string SourceComparisonValue, string TargetComparisonValue)
            {
                bool result = false;
                // Same guard as the strict comparison: blank input gives false even where both
                // values would otherwise be equal.
                if (AreStringsComparable(SourceComparisonValue, TargetComparisonValue))
                {
                    double dSrcComparisonValue = CastStringToDouble(SourceComparisonValue);
                    double dTargetComparisonValue = CastStringToDouble(TargetComparisonValue);

                    result = IsGreaterOrEqual(dSrcComparisonValue, dTargetComparisonValue);
                }

                return result;
            }

            /// <summary>
            /// Compares the display version from the extension 'Sync' to the registry's version listed for the most prevalent (latest) installation.
            /// </summary>
            /// <param name="installProductName"></param>
            /// <param name="currentDisplayVersion"></param>
            /// <returns></returns>
            public bool CheckForNewerDisplayVersion(string installProductName, string currentDisplayVersion)
            {
                bool versionIsNewer = false;

                // The product name is appended directly to the Uninstall key path, so it must be
                // the exact subkey name.
                string UninstRegPath = string.Format("{0}{1}", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\", installProductName);

                GlobalLog.Log(GlobalLog.LogLevel.DEBUG, string.Format("searching registry for previous install ' {0} '", UninstRegPath));

                // Both registry reads run every time; the completed flag is not used to skip the
                // version read.
                bool priorInstallerCompleted = isPriorInstallComplete(UninstRegPath);
                bool displayVersionIsGreater = isDisplayVersionGreatherThanCurrent(UninstRegPath, currentDisplayVersion);

                GlobalLog.Log(GlobalLog.LogLevel.DEBUG, string.Format("ProductName:'{0}',  CurrentDisplayVersion:'{1}'", installProductName, currentDisplayVersion));
                GlobalLog.Log(GlobalLog.LogLevel.DEBUG, string.Format("priorInstallerCompleted '{0}',   versionIsNewer: '{1}'", priorInstallerCompleted, displayVersionIsGreater));

                // Only a prior install whose "Completed" value parses to exactly 1 can produce
                // true, whatever the installed version is.
                if ((priorInstallerCompleted && displayVersionIsGreater)) { versionIsNewer = true; }
                return versionIsNewer;
            }

            /// <summary>
            /// Searches HKEY_LOCAL_MACHINE at the provided path 'keyPath', compares the value at 'keyName' with a provided 'expectedValue'.
            /// </summary>
            /// <param name="keyPath">The path within HKEY_LOCAL_MACHINE to drill-down to</param>
            /// <param name="keyName">The item under the path to search for a given VALUE</param>
            /// <param name="expectedValue">The expected value found under the KEYNAME</param>
            /// <returns></returns>
            public bool IsRegistryKeyValueSet(string keyPath, string keyName, string expectedValue)
            {
                bool result = false;

                try
                {
                    // If any argument is null, the method returns false without logging anything.
                    if (null != keyPath && null != keyName && null != expectedValue)
                    {
                        string keyValue = getValueFromHKEYLocalMachine(keyPath.Trim(), keyName.Trim());

                        // A value that is present but holds only whitespace is treated as missing.
                        if (!string.IsNullOrWhiteSpace(keyValue)) //found key path & key name
                        {
                            // The comparison ignores case and surrounding whitespace, using the
                            // current culture's upper-casing.
                            result = (keyValue.Trim().ToUpper() == expectedValue.Trim().ToUpper());

                            if (!result)
                            {
                                GlobalLog.Log(GlobalLog.LogLevel.WARN, string.Format("Unexpected registry key value.  Path {0}, Name {1}, Expected Value: {2}.  Actual Value: {3}", keyPath, keyName, expectedValue, keyValue));
                            }
                        }
                        else
                        {
                            GlobalLog.Log(GlobalLog.LogLevel.WARN, string.Format("Missing registry key value.  Path {0}, Name {1}, Expected Value: {2}.", keyPath, keyName, expectedValue));
                        }
                    }
                }
                catch (Exception ex)
                {
                    GlobalLog.Log(GlobalLog.LogLevel.WARN, string.Format("Error found in verifying registry key value.  Path {0}, Name {1}, Expected Value: {2}.  Message: {3}", keyPath, keyName, expectedValue, ex.Message));
                    result = false;
                }

                return result;
            }



            /// <summary>
            /// A missing DisplayVersion reads as 0.0, so with a current version that is also
            /// missing or unparsable, the result is true because 0.0 &gt;= 0.0.
            /// </summary>
            private bool isDisplayVersionGreatherThanCurrent(string UninstRegPath, string currentDisplayVersion)
            {
                bool displayVersionIsGreater = false;

                string DisplayVersion = getValueFromHKEYLocalMachine(UninstRegPath, "DisplayVersion");

                double displayVersion = CastStringToDouble(DisplayVersion);
                double currVersion = CastStringToDouble(currentDisplayVersion);

                // Uses greater-or-equal, so an installed version equal to the current one also
                // counts as newer.
                displayVersionIsGreater = IsGreaterOrEqual(displayVersion, currVersion);

                // Two dotted versions compare part by part instead, so 2.10 is newer than 2.9.
                Version installedVersion, givenVersion;
                if (TryParseVersion(DisplayVersion, out installedVersion) && TryParseVersion(currentDisplayVersion, out givenVersion))
                {
                    displayVersionIsGreater = (installedVersion >= givenVersion);
                }

                return displayVersionIsGreater;
            }

            /// <summary>
            /// Parses a dotted version such as "2.10.1", reading a part that is left out as 0, so "2.1" equals "2.1.0".
            /// </summary>
            private bool TryParseVersion(string versionString, out Version version)
            {
                Version parsedVersion;
                bool isVersion = Version.TryParse(versionString, out parsedVersion);

                version = (isVersion ? new Version(parsedVersion.Major, parsedVersion.Minor, Math.Max(parsedVersion.Build, 0), Math.Max(parsedVersion.Revision, 0)) : null);
                return isVersion;
            }

            private bool isPriorInstallComplete(string UninstRegPath)
            {
                bool isPriorInstallComplete = false;

                string CompletedValue = getValueFromHKEYLocalMachine(UninstRegPath, "Completed");
                // If TryParse fails, completed is 0, so a missing or non-numeric value means not
                // complete.
                int completed; int.TryParse(CompletedValue, out completed);
                isPriorInstallComplete = (completed == 1);

                return isPriorInstallComplete;
            }

            /// <summary>
            /// Returns an empty string when the key or the value name is missing, so callers cannot
            /// tell a missing value from one stored as empty text. The value name is checked
            /// against GetValueNames with a case-sensitive match.
            /// </summary>
            private string getValueFromHKEYLocalMachine(string keyPath, string KeyName)
            {
                string returnVal = string.Empty;


                RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath);
                if (key != null)
                {
                    if (key.GetValueNames().Contains(KeyName))
                    {
                        // Non-string values are turned into text with ToString, so a DWORD 1
                        // becomes "1".
                        returnVal = key.GetValue(KeyName).ToString();
                    }
                    // Close and Dispose are skipped if GetValueNames or GetValue throws, so the
                    // handle is only released on the normal path.
                    key.Close();
                    key.Dispose();
                }

                return returnVal;

            }


            /// <summary>
            /// Empty, null, unparsable and overflowing text all map to 0.0, so such a value
            /// compares equal to any other value that failed to convert.
            /// </summary>
            private double CastStringToDouble(string valueToCast)
            {
                double returnValue = 0.0;

                try
                {
                    if (!string.IsNullOrEmpty(valueToCast))
                    {
                        returnValue = Convert.ToDouble(RemoveInvalidDotsFromString(valueToCast), CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        returnValue = 0.0;
                    }
                }
                catch (Exception ex)
                {
                    // Only format and overflow failures are turned into 0.0 and logged; any other
                    // exception is swallowed and the method still returns 0.0.
                    if (ex is FormatException || ex is OverflowException)
                    {
                        GlobalLog.Log(GlobalLog.LogLevel.WARN, string.Format(" in {0}: \r\n{1} \rn {2}", "CastStringToDouble", ex.Message, ex.StackTrace));
                        returnValue = 0.0;
                    }
                }

                return returnValue;
            }


            private string RemoveInvalidDotsFromString(string stringToClean)
            {
                string result = string.Empty;

                string[] splitvalues = stringToClean.Split('.');
                bool isFirstValue = true;

                foreach (string str in splitvalues)
                {
                    result += (isFirstValue ? string.Format("{0}.", str) : str);
                    isFirstValue = false;

                }

                GlobalLog.Log(GlobalLog.LogLevel.TRACE, string.Format("Converted string to double  {0} ", result));
                return result;
            }

            /// <summary>
            /// Compare two double values: true if the source value is greater than the target value.
            /// </summary>
            /// <param name="sourceComparisonValue"></param>
            /// <param name="targetComparisonValue"></param>
            /// <returns></returns>
            private bool IsGreater(double sourceComparisonValue, double targetComparisonValue)
            {
                // If either value is NaN, this comparison is false, so the method returns true.
                if (sourceComparisonValue <= targetComparisonValue) { return false; }

                return true;
            }

            /// <summary>
            /// Compare two double values: true if the source value is greater than or equal to the target value.
            /// </summary>
            /// <param name="sourceComparisonValue"></param>
            /// <param name="targetComparisonValue"></param>
            /// <returns></returns>
            private bool IsGreaterOrEqual(double sourceComparisonValue, double targetComparisonValue)
            {
                // If either value is NaN, this comparison is false, so the method returns true.
                if (sourceComparisonValue < targetComparisonValue) { return false; }

                return true;
            }

            private bool IsStringEqual(string firstString, string secondString, StringComparison comparisonType)
            {
                bool result = false;
                // Null or blank on either side gives false, so two whitespace-only strings are
                // never equal.
                if (AreStringsComparable(firstString, secondString))
                {
                    result = firstString.Equals(secondString, comparisonType);
                }

                return result;
            }


            /// <summary>
            /// Checks to ensure that two strings are comparable.  May be used as a check for all 'Compare' related methods.
            /// </summary>
            /// <param name="firstString"></param>
            /// <param name="secondString"></param>
            /// <returns></returns>
            private bool AreStringsComparable(string firstString, string secondString)
            {
                if (checkForWhiteSpaceOrNulls(firstString) || checkForWhiteSpaceOrNulls(secondString))
                {
                    return false;
                }
                return true;
            }

            private bool checkForWhiteSpaceOrNulls(string valueToCheck)
            {
                if (string.IsNullOrWhiteSpace(valueToCheck)) return true;

                return false;
            }
        }
    }
}
