/*
 * Packages one storage request into a WorkItem whose WorkOperation says which of several nullable
 * parameter fields is in use. Factory methods build delete and merge items through the private
 * constructor and set only the fields their operation reads. The public constructors build insert,
 * get-data, get-particular-data and variable-stats items. Only insert items get an OperationSize,
 * which is the payload size plus the marshalled size of InsertDataParameters, computed once in the
 * static constructor. Read operations carry a CallbackParams whose expiry must lie after the
 * current UTC time when it is created; its Id is left null for the holder to set.
 */
using RALROVO.Db.Server.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace RALROVO.Db.Server.DataStorage
{
    /// <summary>
    /// Groups the particular-data request with a reference time, which may be null, and an
    /// expiration stamp.
    /// </summary>
    public struct GetParticularDataParameters
    {
        public DateTime? ReferenceTime;
        public ParticularDataSpecification DataSpec;
        public DateTime ExpirationUtc;

        public GetParticularDataParameters(DateTime? referenceTime, ParticularDataSpecification dataSpec, DateTime expirationUtc)
        {
            ReferenceTime = referenceTime;
            DataSpec = dataSpec;
            ExpirationUtc = expirationUtc;
        }
    }

    public struct GetVariableStatsParameters
    {
        /// <summary>
        /// List is a reference type, so filling DataToFill writes into the caller's own list.
        /// </summary>
        public List<Tuple<string, VariableStatistics>> DataToFill;
        public DateTime ExpirationUtc;

        public GetVariableStatsParameters(List<Tuple<string, VariableStatistics>> dataToFill, DateTime expirationUtc)
        {
            DataToFill = dataToFill;
            ExpirationUtc = expirationUtc;
        }
    }

    public struct CallbackParams
    {
        public string Id;
        public DateTime ExpirationTime;

        public CallbackParams (DateTime expirationTime)
        {
            // DateTime comparison ignores Kind, so the check compares ticks against UtcNow; an
            // expiry equal to now is rejected too.
            if (expirationTime <= DateTime.UtcNow)
            {
                throw new ArgumentException("bad ExpirationTime");
            }
            
            // A struct constructor must assign every field, so Id is set to null explicitly; it
            // stays null until assigned through the public field.
            Id = null;
            ExpirationTime = expirationTime;
        }

        public override string ToString()
        {
            return String.Format("{0} valid until: {1}", Id, ExpirationTime);
        }

    }

    public class WorkItem
   {

        /// <summary>
        /// Marshalled size of InsertDataParameters, added as fixed overhead to OperationSize by the
        /// insert constructor.
        /// </summary>
        private static readonly int m_SizeOfInsertDataStruct;

        // ------ private members ------

        private string m_Id;
        private string[] m_Ids;
        private string m_VolatileCacheKey;
        /// <summary>
        /// Null for every operation except InsertData.
        /// </summary>
        private int? m_OperationSize;

        private CallbackParams? m_CallbackParams;
        private WorkOperation m_Operation;

        private InsertDataParameters? m_InsertParams; // do not make InsertDataParameters readonly - value type containing array of Arrays. too easy too mess with.
        
        private GetDataParameters? m_GetDataParams;
        private FromToParameters? m_FromToParameters;

        private GetParticularDataParameters? m_GetParticularDataParams;
        private GetVariableStatsParameters? m_GetVariableStatsParams;

        // ------ public members ------

        public string              Id                  { get { return m_Id; } set { m_Id = value; } }
        public string[]            Ids                 { get { return m_Ids; } set { m_Ids = value; } }
        public string              VolatileCacheKey    { get { return m_VolatileCacheKey; } }
        public int?                OperationSize { get { return m_OperationSize; } }

        public CallbackParams?     CallbackParams      { get { return m_CallbackParams; } set { m_CallbackParams = value; } }
        public WorkOperation       Operation           { get { return m_Operation; } }

        public InsertDataParameters? InsertParams     { get { return m_InsertParams; } }

        public GetDataParameters?  GetDataParams       { get { return m_GetDataParams; } }
        
        public FromToParameters?   FromToParameters    { get  { return m_FromToParameters; }  }

        public GetParticularDataParameters? GetParticularDataParams { get { return m_GetParticularDataParams; } }

        public GetVariableStatsParameters? GetVariableStatsParams {  get { return m_GetVariableStatsParams; } }

        // ============
        // === ctor ===
        // ============

        static WorkItem() { /* static ctor - thread-safe */
            // The static constructor runs once before the first WorkItem is created, so the size
            // is ready in every insert constructor.
            m_SizeOfInsertDataStruct = Marshal.SizeOf(typeof(InsertDataParameters));
        }

        private WorkItem(WorkOperation op)
        {
            m_Operation = op;
        }

        public static WorkItem CreateDeleteVariablesWorkItem(string[] ids)
        {
           // The object initializer runs inside the class, so it can set private fields after the
           // private constructor records the operation.
           return new WorkItem(WorkOperation.DeleteVariable)
           {
              m_Ids = ids
           };
        }

        public static WorkItem CreateDeleteDataWorkItem(string[] ids, DateTime from, DateTime to)
        {
            return new WorkItem(WorkOperation.DeleteData)
            {
                m_Ids = ids,
                m_FromToParameters = new FromToParameters(from, to)
            };
        }

        public static WorkItem CreateForcePermFilesMergeWorkItem(string[] permFiles)
        {
            // Aggregate without a seed throws on an empty sequence, so this check turns both null
            // and empty input into an ArgumentException.
            if (permFiles == null || permFiles.Length == 0)
            {
                throw new ArgumentException("permFiles must be specified");
            }

            // Names are joined with ';' into m_Id, so {"a","b","c"} becomes "a;b;c" and a single
            // name stays unchanged; m_Ids stays null.
            return new WorkItem(WorkOperation.ForcePermFilesMerge)
            {
                m_Id = permFiles.Aggregate((string curr, string next) =>     {  return curr + ";" +  next; })
            };
        }

        public WorkItem(string id, string volatileCacheKey, InsertDataParameters insertDataParams)
        {
            m_Id = id;
            m_VolatileCacheKey = volatileCacheKey;
            m_CallbackParams = null;
            m_Operation = WorkOperation.InsertData;

            m_InsertParams = insertDataParams;

            // For example, a DataSize of 1000 gives 1000 plus the struct size; this is the only
            // place OperationSize is set.
            m_OperationSize = insertDataParams.DataSize + m_SizeOfInsertDataStruct;
        }

        public WorkItem(string id, CallbackParams callbackParams, GetDataParameters getDataParams)
        {
            m_Id = id;
            m_VolatileCacheKey = null;
            // CallbackParams is a struct, so the item holds its own copy; setting Id on the
            // caller's variable afterwards does not reach it.
            m_CallbackParams = callbackParams;
            m_Operation = WorkOperation.GetData;

            m_GetDataParams = getDataParams;
        }

        public WorkItem(string[] ids, CallbackParams callbackParams, GetParticularDataParameters getParticularDataParams)
        {
            // This operation addresses several variables, so they go to m_Ids and m_Id stays null.
            m_Id = null;
            m_Ids = ids;
            m_VolatileCacheKey = null;
            m_CallbackParams = callbackParams;
            m_Operation = WorkOperation.GetParticularData;

            m_GetParticularDataParams = getParticularDataParams;
        }

        public WorkItem(CallbackParams callbackParams, GetVariableStatsParameters getVariableStatsParams)
        {
            // Neither m_Id nor m_Ids is set for this operation.
            m_Id = null;
            m_VolatileCacheKey = null;
            m_CallbackParams = callbackParams;
            m_Operation = WorkOperation.GetVariableStats;

            m_GetVariableStatsParams = getVariableStatsParams;
        }

   } // end of class WorkItem

}
