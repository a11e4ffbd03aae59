/*
 * Reads the driver table by running dism.exe with /Online /Get-Drivers /Format:list and turning
 * its text output into a dictionary. GetDriverInfs runs the process, keeps the non-empty output
 * lines and passes them to ParsingDismInfo, which walks them in blocks of seven lines and calls
 * CompareInfVersion when an inf name repeats. Each value is a two-item list of date then version,
 * holding the highest version seen for that key.
 */
using System;
using System.Collections.Generic;
using CCSharpUtils.Diagnostics;
using NLog;
using System.Diagnostics;
using System.IO;

namespace VALTELOR.Helper
{
    public static class DismHelper
    {
        private static NLog.ILogger _logger = LogManager.GetCurrentClassLogger();

        public static Dictionary<string, List<string>> GetDriverInfs()
        {
            Dictionary<string, List<string>> keyValuePairs = new Dictionary<string, List<string>>();
            // keyValuePairs is replaced only after parsing returns, so any exception in the run or
            // the parse is logged and the empty dictionary is returned.
            try
            {
                string dismPath = @"C:\windows\system32\dism.exe";
                string arguments = @"/Online /Get-Drivers /Format:list";

                ProcessStartInfo processStartInfo = CommonProcessStartInfo.GetRedirectAdminProcessWithSilentMode(dismPath, arguments, "");

                DotNetProcess dotNetProcess = new DotNetProcess();
                string outputText = "";
                dotNetProcess.StartProcess(processStartInfo, ref outputText);

                List<string> driverReadList = new List<string>();
                string message = null;
                StringReader reader = new StringReader(outputText);

                do
                {
                    message = reader.ReadLine();
                    // Blank lines are dropped, so the fixed offsets in ParsingDismInfo count only
                    // lines with text.
                    if (!String.IsNullOrEmpty(message)) driverReadList.Add(message);
                } while (!(message is null));

                //解析內容
                keyValuePairs = ParsingDismInfo(driverReadList);

            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Cannot get local *.inf information correctly.");
            }

            return keyValuePairs;
        }

        private static Dictionary<string, List<string>> ParsingDismInfo(List<string> readResult)
        {
            Dictionary<string, List<string>> keyValuePairs = new Dictionary<string, List<string>>();

            for (int i = 7; i < readResult.Count; i += 7)//每7個字取其內容
            {
                //重複或是self-publish至404
                if (!readResult[i].Contains("inf")) break;

                List<string> dateAndVersion = new List<string>();

                string driver = readResult[i];
                string date = readResult[i + 4];
                string version = readResult[i + 5];

                // Keeps the text after the colon and the space that follows it, so "Key : value"
                // becomes "value".
                driver = driver.Substring(driver.IndexOf(':') + 2);
                date = date.Substring(date.IndexOf(':') + 2);
                version = version.Substring(version.IndexOf(':') + 2);

                if (keyValuePairs.ContainsKey(driver))//若相同Key值要加入比較
                {
                    CompareInfVersion(keyValuePairs, dateAndVersion, driver, date, version);//比較版本號並做替換
                }
                else //else 寫入
                {
                    dateAndVersion.Add(date);
                    dateAndVersion.Add(version);

                    keyValuePairs.Add(driver, dateAndVersion);
                }
            }

            return keyValuePairs;
        }

        private static void CompareInfVersion(Dictionary<string, List<string>> keyValuePairs, List<string> dateAndVersion, string driver, string date, string version)
        {
            string oldVersion = keyValuePairs[driver][1];

            if (new Version(version) > new Version(oldVersion))
            {
                dateAndVersion.Add(date);
                dateAndVersion.Add(version);

                keyValuePairs[driver] = dateAndVersion;//replace the older version
            }
        }
    }
}
