/*
 * Turns model objects into dotted full names and builds functions that cut a display name out of
 * such a name. GetFullPath follows the object's kind and resolves HMI links recursively through
 * their target. CreateGenerator returns a closure for the chosen mode; its position and count
 * arguments are checked once, when the closure is built, and the closure returns null for a null
 * name. Positions are 1-based, and "from right" counts 1 as the last character or part.
 */
using System;
using System.Collections.Generic;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;

using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    public static class NamesGenerator
    {
        public enum GeneratorModeEnum
        {
            NameOnly,

            FullName,

            CharsFromLeft,
            CharsFromRight,

            PartsFromLeft,
            PartsFromRight
        }

        /// <summary>
        /// Names are split into parts on '.' and joined back with ".", so a slice keeps its
        /// original separators.
        /// </summary>
        private static readonly char[] NameSeparators = new[] { '.' };

        /// <summary>
        /// Returns null for null or unsupported objects. A linked gadget with a target resolves
        /// that target by recursion, and one without a target falls back to the stored path of an
        /// IHmiPathLink.
        /// </summary>
        public static string GetFullPath(object obj)
        {
            if (obj == null)
            {
                return null;
            }

            CodeModel.VariableModel var = null;

            if (obj is CodeModel.VariableModel)
            {
                var = obj as CodeModel.VariableModel;
            }
            else if(obj is LibraryElement)
            {
                return (obj as LibraryElement).GetFullNamePlain();
                
            }
            else if (obj is FbdNode)
            {
                var = (obj as FbdNode).GetVariableModel(null).Element;
            }
            else if (obj is IHmiLinkedGadget)
            {
                IHmiLinkBase hmiLink = (obj as IHmiLinkedGadget).Link;
                if (hmiLink != null)
                {
                    object linkedObject = hmiLink.TargetObject;
                    if (linkedObject != null)
                    {
                        return GetFullPath(linkedObject);
                    }
                    else if (hmiLink is IHmiPathLink)
                    {
                        Compiler.Utilities.IIdentifier path = ((IHmiPathLink)hmiLink).FullPath;
                        if (path != null)
                        {
                            return path.Value;
                        }
                    }
                }
                return null;
            }
            else
            {
                return null;
            }
            // Reached only from the VariableModel and FbdNode branches; every other branch returns
            // directly.
            return var.FullPath;
        }

        /// <summary>
        /// firstChar and charCount are ignored for NameOnly and FullName, and mean first part and
        /// part count in the parts modes. Invalid values throw ArgumentException here, not when the
        /// returned function runs.
        /// </summary>
        public static Func<string, string> CreateGenerator(GeneratorModeEnum mode, int firstChar, int charCount)
        {
            switch (mode)
            {
                case GeneratorModeEnum.NameOnly:
                    return CreateNameOnlyGenerator();

                case GeneratorModeEnum.FullName:
                    return CreateFullNameGenerator();

                case GeneratorModeEnum.CharsFromLeft:
                    return CreateCharsFromLeftGenerator(firstChar, charCount);

                case GeneratorModeEnum.CharsFromRight:
                    return CreateCharsFromRightGenerator(firstChar, charCount);

                case GeneratorModeEnum.PartsFromLeft:
                    return CreatePartsFromLeftGenerator(firstChar, charCount);

                case GeneratorModeEnum.PartsFromRight:
                    return CreatePartsFromRightGenerator(firstChar, charCount);

                default:
                    throw new NotSupportedException("Generator mode " + mode.ToString() + " not supported!");
            }
        }

        private static Func<string, string> CreateNameOnlyGenerator()
        {
            // Gives the last dot-separated part, e.g. "Main.Motor.Speed" gives "Speed".
            return CreatePartsFromRightGenerator(1, 1);
        }

        private static Func<string, string> CreateFullNameGenerator()
        {
            return name => name;
        }

        private static Func<string, string> CreateCharsFromLeftGenerator(int firstChar, int charCount)
        {
            if (firstChar < 1 || charCount < 0)
                throw new ArgumentException();

            // For example, "Main.Motor.Speed" with firstChar 6 and charCount 5 gives index 5 and
            // Substring(5, 5) = "Motor".
            int firstCharIndex = firstChar - 1;

            return name =>
            {
                if (name == null)
                {
                    return null;
                }

                // A start past the end gives an empty string, and a count that reaches the end is
                // cut to the remaining characters.
                return firstCharIndex < name.Length ? (firstCharIndex + charCount < name.Length ? name.Substring(firstCharIndex, charCount) : name.Substring(firstCharIndex)) : string.Empty;
            };
        }

        private static Func<string, string> CreateCharsFromRightGenerator(int firstChar, int charCount)
        {
            if (firstChar < 1 || charCount < 0)
                throw new ArgumentException();

            return name =>
            {
                if (name == null)
                {
                    return null;
                }

                int count = charCount;
                // Start index of the slice whose last character is firstChar from the right. For
                // example, length 16, firstChar 1 and count 5 give 11, so "Main.Motor.Speed"
                // yields "Speed".
                int position = name.Length - firstChar - count + 1;
                // A negative start means the slice would reach before the string, so the overhang
                // is taken off count. "Ab" with firstChar 1 and count 5 gives position -3 and
                // count 2, and returns "Ab"; a firstChar beyond the length drops count to 0 and
                // returns "".
                if (position < 0)
                {
                    count = Math.Max(0, count + position);
                    position = 0;
                }

                return position + count >= name.Length ? name.Substring(position) : name.Substring(position, count);
            };
        }

        private static Func<string, string> CreatePartsFromLeftGenerator(int firstPart, int partCount)
        {
            if (firstPart < 1 || partCount < 0)
                throw new ArgumentException();

            return name =>
            {
                if (name == null)
                {
                    return null;
                }

                // StringSplitOptions.None keeps empty parts, so "a..b" has three parts. Skip and
                // Take past the end simply return fewer parts.
                return string.Join(".", name.Split(NameSeparators, StringSplitOptions.None).Skip(firstPart - 1).Take(partCount));
            };
        }

        private static Func<string, string> CreatePartsFromRightGenerator(int firstPart, int partCount)
        {
            if (firstPart < 1 || partCount < 0)
                throw new ArgumentException();

            return name =>
            {
                if (name == null)
                {
                    return null;
                }

                // The cast selects the LINQ Reverse instead of the in-place Array.Reverse, which
                // returns void. Reversing twice keeps the parts in their original order, e.g.
                // firstPart 1 and partCount 2 on "Main.Motor.Speed" give "Motor.Speed".
                return string.Join(".", ((IEnumerable<string>)name.Split(NameSeparators, StringSplitOptions.None)).Reverse().Skip(firstPart - 1).Take(partCount).Reverse());
            };
        }
    }
}
