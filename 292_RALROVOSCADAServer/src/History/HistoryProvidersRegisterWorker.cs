/*
 * Chooses history providers for a list of data points. The first method of each pair sorts the
 * priority register from the highest Priority down and passes the provider ids to its "Usable"
 * counterpart. That counterpart looks each id up in the value history register, skips ids that are
 * not registered and asks each provider whether it has history set for the points. One pair
 * returns a single provider id for the whole list; the other maps each provider id to the data
 * point ids it covers.
 */
using RALROVO.SCADA.Server.Data;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SCADA.Server.History
{
  public class HistoryProvidersRegisterWorker
  {
    internal static Guid GetProviderForDataPointList(HistoryProvidersRegister historyProvidersRegister, ValuePropertyHistoryRegister historyRegister, Guid projectGuid, List<DataPoint> dataPoints)
    {
      if (historyRegister == null)
        throw new ArgumentException("history register cannot be null");
      // OrderByDescending is stable, so providers with equal Priority keep their register order. A
      // null priority list passes null through, and that yields Guid.Empty.
      return GetUsableProviderForDataPointList(historyRegister,
        historyProvidersRegister.HistoryProvidersPriorityList != null ? historyProvidersRegister.HistoryProvidersPriorityList.OrderByDescending(x => x.Priority).Select(v => v.HistoryProviderId).ToList() : null,
        projectGuid, dataPoints);
    }

    /// <summary>
    /// Example: for ids A, B, C, suppose A is not registered, B is registered but has no history
    /// for the points, and C has it. The result is C. If C lacked history too, the result would be
    /// B, the first registered id. Guid.Empty means no id was registered.
    /// </summary>
    internal static Guid GetUsableProviderForDataPointList(ValuePropertyHistoryRegister historyRegister, List<Guid> providerIds, Guid projectGuid, List<DataPoint> dataPoints)
    {
      Guid firstPriority = Guid.Empty;
      if (providerIds != null)
      {
        foreach (Guid i in providerIds)
        {
          IValuePropertyHistoryProvider historyProvider;
          if ((historyProvider = historyRegister.GetProvider(i)) != null)
          {
            if (firstPriority == Guid.Empty)
              firstPriority = i;
            if (historyProvider.HasHistorySetFor(dataPoints))
              return i;
          }
        }
      }
      return firstPriority;
    }


    internal static Dictionary<Guid, List<Guid>> GetProvidersForDataPointList(HistoryProvidersRegister historyProvidersRegister, ValuePropertyHistoryRegister historyRegister, Guid projectGuid, List<DataPoint> dataPoints) 
    {
      if (historyRegister == null)
        throw new ArgumentException("history register cannot be null");
      return GetUsableProvidersForDataPointList(historyRegister,
          historyProvidersRegister.HistoryProvidersPriorityList != null ? historyProvidersRegister.HistoryProvidersPriorityList.OrderByDescending(x => x.Priority).Select(v => v.HistoryProviderId).ToList() : null,
          projectGuid, dataPoints);
    }

    /// <summary>
    /// Each data point is checked alone against every registered provider. A point therefore lands
    /// under every provider that reports history for it, and points that no provider covers are
    /// absent. A null id list gives an empty dictionary.
    /// </summary>
    internal static Dictionary<Guid, List<Guid>> GetUsableProvidersForDataPointList(ValuePropertyHistoryRegister historyRegister, List<Guid> providerIds, Guid projectGuid, List<DataPoint> dataPoints) 
    {
      Dictionary<Guid, List<Guid>> dataPointList = new Dictionary<Guid, List<Guid>>();
      Guid firstPriority = Guid.Empty;
      List<DataPoint> singleDataPoint = new List<DataPoint>(1);
      if (providerIds != null)
      {
        foreach (DataPoint dataPoint in dataPoints)
        {
          foreach (Guid i in providerIds)
          {
            IValuePropertyHistoryProvider historyProvider;
            if ((historyProvider = historyRegister.GetProvider(i)) != null)
            {
              if (firstPriority == Guid.Empty)
                firstPriority = i;
              // The one-item list is reused and refilled before each provider call rather than
              // allocated per check.
              singleDataPoint.Clear();
              singleDataPoint.Add(dataPoint);
              if (historyProvider.HasHistorySetFor(singleDataPoint))
              {
                if (!dataPointList.ContainsKey(i))
                  dataPointList[i] = new List<Guid>();
                dataPointList[i].Add(dataPoint.Id);
              }
            }
          }
        }
      }
      return dataPointList;
    }
  }
}
