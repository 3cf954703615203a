/*
 * Builds a randomly filled ServerConfiguration for tests: a given number of alarm points, then two
 * permission trees whose root folders are expanded at random. CreateAlarmPoints must run first,
 * because the tree builder picks its leaf points from the ids it records. One static Random drives
 * every choice, so instances differ and results are not repeatable.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Access.Tree;
using RALROVO.Core.Collections.Tree;
using RALROVO.AlarmServer.Shared.Definition;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.Data.Rights;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Access.Authentication;

namespace RALROVO.AlarmServer.Shared.Configuration.test
{
    public class ServerConfigurationTest : ServerConfiguration
    {
        private static Random rnd = new Random();

        /// <summary>
        /// Ids of the created points, in creation order; RecTreeBuilder draws its alarm leaves from
        /// this list.
        /// </summary>
        List<string> m_alarmsGuids = new List<string>();

        /// <summary>
        /// depth is the number of levels generated under each root folder; maxSubNodes is an
        /// exclusive upper bound on the children of each folder.
        /// </summary>
        public ServerConfigurationTest(int numAlarms, int depth, int maxSubNodes)
        {
            CreateAlarmPoints(numAlarms);

            PermissionItemTree<AlarmPointTreeItem> tree = new PermissionItemTree<AlarmPointTreeItem>
                ("Basic tree", "Super id 1.", true);

            TreeNode<AlarmPointTreeItem> rootFolder = new TreeNode<AlarmPointTreeItem>
                (new AlarmPointTreeItem("Power Centre"));
            RecTreeBuilder(rootFolder, depth, maxSubNodes);

            // Only the first root folder of the first tree gets permissions: View,
            // ChangeGenericState, Acknowledge and ChangeApplicationDependentData, all allowed for
            // the group Administrators.
            Permissions accessRightsTable1 = new Permissions();
            accessRightsTable1.Add(new AlarmPointPermissionItem(AlarmPointPermission.View, true));
            accessRightsTable1.Add(new AlarmPointPermissionItem(AlarmPointPermission.ChangeGenericState, true));
            accessRightsTable1.Add(new AlarmPointPermissionItem(AlarmPointPermission.Acknowledge, true));
            accessRightsTable1.Add(new AlarmPointPermissionItem(AlarmPointPermission.ChangeApplicationDependentData, true));
            rootFolder.Item.AddPermissions(new PermissionAssignment(new PermissionOwner(PermissionOwnerType.Group, "Administrators"), accessRightsTable1));
            tree.RootNodes.Add(rootFolder);

            TreeNode<AlarmPointTreeItem> rootFolder2 = new TreeNode<AlarmPointTreeItem>
                (new AlarmPointTreeItem("Other"));
            RecTreeBuilder(rootFolder2, depth, maxSubNodes);
            tree.RootNodes.Add(rootFolder2);

            AlarmTrees.Add(tree);

            /* Generating the tree. */
            PermissionItemTree<AlarmPointTreeItem> tree2 = new PermissionItemTree<AlarmPointTreeItem>
                ("Other tree", "super id2", true);

            TreeNode<AlarmPointTreeItem> node6 = new TreeNode<AlarmPointTreeItem>
                (new AlarmPointTreeItem("Other2"));
            RecTreeBuilder(node6, depth, maxSubNodes);
            tree2.RootNodes.Add(node6);

            TreeNode<AlarmPointTreeItem> node9 = new TreeNode<AlarmPointTreeItem>
                (new AlarmPointTreeItem("Other 3"));
            RecTreeBuilder(node9, depth, maxSubNodes);
            tree2.RootNodes.Add(node9);


            AlarmTrees.Add(tree2);
        }

        /// <summary>
        /// Index i of m_alarmsGuids matches the id just added only because the list starts empty,
        /// and the constructor calls this method once.
        /// </summary>
        private void CreateAlarmPoints(int n)
        {
            for (int i = 0; i < n; i++)
            {
                m_alarmsGuids.Add(Guid.NewGuid().ToString());
                AlarmPoints.Add(new AlarmPoint("Alarm " + i, new AlarmRecord(m_alarmsGuids[i], DateTime.UtcNow, DateTime.MinValue,
                    RALROVO.AlarmServer.Shared.Data.State.Acknowledged, AlarmCommand.NoCommand, RecordFlags.Updated, rnd.NextDouble(),
                    RecordKind.StateChange, "test", "admin", "submitter-instance", "submitter", Guid.Empty, "no-state", "no-tag", "xxx")));
            }
        }

        /// <summary>
        /// Returns at once for non-folder items, so alarm leaves never get children. Each child is
        /// either an alarm leaf or a folder named by its index, chosen with roughly even odds.
        /// Example: with depth 2, the root gets children, then each folder child gets children,
        /// then recursion stops at 0. maxSubNodes must not be negative. With zero alarm points,
        /// choosing a leaf throws when it indexes the empty id list.
        /// </summary>
        private void RecTreeBuilder(TreeNode<AlarmPointTreeItem> root, int depth, int maxSubNodes)
        {
            if (!root.Item.IsFolder)
                return;
            // Random.Next(maxSubNodes) returns a value from 0 to maxSubNodes minus 1, so a folder
            // may stay empty.
            int numSubNodes = rnd.Next(maxSubNodes);
            for (int i = 0; i < numSubNodes; i++)
            {
                if (rnd.NextDouble() > .5)
                {
                    root.SubNodes.Add(new TreeNode<AlarmPointTreeItem>(new AlarmPointTreeItem(AlarmPoints[m_alarmsGuids[rnd.Next(m_alarmsGuids.Count)]])));
                }
                else
                {
                    root.SubNodes.Add(new TreeNode<AlarmPointTreeItem>(new AlarmPointTreeItem(i.ToString())));
                }
            }
            // Decremented after this level is added; recursion continues only while levels remain.
            depth--;
            if (depth > 0)
            {
                foreach (TreeNode<AlarmPointTreeItem> node in root.SubNodes)
                {
                    RecTreeBuilder(node, depth, maxSubNodes);
                }
            }
        }
    }
}
