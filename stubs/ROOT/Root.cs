// Stand-in for the embedding program's root object (ROOT.Root), which this library does not hold: only its log
// channel, which the config vars' range warnings name. The project's default log channel stands in for it.
using Carbon.Core.Utility.Logging;

namespace ROOT
{
    public static class Root
    {
        public static readonly Log.Channel Logs = Log.Channel.Default;
    }
}
