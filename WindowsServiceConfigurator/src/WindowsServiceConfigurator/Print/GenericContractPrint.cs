using Shared.Debug;
using Shared.Service.Configurator.Contracts;
using System.Collections.Generic;

namespace WindowsServiceConfigurator.Print
{
    internal static class GenericContractPrint
    {
        /// <summary>
        /// Always returns one bulleted section with a single message chosen by contract.Success.
        /// Its name never matches the exit-code check in Program.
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
                        Name = "Success",
                        Items = new List<string> { contract.Success ? "Operation completed successfully." : "Operation failed." }
                    }
                }
            };
        }
    }
}
