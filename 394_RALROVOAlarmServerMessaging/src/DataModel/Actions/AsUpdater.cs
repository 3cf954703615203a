/*
 * When called with the "tree_updater" stamp set, Do rebuilds the document's alarm server
 * configuration for its client and clears the stamp, so the work runs once per request. It drops
 * private alarm points whose channel is gone. It creates any missing points for current channels
 * and for the fixed connection-error, is-alive and evaluation checks. It then places all of them
 * in the client's branch of the "clients" alarm tree, using CreateTree and AddPermissions for that
 * step. The document version is incremented at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using RALROVO.AlarmServer.Messaging.Definition;
using RALROVO.AlarmServer.Shared;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.Data.Rights;
using RALROVO.AlarmServer.Shared.Definition;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Control;
using RALROVO.DataModel;
using RALROVO.Core.Access.Tree;
using RALROVO.Core.Collections.Tree;

namespace RALROVO.AlarmServer.Messaging.DataModel.Actions
{
  public class AsUpdater
  {
    private readonly ConfigurationDocument m_Document;

    public AsUpdater(ConfigurationDocument doc)
    {
      m_Document = doc;
    }

    public void Do()
    {
      // Both parts are used below; if either is missing, nothing is changed and the stamp stays
      // set.
      if (m_Document.AlarmServerConfiguration == null || m_Document.ClientDefinition == null)
      {
        return;
      }

      var tree_updater = ConfigurationMetadataView.GetMetadataFor(m_Document).GetAddStampedMetadata<object>("tree_updater");
      // With no stamp value the method returns without touching the document.
      if (tree_updater.Value == null)
      {
        return;
      }

      // The stamp is cleared before any work, so a later call does nothing until it is set again,
      // even if this run throws further on.
      tree_updater.Value = null;

      // Channels are collected afresh and then read, so the list reflects the document as it is
      // now.
      VisitorActions.ChannelsVisitor.Collect(m_Document);
      var channels = VisitorActions.ChannelsVisitor.Get(m_Document);
      var dict = new Dictionary<string, AlarmPoint>();
      // Calling the id builders with an empty name gives the bare prefixes; e.g. the point for
      // channel A has the channel prefix followed by A.
      var idprefix = m_Document.ClientDefinition.GetPrivateApId("");
      var idchannelprefix = m_Document.ClientDefinition.GetChannelApId("");
      var iderrorprefix = m_Document.ClientDefinition.GetInternalErrorApId("");

      // Private alarm points with no matching channel, other than the fixed checks, are dropped;
      // e.g. "<channelprefix>A" stays while channel A exists.
      var obsolete = m_Document.AlarmServerConfiguration.
        AlarmPoints.
        GetAllAlarmPoints().
        GroupJoin(channels, a => a.Id, chan => idchannelprefix + chan.Id, (a, chans) => new { AlarmPoint = a, Channels = chans }).
        Where(a => a.AlarmPoint.Id.StartsWith(idprefix) && a.Channels.Count() == 0 &&
          a.AlarmPoint.Id != idprefix + m_Document.ClientDefinition.ClientAsConnectionError &&
          a.AlarmPoint.Id != idprefix + "is-alive" &&
          a.AlarmPoint.Id != iderrorprefix + "evaluation").
        Select(a => a.AlarmPoint).
        ToArray();

      // The query was materialized with ToArray, so removing points here does not alter a sequence
      // still being enumerated.
      foreach (var ap in obsolete)
      {
        m_Document.AlarmServerConfiguration.AlarmPoints.Remove(ap.Id);
      }

      // The index is filled after removal, so it holds only surviving points; a repeated id keeps
      // the last point seen.
      foreach (var ad in m_Document.AlarmServerConfiguration.AlarmPoints.GetAllAlarmPoints())
      {
        dict[ad.Id] = ad;
      }

      // Defaults for newly created points; this one dictionary is shared by several entries but
      // only read, each pair being copied into a new MetadataItem.
      var emptyMetadata =  new Dictionary<string, string>() 
      {
        {"msg.sms.on", "0"},
        {"msg.sms.off", "0"},
        {"msg.dlg.show", "1"},
        {"msg.sms.enabled", "1"}
      };

      // Each channel maps to its short id, its full channel alarm point id and the default
      // metadata.
      var channelsToCheck = channels.Select(x => new
      {
        ShortId = x.Id,
        Id = idchannelprefix + x.Id,
        Meta = emptyMetadata
      });
      // The fixed checks use the same anonymous shape as the channel entries, so the two can be
      // concatenated; is-alive also carries the client full id for the activity check.
      var toCheck = new[]{
        new {
          ShortId = m_Document.ClientDefinition.ClientAsConnectionError,
          Id = idprefix + m_Document.ClientDefinition.ClientAsConnectionError,
          Meta = emptyMetadata
        },
        new {
          ShortId = "evaluation",
          Id = iderrorprefix + "evaluation",
          Meta = emptyMetadata
        },
        new {
          ShortId = "is-alive",
          Id = idprefix + "is-alive",
          Meta = new Dictionary<string, string>()
          {
            {"msg.sms.on", "0"},
            {"msg.sms.off", "0"},
            {"msg.dlg.show", "1"},
            {"msg.sms.enabled", "1"},
            {"system.client.activity.check.name", m_Document.ClientDefinition.ClientFullId}
          }
        }
      };

      foreach (var tcheck in channelsToCheck.Concat(toCheck).ToArray())
      {
        // Only missing points are created; an existing point keeps its metadata unchanged.
        if (!dict.ContainsKey(tcheck.Id))
        {
          var alarmPoint = new AlarmPoint(tcheck.ShortId, new AlarmRecord { Id = tcheck.Id });
          foreach (var m in tcheck.Meta)
          {
            alarmPoint.Metadata.Set(new MetadataItem(m.Key, m.Value));          
          }
          m_Document.AlarmServerConfiguration.AlarmPoints.Add(alarmPoint);
          // Adding the new point to the index means every dict lookup in the tree step below finds
          // its key.
          dict[tcheck.Id] = alarmPoint;
        }
      }

      // CreateTree returns the existing "clients" tree or a newly added one.
      var tree = CreateTree();
      // Nodes are compared by Path only; e.g. two items both with Path "is-alive" count as the
      // same node.
      Func<AlarmPointTreeItem, AlarmPointTreeItem, bool> dlg = (x, y) => x.Path == y.Path;

      // Builds the client type node, carrying full permissions for two groups, then the client id
      // node below it; the chained steps hang the fixed checks and two sub-branches under that.
      tree.
        BuildNode(AddPermissions(new AlarmPointTreeItem(m_Document.ClientDefinition.ClientType)), dlg).
        BuildNode(new AlarmPointTreeItem(m_Document.ClientDefinition.ClientId), dlg).
        Clean().
        Do(x =>
        {
          var node = new AlarmPointTreeItem
                      {
                        Path = m_Document.ClientDefinition.ClientAsConnectionError,
                        AlarmPoint = dict[idprefix + m_Document.ClientDefinition.ClientAsConnectionError]
                      };
          x.BuildNode(node, dlg);
        }).
        Do(x =>
        {
          var node = new AlarmPointTreeItem
                      {
                        Path = "is-alive",
                        AlarmPoint = dict[idprefix + "is-alive"]
                      };
          x.BuildNode(node, dlg);
        }).
        Do(x =>
        {
          // Channel leaves go under the client channels branch, one per collected channel, each
          // bound to the point ensured above.
          x.BuildNode(new AlarmPointTreeItem(m_Document.ClientDefinition.ClientChannels), dlg).Clean().Do(xx =>
          {
            foreach (var chan in channels)
            {
              var node = new AlarmPointTreeItem
                          {
                            Path = chan.Id,
                            AlarmPoint = dict[idchannelprefix + chan.Id]
                          };
              xx.BuildNode(node, dlg);
            }
          });


          // The evaluation check sits under the internal error branch.
          x.BuildNode(new AlarmPointTreeItem(m_Document.ClientDefinition.ClientInternalError), dlg).Clean().Do(xx =>
          {
            var node = new AlarmPointTreeItem
                        {
                          Path = "evaluation",
                          AlarmPoint = dict[iderrorprefix + "evaluation"]
                        };
            xx.BuildNode(node, dlg);           
          });
        });

      // The version is bumped once, after all changes.
      m_Document.IncrementVersion();
    }

    private AlarmPointTreeItem AddPermissions(AlarmPointTreeItem node)
    {
      // Each group gets its own deep copies of every available permission prototype, all set to
      // allowed, so the prototypes themselves stay unchanged.
      var assignment = new PermissionAssignment(new PermissionOwner(PermissionOwnerType.Group, "Administrators"), new Permissions());
      foreach (var item in AlarmPointPermissionItem.AllAvailablePermissionItemPrototypes)
      {
        var new_item = item.DeepClone();
        new_item.Allow = true;
        assignment.Permissions.Add(new_item);
      }

      node.AddPermissions(assignment);

      // The Clients group receives the same full set, built from fresh clones.
      assignment = new PermissionAssignment(new PermissionOwner(PermissionOwnerType.Group, "Clients"), new Permissions());
      foreach (var item in AlarmPointPermissionItem.AllAvailablePermissionItemPrototypes)
      {
        var new_item = item.DeepClone();
        new_item.Allow = true;
        assignment.Permissions.Add(new_item);
      }

      node.AddPermissions(assignment);


      return node;
    }

    private Tree<AlarmPointTreeItem> CreateTree()
    {
      var collection = m_Document.AlarmServerConfiguration.AlarmTrees;
      PermissionItemTree<AlarmPointTreeItem> tree = null;
      // The first tree named "clients" wins; any later one with that name is ignored.
      foreach (var item in collection.Items)
      {
        if (item.Name == "clients")
        {
          tree = item;
          break;
        }
      }

      // A missing tree is created and added to the configuration, so the next run finds it by
      // name.
      if (tree == null)
      {
        tree = new PermissionItemTree<AlarmPointTreeItem>("generated by Messaging editor","clients", true);
        m_Document.AlarmServerConfiguration.AlarmTrees.Add(tree);        
      }

      return tree;
    }

  }
}
