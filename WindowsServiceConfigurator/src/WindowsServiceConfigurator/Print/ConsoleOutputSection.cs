/*
 * One titled block of output lines. PrintMode defaults to Raw, which StatusContractPrint relies on
 * for its unprefixed status line.
 */
using System.Collections.Generic;

namespace WindowsServiceConfigurator.Print
{
    internal class ConsoleOutputSection
    {
        internal enum SectionPrintMode
        {
            Bullets, Raw
        }

        public string Name { get; set; }

        public List<string> Items { get; set; }

        public SectionPrintMode PrintMode { get; set; } = SectionPrintMode.Raw;
    }
}
