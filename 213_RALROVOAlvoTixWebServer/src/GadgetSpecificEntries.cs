using System;
using System.Xml;
using System.Collections;

namespace RALROVO.AlvoTix.WebServer
{
  internal class GadgetSpecificEntries
  {
    private RefreshersManager mRefreshersManager = null;
    /// <summary>
    /// Maps a lowercased variable name to its GraphHistoryList.
    /// </summary>
    private Hashtable mGraphHistories = null;

    public GadgetSpecificEntries(RefreshersManager refreshersManager, string fileName)
    {
      mRefreshersManager = refreshersManager;

      // Lists of graph variables will be extracted later;
      mGraphHistories = new Hashtable();
      try
      {
        XmlDocument doc = new XmlDocument();
        doc.Load(fileName);
        // Nothing is loaded unless the root element is "touch-gadgets-info".
        if (doc.DocumentElement.LocalName == "touch-gadgets-info")
        {
          foreach (XmlNode gadgetsSection in doc.DocumentElement.ChildNodes)
          {
            if (gadgetsSection.LocalName == "gadgets")
            {
              foreach (XmlNode gadget in gadgetsSection.ChildNodes)
              {
                if (gadget.LocalName == "g")
                {
                  // Only gadgets whose gType, in this namespace, is "graph" produce entries; other
                  // types are ignored.
                  string gType = RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.StringFromXMLAttribute(gadget.Attributes["gType", "http://dev.jalmedor.net/xml/esghmi"]);
                  switch (gType)
                  {
                    case "graph":
                      CreateGraphEntries(gadget);
                      break;
                  }
                }
              }
            }
          }
        }
      }
      catch { }
    }

    /// <summary>
    /// Makes two passes over the graph's child nodes. Pass 0 reads samplingInterval and duration
    /// and computes Step; pass 1 registers the variables with that Step. This works whatever order
    /// the nodes appear in the XML.
    /// </summary>
    private void CreateGraphEntries(XmlNode graphNode)
    {
      TimeSpan Step = TimeSpan.FromSeconds(1.0);
      double SamplingInterval = 0.0, Duration = 0.0;
      // Cap on the number of points kept in each history list.
      int StationsQty = 200; // 200 is constant in Graph.js.

      for (int K = 0; K < 2; K++)
      {
        foreach (XmlNode node in graphNode.ChildNodes)
        {
          if ((K == 1) && (node.LocalName == "variables"))
          {
            foreach (XmlNode variable in node.ChildNodes)
            {
              if ((variable.LocalName == "vId") && (variable.NamespaceURI == "http://dev.jalmedor.net/xml/esgid"))
              {
                try
                {
                  string name = variable.InnerText;

                  // Special attention for logic's outputs which cannot be written:
                  if (mRefreshersManager.SetAlwaysUpdateForGraphVariables(name))
                  {
                    // A variable already registered by another graph keeps the larger of its old
                    // period and Step, and its list is replaced, so earlier history is lost.
                    if (mGraphHistories.ContainsKey(name.ToLower()))
                      Step = TimeSpan.FromSeconds(Math.Max((mGraphHistories[name.ToLower()] as GraphHistoryList).Period.TotalSeconds, Step.TotalSeconds));
                    mGraphHistories[name.ToLower()] = new GraphHistoryList(Step, StationsQty);
                  }
                }
                catch { }
              }
            }
          }

          // Calculate average period of history saving:
          if ((K == 0) && (node.LocalName == "samplingInterval"))
          {
            // A missing or unparsable value stays 0.0 and is turned into the 1 s default below.
            try
            { SamplingInterval = XmlConvert.ToDouble(node.InnerText); }
            catch { }
          }
          if ((K == 0) && (node.LocalName == "duration"))
          {
            try
            { Duration = XmlConvert.ToDouble(node.InnerText); }
            catch { }
          }

          try
          {
            // This block runs after every child node on both passes, so Step always reflects the
            // values read so far.
            if (SamplingInterval == 0.0)
              SamplingInterval = 1.0;  // 1 sec by default
            if (Duration == 0.0)
              Duration = 1.0;          // 1 sec by default
            // Example: a duration of 600 with an interval of 1 gives 600 intervals, which is at
            // least 200, so Step is 600/200 = 3 s. A duration of 60 gives 60 intervals, so Step
            // stays 1 s.
            int IntervalsQty = (int)Math.Ceiling(Duration / SamplingInterval);
            if (IntervalsQty < StationsQty)
              Step = TimeSpan.FromSeconds(SamplingInterval);
            else
              Step = TimeSpan.FromSeconds(Duration / (double)StationsQty);
          }
          catch
          {
            // Falls back to 200 points and a 1 s step if the calculation throws.
            StationsQty = 200;
            Step = TimeSpan.FromSeconds(1.0);
          }
        }
      }
    }

    /// <summary>
    /// Looks up the lowercased name; an unknown name returns an empty array rather than null.
    /// </summary>
    public GraphHistoryItem[] GetGraphHistory(string svc)
    {
      GraphHistoryList list = mGraphHistories[svc.ToLower()] as GraphHistoryList;
      if (list != null)
        return list.GetHistory();
      return new GraphHistoryItem[0];
    }

    /// <summary>
    /// Appends each usable image to the history list whose key matches its connection and GUID; a
    /// null image list does nothing.
    /// </summary>
    internal void UpdateGraphGadgets(DateTime utcNow, string connectionName, RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableImageList images, VariablesManager variablesManager)
    {
      if (images != null)
      {
        string servicePrefix = "svc://" + connectionName.ToLower() + "/";
        for (int i = 0; i < images.Count; i++)
        {
          RALROVO.AlvoTix.DataAccess.RemoteAccess.VariableImage img = images[i];
          // Images whose quality has the DataNA flag set are skipped, so gaps are not recorded as
          // values.
          if ((img != null) && ((img.ValueAttrs.RuntimeAttributes.Quality & RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueQuality.DataNA) != RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueQuality.DataNA))
          {
            string graphKey = servicePrefix + XmlConvert.ToString(img.GUID).ToLower();
            if (mGraphHistories.Contains(graphKey))
            {
              GraphHistoryList gr = mGraphHistories[graphKey] as GraphHistoryList;
              if (gr != null)
                gr.Add(utcNow, img);
            }
          }
        }
      }
    }
  }
}
