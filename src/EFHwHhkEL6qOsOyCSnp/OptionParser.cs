using System;
using System.Collections.Generic;
using System.IO;
using Mono.Options;

namespace EFHwHhkEL6qOsOyCSnp
{
    /// <summary>
    /// The command line parser of LaunchOptions, over Mono.Options' OptionSet. Its errors leave it
    /// as OptionParsing.OptionException, the type that LaunchOptions catches.
    /// </summary>
    public class OptionParser
    {
        private readonly OptionSet m_options = new OptionSet();

        /// <summary>
        /// Parses the arguments, calling the registered actions; returns the arguments that no
        /// option took.
        /// </summary>
        public List<string> r2sj6Ag8GB(IEnumerable<string> arguments)
        {
            try
            {
                return m_options.Parse(arguments);
            }
            catch (Mono.Options.OptionException e)
            {
                throw new OptionParsing.OptionException(e.Message, e.OptionName, e);
            }
        }

        public void MqUjQQW7pb<T>(string prototype, string description, Action<T> action)
        {
            m_options.Add(prototype, description, action);
        }

        public void mryj4H0laJ(string prototype, string description, Action<string> action)
        {
            m_options.Add(prototype, description, action);
        }

        public void VyHjPB11tq(TextWriter writer)
        {
            m_options.WriteOptionDescriptions(writer);
        }
    }
}
