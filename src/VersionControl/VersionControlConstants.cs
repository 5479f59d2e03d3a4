/*
 * Holds kDefaultChangelist, a mutable static field set to 0 that any code may reassign.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.VersionControl
{
    public class VersionControlConstants
    {
        public static int kDefaultChangelist = 0;

	}
}
