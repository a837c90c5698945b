using Shared.Debug;
using Shared.Service.Configurator.Contracts;
using System.Collections.Generic;

namespace WindowsServiceConfigurator.Print
{
    internal static class GenericContractPrint
    {
        /// <summary>
        /// Always returns one bulleted section with a single message chosen by contract.Success.
        /// A failure names it "Error", so Program exits with 78.
        /// </summary>
        public static ConsoleOutput GetOutput(GenericContract contract)
        {
            Log.Debug($"Contract: {contract}");

            return new ConsoleOutput
            {
                Sections = new List<ConsoleOutputSection>
                {
                    new ConsoleOutputSection
                    {
                        PrintMode = ConsoleOutputSection.SectionPrintMode.Bullets,
                        Name = contract.Success ? "Success" : "Error",
                        Items = new List<string> { contract.Success ? "Operation completed successfully." : "Operation failed." }
                    }
                }
            };
        }
    }
}
