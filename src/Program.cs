/*
 * Parses the arguments, prints the header, then shows help (exit 0) or parse errors (exit -1), or
 * runs the update (exit 1 if it throws, 0 otherwise).
 */
using System;
using Plossum.CommandLine;

namespace UpdateDotNetConfig
{
    class Program
    {
        static int Main(string[] args)
        {
            ParseCmdLineOptions options = new ParseCmdLineOptions();
            CommandLineParser parser = new CommandLineParser(options);
            parser.Parse();

            Console.WriteLine(parser.UsageInfo.GetHeaderAsString(78));
            // Help is checked before errors, so help still shows when the required options are
            // missing.
            if (options.Help)
            {
                Console.WriteLine(parser.UsageInfo.GetOptionsAsString(78));
                return 0;
            }

            if (parser.HasErrors)
            {
                Console.WriteLine(parser.UsageInfo.GetErrorsAsString(78));
                return -1;
            }

            Updater updater = new Updater();

            try
            {
                updater.ProcessFragments(options.Fragments, options.Action);
            }
            catch(Exception)
            {
                // No message is printed here; Configuration.Save prints its own before rethrowing.
                return 1;
            }
            
            return 0;
        } // Main
    } // Program
}
