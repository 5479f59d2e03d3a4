// A short tour of Carbon.Core as a caller uses it.
using System;
using Carbon.Core;

namespace Carbon.Core.Example
{
    public static class Program
    {
        public static void Main()
        {
            string encoded = Base64.Encode("Carbon.Core");
            Console.WriteLine("Base64: " + encoded + " -> " + Base64.Decode(encoded));
        }
    }
}
