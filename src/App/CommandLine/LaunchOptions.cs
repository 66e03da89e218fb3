/*
 * Parses launch arguments into a COM port number, a file name and several boolean switches, and
 * prints usage, error and serial-port listings to the console. The constructor registers each
 * option with an OptionParser, passing setter callbacks that write the private fields. It then
 * gives the arguments to the parser and sends the list the parser returns to Process, which may
 * take one leftover argument as the file name. So RegisterOptions must run before parsing, and
 * parsing before Process. The help output reads the parser built during construction, while the
 * static printers use only assembly metadata and resource strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using AssemblyInfo;
using EFHwHhkEL6qOsOyCSnp;
using Belsafen.Serial;
using OptionParsing;
using Startup;
using StringResources;

namespace App.CommandLine
{
    /// <summary>
    /// Encapsulates processing the command line.
    /// </summary>
    public partial class LaunchOptions
    {
        #region Fields

        /// <summary>
        /// Set either by the filename option or, in Process, by a lone leftover argument; stays
        /// null if neither supplies one.
        /// </summary>
        private string m_filename;
        private OptionParser m_options;
        /// <summary>
        /// Null until the port option is given; Process treats a port together with a file name as
        /// a complete set of inputs.
        /// </summary>
        private int? m_comPort;
        private bool m_hasConfigFile;
        private bool m_hasProfile;
        private bool m_hasOverride;
        /// <summary>
        /// Only ever set to true, by SetFactoryInstall after its value check passes.
        /// </summary>
        private bool m_factoryInstall;

        #endregion

        #region Private Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetFilename(string filename_)
        {
            this.m_filename = filename_;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetFilename()
        {
            return this.m_filename;
        }
        #endregion

        #region Properties

        public int? ComPort
        {
            get { return m_comPort; }
            private set { m_comPort = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetHasConfigFile()
        {
            return m_hasConfigFile;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetHasConfigFile(bool newValue_)
        {
            m_hasConfigFile = newValue_;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetHasProfile()
        {
            return m_hasProfile;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetHasProfile(bool newValue_)
        {
            m_hasProfile = newValue_;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetHasOverride()
        {
            return m_hasOverride;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetHasOverride(bool newValue_)
        {
            m_hasOverride = newValue_;
        }

        public bool FactoryInstall
        {
            get { return m_factoryInstall; }
            private set { m_factoryInstall = value; }
        }

        #endregion

        #region Constructor  
        /// <summary>
        /// Create a new instance of the LaunchOptions class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LaunchOptions(IEnumerable<string> args)
        {
            Bootstrap.Warmup();
            try
            {
                RegisterOptions();

                // The returned list goes to Process as leftover arguments; a null or empty list
                // leaves the parsed options as they are.
                List<string> extras = m_options.r2sj6Ag8GB(args);
                Process(extras);
            }
            catch (OptionException e)
            {
                // Rewraps a parse failure with a resource-formatted message and keeps the failing
                // option's name; an ApplicationException from Process is not caught here and
                // propagates unchanged.
                throw new OptionException(
                  string.Format(ResourceStrings.f2culSPJYK(10852), e.Message),
                                e.OptionName);
            }
        }
        #endregion

        #region Private Properties       
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Process(List<string> extras)
        {
            // Each early return leaves the leftovers unused: there are none, a profile or override
            // flag is set, or a port and a file name are both already set.
            if (extras == null || extras.Count < 1)
            {
                return;
            }
            if (GetHasProfile())
            {
                return;
            }
            if (GetHasOverride())
            {
                return;
            }
            if (ComPort.HasValue && GetFilename() != null)
            {
                return;
            }
            // Only a single leftover is accepted. For example, with no port, profile or override,
            // extras of a and b throw with both joined into the message. Extras of just a make a
            // the file name, replacing any name from the filename option.
            if (extras.Count != 1)
            {
                throw new ApplicationException(
                  string.Format(ResourceStrings.f2culSPJYK(10924),
                                string.Join(ResourceStrings.f2culSPJYK(11000), extras)));
            }
            SetExtraArgument(extras[0]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetExtraArgument(string argument)
        {
            // Goes through the same setter as the filename option, so both routes end in
            // m_filename.
            SetFilename(argument);
        }
        #endregion

        #region Output

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PrintFailure(object message)
        {
            Console.WriteLine();
            Console.WriteLine();
            // The message is concatenated as an object, so a null message prints as an empty
            // string.
            Console.WriteLine(AssemblyMetadata.GetProductAndVersion() + ResourceStrings.f2culSPJYK(11008));
            Console.WriteLine();
            Console.WriteLine(ResourceStrings.f2culSPJYK(11080) + message);
            Console.WriteLine();
            Console.WriteLine(string.Format(ResourceStrings.f2culSPJYK(11092), AssemblyMetadata.GetProductName()));
            Console.WriteLine();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PrintExceptionMessage(object exception)
        {
            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine(AssemblyMetadata.GetProductAndVersion() + ResourceStrings.f2culSPJYK(11172));
            Console.WriteLine();
            // The argument must be an Exception: anything else fails the cast with
            // InvalidCastException, and null throws NullReferenceException when Message is read.
            Console.WriteLine(ResourceStrings.f2culSPJYK(11244) + ((Exception)exception).Message);
            Console.WriteLine();
            Console.WriteLine(string.Format(ResourceStrings.f2culSPJYK(11256), AssemblyMetadata.GetEntryAssemblyFileName()));
            Console.WriteLine();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PrintNonEmptySettings()
        {
            Console.WriteLine();
            Console.WriteLine();
            // A SortedDictionary enumerates by key, so ports print in key order.
            SortedDictionary<string, string> ports = GarveNia2.FindPortDescriptions();
            // An empty result prints a notice, but the two header lines below still follow it.
            if (ports.Count == 0)
            {
                Console.WriteLine(ResourceStrings.f2culSPJYK(11928));
            }
            Console.WriteLine(ResourceStrings.f2culSPJYK(11976));
            Console.WriteLine(ResourceStrings.f2culSPJYK(12006));
            foreach (KeyValuePair<string, string> port in ports)
            {
                // Ports with a null or empty description print the key alone.
                if (!string.IsNullOrEmpty(port.Value))
                {
                    Console.WriteLine(string.Format(ResourceStrings.f2culSPJYK(12036), port.Key, port.Value));
                }
                else
                {
                    Console.WriteLine(port.Key);
                }
            }
            Console.WriteLine();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowHelp()
        {
            Console.WriteLine();
            Console.WriteLine(AssemblyMetadata.BuildSummary() + ResourceStrings.f2culSPJYK(12064));
            // OptionsHelp reads m_options, which exists only after the constructor has run
            // RegisterOptions.
            Console.WriteLine(OptionsHelp);
            Console.WriteLine(UsageText);
            Console.WriteLine();
        }

        private string OptionsHelp
        {
            get
            {
                using (StringWriter writer = new StringWriter())
                {
                    writer.WriteLine(ResourceStrings.f2culSPJYK(12070));
                    writer.WriteLine(ResourceStrings.f2culSPJYK(12090));
                    m_options.VyHjPB11tq(writer);
                    // A StringWriter keeps its buffer after Close, so ToString still returns the
                    // full text.
                    writer.Close();
                    return writer.ToString();
                }
            }
        }

        private static string UsageText
        {
            get
            {
                // 600 is only a starting capacity; the builder grows if the appended pieces are
                // longer.
                StringBuilder sb = new StringBuilder(600);
                sb.Append(ResourceStrings.f2culSPJYK(12110));
                sb.Append(ResourceStrings.f2culSPJYK(12204));
                sb.Append(ResourceStrings.f2culSPJYK(12298));
                sb.Append(ResourceStrings.f2culSPJYK(12462));
                sb.Append(ResourceStrings.f2culSPJYK(12690));
                sb.Append(ResourceStrings.f2culSPJYK(12926));
                sb.Append(ResourceStrings.f2culSPJYK(13162));
                return sb.ToString();
            }
        }

        #endregion

        #region Option registration

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RegisterOptions()
        {
            // A fresh parser is created on each call, so the six registrations below are the only
            // options it holds.
            m_options = new OptionParser();
            // The port option uses an int callback, and the filename and factory-install options
            // use string callbacks, through MqUjQQW7pb<T>. The three mryj4H0laJ registrations use
            // string callbacks that record only whether the value is non-null.
            m_options.MqUjQQW7pb<int>(ResourceStrings.f2culSPJYK(11434),
                                      ResourceStrings.f2culSPJYK(11450),
                                      new Action<int>(SetComPort));
            m_options.MqUjQQW7pb<string>(ResourceStrings.f2culSPJYK(11470),
                                         ResourceStrings.f2culSPJYK(11488),
                                         new Action<string>(SetFilenameArgument));
            m_options.mryj4H0laJ(ResourceStrings.f2culSPJYK(11538),
                                 ResourceStrings.f2culSPJYK(11552),
                                 new Action<string>(SetConfigFileFlag));
            m_options.MqUjQQW7pb<string>(ResourceStrings.f2culSPJYK(11618),
                                         ResourceStrings.f2culSPJYK(11644),
                                         new Action<string>(SetFactoryInstall));
            m_options.mryj4H0laJ(ResourceStrings.f2culSPJYK(11696),
                                 ResourceStrings.f2culSPJYK(11712),
                                 new Action<string>(SetProfileFlag));
            m_options.mryj4H0laJ(ResourceStrings.f2culSPJYK(11744),
                                 ResourceStrings.f2culSPJYK(11764),
                                 new Action<string>(SetOverrideFlag));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetFactoryInstall(string newValue_)
        {
            // The trimmed value must equal one exact resource string, so surrounding spaces are
            // ignored. Any other text throws an OptionException with a resource-supplied option
            // name, which the constructor then rewraps.
            if (newValue_.Trim() != ResourceStrings.f2culSPJYK(11786))
            {
                throw new OptionException(
                  string.Format(ResourceStrings.f2culSPJYK(11808), newValue_.Trim()),
                                ResourceStrings.f2culSPJYK(11908));
            }
            FactoryInstall = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetComPort(int port)
        {
            // Each call overwrites the previous value.
            ComPort = port;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetFilenameArgument(string newValue_)
        {
            SetFilename(newValue_);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetConfigFileFlag(string newValue_)
        {
            // True for any non-null value, including an empty string; a null value clears a flag
            // that was set earlier.
            SetHasConfigFile(newValue_ != null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetProfileFlag(string newValue_)
        {
            // Uses the same null test; a set profile flag makes Process ignore all leftover
            // arguments.
            SetHasProfile(newValue_ != null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetOverrideFlag(string newValue_)
        {
            // A set override flag likewise makes Process ignore the leftovers.
            SetHasOverride(newValue_ != null);
        }

        #endregion
    }
}
