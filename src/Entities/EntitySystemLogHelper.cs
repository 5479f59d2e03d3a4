/*
 * Builds a path for a named file inside a fixed folder under the user's local application data,
 * creating that folder first when asked; an existing folder is left as it is.
 */
using System;
using System.IO;

namespace Carbon.Core.Entities
{
    public static class EntitySystemLogHelper
    {
        private const string kCarbonAppData = "Example Studio\\Carbon";

        public static string GetDefaultPath(string name, bool createDirectory = false)
        {
            string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), kCarbonAppData);
            if (createDirectory)
                Directory.CreateDirectory(directory);

            return Path.Combine(directory, name);
        }
    }
}
