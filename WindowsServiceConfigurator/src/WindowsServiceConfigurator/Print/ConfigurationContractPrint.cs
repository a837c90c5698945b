/*
 * Turns the service's answer to a set request into printable sections: a bulleted "Success" list
 * first, then a bulleted "Failure" list, each added only when it has entries. With two successes
 * and one failure the output has two sections, in that order. When the contract has no results at
 * all, a single "Failure" section with one fixed message is used instead, so ContractPrinter
 * always gets at least one section. Neither section name is "Error" or "Errors", so ProcessCommand
 * returns 0 for this output whatever it contains.
 */
using Shared.Debug;
using Shared.Service.Configurator.Contracts;
using System.Collections.Generic;
using System.Linq;

namespace WindowsServiceConfigurator.Print
{
    internal static class ConfigurationContractPrint
    {
        public static ConsoleOutput GetOutput(ConfigurationResponseContract contract)
        {
            Log.Debug($"Contract: {contract}");

            var sections = new List<ConsoleOutputSection>();

            // Only each result's Response text is kept; the Success flag decides which list it
            // joins.
            var successes = contract
                .Results
                .FindAll(resultContract => resultContract.Success)
                .Select(resultContract => resultContract.Response)
                .ToList();

            if (successes.Count > 0)
            {
                sections.Add(SuccessSection(successes));
            }

            var failures = contract
                .Results
                .FindAll(resultContract => !resultContract.Success)
                .Select(resultContract => resultContract.Response)
                .ToList();

            if (failures.Count > 0)
            {
                sections.Add(FailureSection(failures));
            }

            // Both counts are zero only when Results was empty.
            if (successes.Count + failures.Count == 0)
            {
                Log.Info("No valid configuration option provided.");
                sections.Add(FailureSection(new List<string> { "No valid configuration option provided." }));
            }

            return new ConsoleOutput
            {
                Sections = sections
            };
        }

        private static ConsoleOutputSection SuccessSection(List<string> successes)
        {
            return new ConsoleOutputSection
            {
                PrintMode = ConsoleOutputSection.SectionPrintMode.Bullets,
                Name = "Success",
                Items = successes
            };
        }

        private static ConsoleOutputSection FailureSection(List<string> failures)
        {
            return new ConsoleOutputSection
            {
                PrintMode = ConsoleOutputSection.SectionPrintMode.Bullets,
                Name = "Failure",
                Items = failures
            };
        }
    }
}
