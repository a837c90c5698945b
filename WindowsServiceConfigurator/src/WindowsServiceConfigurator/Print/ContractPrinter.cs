/*
 * Writes a ConsoleOutput to standard output: a leading blank line, then for each section a
 * bracketed upper-case heading and its items, with a blank line between sections but none after
 * the last. The ColoredConsole alias is plain System.Console.
 */
namespace WindowsServiceConfigurator.Print
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ColoredConsole = System.Console;

    internal static class ContractPrinter
    {
        public static void Print(ConsoleOutput consoleOutput)
        {
            PrintHeadingMargin();

            // Compared by reference below, so the trailing margin is skipped only after this exact
            // object.
            ConsoleOutputSection lastSection = consoleOutput.Sections.Last();

            foreach (var section in consoleOutput.Sections)
            {
                PrintHeading(section.Name);
                PrintSections(section.Items, section.PrintMode);

                if (section != lastSection)
                {
                    PrintHeadingMargin();
                }
            }
        }

        private static void PrintHeading(string name)
        {
            // "Success" prints as "[  SUCCESS  ]"; Name must not be null, and every section built
            // in the Print folder sets one.
            PrintLine($"[  {name.ToUpper()}  ]");
        }

        private static void PrintSections(IEnumerable<string> sectionItems, ConsoleOutputSection.SectionPrintMode printMode)
        {
            foreach (string item in sectionItems)
            {
                PrintBullet(item, printMode);
            }
        }

        private static void PrintBullet(string line, ConsoleOutputSection.SectionPrintMode printMode)
        {
            switch (printMode)
            {
                // A null item here prints as "- ", because string concatenation treats null as
                // empty.
                case ConsoleOutputSection.SectionPrintMode.Bullets:
                    PrintLine("- " + line);
                    break;

                case ConsoleOutputSection.SectionPrintMode.Raw:
                default:
                    // Raw mode writes the item as is, and null becomes an empty line.
                    PrintLine(line ?? "");
                    break;
            }
        }

        private static void PrintHeadingMargin()
        {
            PrintLine("");
        }

        private static void PrintLine(string output)
        {
            ColoredConsole.WriteLine(output);
        }
    }
}
