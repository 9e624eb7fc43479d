/*
 * Builds a bracketed "[File.Method]" label from a source path and a method name, taking the file
 * name after the last separator and dropping a .cs extension.
 */
using System;
using System.Net.Sockets;


namespace SollaLia.Foundation.Loggers
{
    public static class LoggerHelper
    {
        /// <summary>
        /// Type.Delimiter is '.', so ("C:\src\Foo.cs", "Bar") gives "[Foo.Bar]", and a null path
        /// gives "[.Bar]".
        /// </summary>
        public static string GetMethodName(string fileName, string methodName)
        {
            fileName = GetFileNameWithoutExtension(fileName);
            return $"[{fileName}{Type.Delimiter}{methodName}]";
        }

        private static string GetFileNameWithoutExtension(string path)
        {
            if (path != null)
            {
                int length = path.Length;
                int separatorIndex = length;
                // Scans back to the last '\', '/' or ':'; if none is found, separatorIndex ends at
                // -1 and the whole path is used. Example: "src/Foo.cs" has length 10 and its
                // separator at 3, giving Substring(4, 3) = "Foo". Other extensions are kept, so
                // "a/b.txt" gives "b.txt".
                while (--separatorIndex >= 0)
                {
                    char c = path[separatorIndex];
                    if (c == '\\' || c == '/' || c == ':')
                    {
                        break;
                    }
                }

                if (path.EndsWith(".cs"))
                {
                    return path.Substring(separatorIndex + 1, length - separatorIndex - 4);
                }

                return path.Substring(separatorIndex + 1, length - separatorIndex - 1);
            }

            return null;
        }
    }
}
