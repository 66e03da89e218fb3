// Stand-in for the protected build's string store and start-up, which are not in the repository.
// Every text, format, switch name, file pattern and resource name of the program is read from that
// store by id; its texts stay hidden, so this stand-in answers a marker for each id instead: "#",
// the id, "." and a number drawn once per run. The number keeps every check against a hidden word
// (the factory password, the factory-install word) closed, since nobody can type it.
using System;

namespace StringResources
{
    public static class ResourceStrings
    {
        private static readonly int RunNumber = new Random().Next(100000, 1000000);

        public static string GetString(int id)
        {
            return "#" + id + "." + RunNumber;
        }

        public static string f2culSPJYK(int id)
        {
            return GetString(id);
        }
    }
}

namespace Startup
{
    /// <summary>
    /// The protected build's start-up hooks; there is nothing to start here.
    /// </summary>
    public static class Bootstrap
    {
        public static void Warmup()
        {
        }
    }
}

namespace Notifications
{
    public partial class MessageEventArgs
    {
        private static void Dk0290X71vHVRVHV1L(object instance)
        {
        }
    }
}

namespace Alpha.Controllers.GarveNia
{
    public partial class ProgrammerApp
    {
        private static void InitializeRuntime(object instance)
        {
        }
    }
}
