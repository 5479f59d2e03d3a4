// WtfException: thrown when a property path names a member that its declaration type does not hold.
using System;

namespace Carbon.Core
{
    public class WtfException : Exception
    {
    }
}
