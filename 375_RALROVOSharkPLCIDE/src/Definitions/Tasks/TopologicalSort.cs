/*
 * Orders items so that each dependency comes before the item that needs it, using a depth-first
 * walk over a dependency function supplied by the caller, which receives args unchanged. The
 * visited map holds true while an item's dependencies are being walked and false once the item has
 * been added. Reaching an entry that is still true therefore means a cycle, and an
 * ArgumentException is thrown.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public class TopologicalSort
    {
        public static IList<T> Sort<T>(IEnumerable<T> source, Func<T, object, IEnumerable<T>> getDependencies, object args)
        {
            List<T> sorted = new List<T>();
            var visited = new Dictionary<T, bool>();

            foreach (var item in source)
            {
                Visit(item, getDependencies, args, sorted, visited);
            }

            return sorted;
        }

        /// <summary>
        /// For example, if A depends on B and B depends on C, visiting A recurses down to C first
        /// and produces C, B, A. Items already marked false are skipped, so a shared dependency
        /// appears only once.
        /// </summary>
        public static void Visit<T>(T item, Func<T, object, IEnumerable<T>> getDependencies, object args, List<T> sorted, Dictionary<T, bool> visited)
        {
            bool inProcess;
            var alreadyVisited = visited.TryGetValue(item, out inProcess);

            if (alreadyVisited)
            {
                if (inProcess)
                {
                    throw new ArgumentException("Cyclic dependency found.");
                }
            }
            else
            {
                visited[item] = true;

                var dependencies = getDependencies(item, args);
                if (dependencies != null)
                {
                    foreach (var dependency in dependencies)
                    {
                        Visit(dependency, getDependencies, args, sorted, visited);
                    }
                }

                visited[item] = false;
                sorted.Add(item);
            }
        }
    }
}
