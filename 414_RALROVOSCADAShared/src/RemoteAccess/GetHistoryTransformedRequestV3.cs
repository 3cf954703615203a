/*
 * Defines a request for aggregated history over several projects and its response. The request can
 * be split per project: GetProjectIdsFromData lists the IDs found in its series, and
 * GetFilteredRequestByProject builds a copy holding only the chosen projects' series.
 * SetExpandedResult on the response then joins the partial answers back into one.
 */
using RALROVO.SCADA.Shared.History;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RALROVO.Core2.Rest.RemoteData;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
  public class GetHistoryTransformedRequestV3 : ProjectIdsIncludedRequest, ISimpleValidatable
  {

    #region API

    public GetHistoryTransformedRequestV3()
    {
    }

    // Request
    public AggregationRequestParametersV3 AggregationParameters { get; set; }
    public List<HistoryRecord> Series { get; set; }


    #endregion

    #region Properties

    #endregion

    /// <summary>
    /// The copy shares the same aggregation parameters object, and drops null series and those
    /// without a provider project ID.
    /// </summary>
    public override ProjectIdsIncludedRequest GetFilteredRequestByProject<T>(List<Guid> projectIds)
    { 
      { 
        return new GetHistoryTransformedRequestV3()
        {
          AggregationParameters = this.AggregationParameters,
          Series = this.Series.Where(o => o == null ? false : (o.Provider?.Parameters?.ProjectId == null) ? false : projectIds.Contains(o.Provider.Parameters.ProjectId.Value)).ToList()
        };
      }
    }

    /// <summary>
    /// Duplicates are kept, so two series of one project yield its ID twice.
    /// </summary>
    public override List<Guid> GetProjectIdsFromData()
    { 
      { 
        return this.Series.Where(o => o == null ? false : (o.Provider?.Parameters?.ProjectId == null) ? false : true).Select(o => o.Provider.Parameters.ProjectId.Value).ToList();
      }
    }

    public void SimpleValidate(string path, SimpleValidator validator)
    { 
      { 
        // Both checks run, so one request can collect two messages.
        if (this.AggregationParameters.From > this.AggregationParameters.To)
        { 
          validator.Add("Date 'From' cannot be greater than date 'To'.");
        }
        if (((this.Series == null) || (this.Series.Count == 0)))
        { 
          validator.Add("Series cannot be null or empty");
        }
      }
    }

    
  }

  /// <summary>
  /// Settings shared by all series: the time window and zone, interpolation, fill value, neighbor
  /// distance and aggregation types.
  /// </summary>
  public class AggregationRequestParametersV3
  {
    [JsonProperty(PropertyName = "timeZone")]
    public string TimeZone;
    public DateTime From;
    public DateTime To;
    public string[] IsoPattern; // Aggregation interval for each level of PA.
    public InterpolationType_CopiedFromDb Interpolation;
    public double DefaultValue;
    public TimeSpan MaxNeighborDistance;
    public AggregationType_CopiedFromDb[] Types;
  }

  public class GetHistoryTransformedResponseV3 : BaseResponseDataCompletionV3
  {
    [JsonProperty("historyData")]
    public List<GetHistoryResponseV3.HistoryData> HistoriesData { get; set; }

    #region API

    public GetHistoryTransformedResponseV3() : base()
    {
      this.HistoriesData = new List<GetHistoryResponseV3.HistoryData>();
    }

    /// <summary>
    /// Parts of another type are ignored. A null total becomes 0 before adding, so a null total and
    /// a part count of 5 give 5, while a part with a null count leaves the total unchanged.
    /// </summary>
    public override void SetExpandedResult<TRespDataV3>(TRespDataV3 partResult)
    { 
      { 
        if (partResult is GetHistoryTransformedResponseV3 partResultData)
        { 
          this.HistoriesData.AddRange(partResultData.HistoriesData);
          if ((this.Count == null))
          { 
            this.Count = 0;
          }
          if ((partResult.Count != null))
          { 
            this.Count += partResult.Count;
          }
        }
      }
    }

    
    #endregion
  }
}
