/*
 * Prints the stored configuration as one bulleted "Current Config" section, taking each entry's
 * Response text in order. An empty Configs list still prints the heading, and the section name
 * never triggers exit code 78.
 */
using Shared.Debug;
using Shared.Service.Configurator.Contracts;
using System.Collections.Generic;
using System.Linq;

namespace WindowsServiceConfigurator.Print
{
    internal static class StoredConfigurationContractPrint
    {
        public static ConsoleOutput GetOutput(StoredConfigurationContract contract)
        {
            Log.Debug($"Contract: {contract}");

            return new ConsoleOutput
            {
                Sections = new List<ConsoleOutputSection>
                {
                    new ConsoleOutputSection
                    {
                        PrintMode = ConsoleOutputSection.SectionPrintMode.Bullets,
                        Name = "Current Config",
                        Items = contract.Configs.Select(informationContract => informationContract.Response).ToList()
                    }
                }
            };
        }
    }
}
