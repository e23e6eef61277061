/*
 * Declares the options the command-line parser fills from the arguments: a required fragments
 * location, a required action and a help flag. The setters reject null or empty values by throwing
 * InvalidOptionValueException.
 */
using System;
using Plossum.CommandLine;

namespace UpdateDotNetConfig
{
    [CommandLineManager(ApplicationName = "\nUpdateDotNetConfig",
    Copyright = "Copyright(c) 2008 ZalveTor\n\n" +
                "C5: Copenhagen Comprehensive Collection Classes for CLI \n" +
                "Copyright(c) 2003-2007 Jane Doe and John Roe\n\n" +
                "Plossum CommandLine\n" +
                "Copyright(c) 2007 Sam Poe")]

    class ParseCmdLineOptions
    {
        string mFragments;

        /// <summary>
        /// MinOccurs = 1 makes the parser report an error when this option is absent.
        /// </summary>
        [CommandLineOption(Description = "Specifies fragments location",
            MinOccurs = 1)]
        public string Fragments
        {
            get
            {
                return mFragments;
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                    throw new InvalidOptionValueException(
                        "The location of fragments must not be empty.", false);
                mFragments = value;
            }
        }

        string mAction;

        /// <summary>
        /// Any non-empty text is accepted here; Updater treats only "remove" specially, and any
        /// other value adds or replaces entries.
        /// </summary>
        [CommandLineOption(Description = "Specifies the action [add, remove, replace]",
                                MinOccurs = 1)]
        public string Action
        {
            get
            {
                return mAction;
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                    throw new InvalidOptionValueException(
                        "The action must not be empty.", false);
                mAction = value;
            }
        }

        [CommandLineOption(Description = "Displays this help information")]
        public bool Help = false;
    }
}
