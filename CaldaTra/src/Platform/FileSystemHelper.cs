using System;
using System.Collections.Generic;
using System.Linq;

namespace CaldaTra.Platform
{
    /// <summary>
    /// These helpers clean up names before they are used as file or directory names.
    /// </summary>
    public static class FileSystemHelper
    {
        // Windows file systems have certain rules regarding naming directories and naming file names

        /// <summary>
        /// Replaces invalid characters from file names with the <see cref="InvalidReplacement"/>.
        /// </summary>
        public static readonly char InvalidReplacement = '_';

        /// <summary>
        /// Interop with Unity and a user's input. Defines invalid characters for Windows File names.
        /// </summary>
        public static HashSet<char> InvalidFileChars = new HashSet<char>()
        {
            '*', '|', ':', '<', '>', '?', '"', '+'
            , '[', ']', ';', '/', '\\',
        };

        /// <summary>
        /// Converts a file name to section out invalid characters.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string SanitizeInvalidFileNames(string fileName)
        {
            // InvalidFileChars
            string workingStr = fileName;
            // Every listed character is replaced one at a time, so "a:b?.txt" becomes "a_b_.txt".
            // A null fileName throws on the first Replace.
            foreach (char badChar in InvalidFileChars)
            {
                // Replace all bad chars with the replacement char.
                workingStr = workingStr.Replace(badChar, InvalidReplacement);
            }
            return workingStr;
        }
    }
}
