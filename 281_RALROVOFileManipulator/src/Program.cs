/*
 * Copies or moves one file, overwriting any existing target, and returns the outcome as the exit
 * code: 1 for copy, 2 for move, 254 for an unknown verb, and 255 with the exception printed on
 * failure.
 */
using System;
using System.IO;

namespace RALROVO.FileManipulator
{
    internal class Program
    {
        private static int Main(string[] args)
        {
            int retval;

            try {
                // A missing verb or path throws IndexOutOfRangeException, which is caught below
                // and gives 255; the verb matches in any letter case.
                switch (args[0].ToLower()){
                    case "copy":
                        CopyFile(args[1], args[2]);
                        retval = 1;
                        break;
                    case "move":
                        MoveFile(args[1], args[2]);
                        retval = 2;
                        break;
                    default:
                        retval = 254;
                        break;
                }
            } catch (Exception e) {
                Console.WriteLine(e.ToString());
                retval = 255;
            }
            return retval;
        }

        private static void MoveFile(string src, string dest)
        {
            // File.Move throws if dest exists, so an existing target is overwritten by a copy and
            // the source is deleted afterwards.
            if (File.Exists(dest))
            {
                File.Copy(src, dest, true);
                File.Delete(src);
                return;
            }
            // Reached only when no target exists, so the plain move has no file to collide with.
            File.Move(src, dest);
        }

        private static void CopyFile(string src, string dest)
        {
            File.Copy(src, dest, true);
        }
    }
}
