/*
 * Runs wmic with "<class> get <property>" and returns the third line of its output, untrimmed, as
 * the value; callers trim it themselves.
 */
using System;
using Shared.Debug;
using Shared.Utility;

namespace Stratus.WindowsClient.SystemInformation
{
    public static class WMIHandler
    {
        public static string GetWMIInfo(string className, string propertyName)
        {
            var result = ProcessExecution.RunProcessAndGetOutput("wmic", $"{className} get {propertyName}");
            if (result == null)
            {
                return null;
            }
            var output = result.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

            // No output, or fewer than three lines, means there is no value line to read, so null
            // is returned.
            if(output.Length < 3)
            {
                return null;
            }
            return output[2];
        }
    }
}
