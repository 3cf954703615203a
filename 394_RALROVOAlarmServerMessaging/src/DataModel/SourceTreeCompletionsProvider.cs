/*
 * Supplies path completions for typed alarm point paths. UpdateForText picks the tree named
 * SelectedTreeName from CurrentAlarmServerTrees, works out the parent path of the typed text and
 * offers the Path of each sub node found there. The caller must set both public fields before any
 * completions can appear. It then reads HasCompletions, GetCompletions and CompletionListId, and
 * calls UpdateTextWithCompletion to put a chosen entry in place of the partly typed last segment.
 */
using RALROVO.Core.Collections.Tree;
using RALROVO.Controls.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using RALROVO.Core.Access.Tree;
using RALROVO.AlarmServer.Shared.Data;

namespace RALROVO.AlarmServer.Messaging.DataModel
{
    public class SourceTreeCompletionsProvider : ICompletionsProvider
    {
        private bool m_HasCompletions;
        private IEnumerable<string> m_Completions;

        /// <summary>
        /// Both fields start null. While either one is null, UpdateForText returns with no
        /// completions.
        /// </summary>
        public IList<PermissionItemTree<AlarmPointTreeItem>> CurrentAlarmServerTrees;
        public string SelectedTreeName;

        private string m_PathToLook; // path to look for in the next tree level
        private string m_OldPathToLook; // for completion list id counting

        /// <summary>
        /// Reset to -1 whenever an update ends without completions.
        /// </summary>
        private int m_ComId = -1; // completion list id for count completion items in a list
        private int m_AdviceIndex = -1; // -1 if nothing should be done.

        public SourceTreeCompletionsProvider()
        {
            CurrentAlarmServerTrees = null;
            SelectedTreeName = null;
            m_OldPathToLook = null;
        }

        public IEnumerable<string> GetCompletions()
        {
            return m_Completions;
        }

        public void UpdateForText(
              string inputText,
              int cursorPosition,
              TextChangedEventArgs args
              )
        {
            m_HasCompletions = false;
            m_Completions = null;
            m_AdviceIndex = -1;

            // Completions are offered only for text that starts with '/' and only when the cursor
            // is past position 0.
            if (cursorPosition == 0
                || inputText.Length < 1
                || inputText[0] != '/'
                || CurrentAlarmServerTrees == null
                || SelectedTreeName == null)
                return;

            string[] nodes = TreeNode<AlarmPointTreeItem>.ParsePath(inputText);

            // Rebuilds the parent path from every parsed node except the last one, which is the
            // segment still being typed. If ParsePath gives a, b and c, the path becomes "/a/b/".
            m_PathToLook = "/";
            for (int i = 0; i < nodes.Length - 1; i++)
            {
                m_PathToLook += nodes[i] + "/";
            }

            if (m_OldPathToLook != m_PathToLook)
            {
                m_ComId++;
            }

            // get matching tree
            PermissionItemTree<AlarmPointTreeItem> tree = null;
            // The loop has no break, so if two trees share the name, the last one is used.
            foreach (var t in CurrentAlarmServerTrees)
            {
                if (t.Name == SelectedTreeName)
                {
                    tree = t;
                }
            }

            if(tree != null)
            {
                IList<TreeNode<AlarmPointTreeItem>> matchingNodes = null;
                // Any exception from GetPathSubNodes is swallowed and leaves matchingNodes null,
                // so the call ends with no completions.
                try
                {
                    matchingNodes = tree.GetPathSubNodes(m_PathToLook, delegate(AlarmPointTreeItem x)
                    {
                        return x.Path;
                    });
                }
                catch (Exception)
                {
                }

                if (matchingNodes != null && matchingNodes.Count > 0)
                {
                    m_HasCompletions = true;
                    // Select is deferred, so the projection runs each time the caller enumerates
                    // the result of GetCompletions.
                    m_Completions = matchingNodes.Select(x => x.Item.Path);
                }
            }

            if (!m_HasCompletions)
                m_ComId = -1;
        }

        public bool HasCompletions
        {
            get
            {
                return m_HasCompletions;
            }
        }

        public void UpdateForSelection(string inputText, int cursorPosition)
        {

        }

        public string UpdateTextWithCompletion(
            string inputText,
            int cursorPosition,
            string completion)
        {
            inputText.Insert(cursorPosition, completion);

            // Replaces the text between the last '/' before the cursor and the cursor itself with
            // the completion. For "/ab/cd" with the cursor at 6, the slash is at 3, so "cd" is
            // removed and "xyz" is inserted at 4, giving "/ab/xyz". If there is no '/' before the
            // cursor, or the cursor is at 0, the text comes back unchanged.
            if (cursorPosition > 0)
            {
                int lastSep = inputText.Substring(0, cursorPosition).LastIndexOf('/');

                if (lastSep < cursorPosition && lastSep >= 0)
                {
                    if (lastSep + 1 < cursorPosition)
                    {
                        inputText = inputText.Remove(lastSep + 1, cursorPosition - 1 - lastSep);
                    }

                    inputText = inputText.Insert(lastSep + 1, completion);
                }
            }
            return inputText;
        }

        public int AdvisedCompletion
        {
            get
            {
                return m_AdviceIndex;
            }
        }

        public int CompletionListId
        {
            get
            {
                return m_ComId;
            }
        }
    }
}
