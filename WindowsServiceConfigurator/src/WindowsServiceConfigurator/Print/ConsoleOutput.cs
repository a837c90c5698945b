/*
 * Ordered list of sections that ContractPrinter writes; Print calls Last(), so it must hold at
 * least one.
 */
using System.Collections.Generic;

namespace WindowsServiceConfigurator.Print
{
    internal class ConsoleOutput
    {
        public List<ConsoleOutputSection> Sections { get; set; }
    }
}
