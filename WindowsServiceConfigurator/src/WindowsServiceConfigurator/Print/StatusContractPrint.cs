/*
 * Builds the printout for a status request: a Raw "Status" section holding the single status
 * string, followed by a bulleted "Errors" section when the contract carries errors. Because
 * ProcessCommand returns 78 when an "Errors" section has items, the presence of any error changes
 * the exit code.
 */
using Shared.Debug;
using Shared.Service.Configurator.Contracts;
using System.Collections.Generic;

namespace WindowsServiceConfigurator.Print
{
    internal static class StatusContractPrint
    {
        public static ConsoleOutput GetOutput(StatusContract contract)
        {
            Log.Debug($"Contract: {contract}");

            var sections = new List<ConsoleOutputSection>
            {
                ConnectionStatusSection(contract.Status)
            };

            // A null list and an empty list are both treated as no errors, so no empty "Errors"
            // heading appears and the exit code stays 0.
            if (contract.Errors != null && contract.Errors.Count > 0)
            {
                sections.Add(ErrorMessageSection(contract.Errors));
            }

            return new ConsoleOutput
            {
                Sections = sections
            };
        }

        /// <summary>
        /// PrintMode is left at its Raw default, so the status prints without a bullet.
        /// </summary>
        private static ConsoleOutputSection ConnectionStatusSection(string status)
        {
            return new ConsoleOutputSection
            {
                Name = "Status",
                Items = new List<string> { status }
            };
        }

        private static ConsoleOutputSection ErrorMessageSection(List<string> errors)
        {
            return new ConsoleOutputSection
            {
                PrintMode = ConsoleOutputSection.SectionPrintMode.Bullets,
                Name = "Errors",
                Items = errors
            };
        }
    }
}
