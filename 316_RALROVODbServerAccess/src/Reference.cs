namespace RALROVO.Db.ServerAccess {
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.ServiceModel;

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetData", WrapperNamespace="http://services.example/esgdb", IsWrapped=true)]
    public class GetDataRequest {

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.Credentials credentials;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=1)]
        public RALROVO.Db.Server.Shared.KeyValuePair[][] variablesKey;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=2)]
        public System.DateTime utcFrom;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=3)]
        public System.DateTime utcTo;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=4)]
        public int variableOffset;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=5)]
        public int variableCount;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=6)]
        public int valueOffset;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=7)]
        public int valueCount;

        public GetDataRequest() {
        }
        
        public GetDataRequest(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variablesKey, System.DateTime utcFrom, System.DateTime utcTo, int variableOffset, int variableCount, int valueOffset, int valueCount) {
            this.credentials = credentials;
            this.variablesKey = variablesKey;
            this.utcFrom = utcFrom;
            this.utcTo = utcTo;
            this.variableOffset = variableOffset;
            this.variableCount = variableCount;
            this.valueOffset = valueOffset;
            this.valueCount = valueCount;
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetDataResponse", WrapperNamespace="http://services.example/esgdb", IsWrapped=true)]
    public class GetDataResponse {

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.MultipleValueRecord[] GetDataResult;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=1)]
        public int nextVariableOffset;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=2)]
        public int nextValueOffset;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=3)]
        public string returnCode;

        public GetDataResponse() {
        }
        
        public GetDataResponse(RALROVO.Db.Server.Shared.MultipleValueRecord[] GetDataResult, int nextVariableOffset, int nextValueOffset, string returnCode) {
            this.GetDataResult = GetDataResult;
            this.nextVariableOffset = nextVariableOffset;
            this.nextValueOffset = nextValueOffset;
            this.returnCode = returnCode;
        }
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetParticularData", WrapperNamespace="http://services.example/esgdb", IsWrapped=true)]
    public class GetParticularDataRequest {

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.Credentials credentials;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=1)]
        public RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=2)]
        public System.Nullable<System.DateTime> referenceTime;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=3)]
        public RALROVO.Db.Server.Shared.ParticularDataSpecification dataSpecification;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=4)]
        public int variableOffset;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=5)]
        public int variableCount;
        
        public GetParticularDataRequest() {
        }
        
        public GetParticularDataRequest(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, System.Nullable<System.DateTime> referenceTime, RALROVO.Db.Server.Shared.ParticularDataSpecification dataSpecification, int variableOffset, int variableCount) {
            this.credentials = credentials;
            this.variableKeys = variableKeys;
            this.referenceTime = referenceTime;
            this.dataSpecification = dataSpecification;
            this.variableOffset = variableOffset;
            this.variableCount = variableCount;
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetParticularDataResponse", WrapperNamespace="http://services.example/esgdb", IsWrapped=true)]
    public class GetParticularDataResponse {

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.MultipleValueRecord[] GetParticularDataResult;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=1)]
        public int nextVariableOffset;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=2)]
        public string returnCode;
        
        public GetParticularDataResponse() {
        }
        
        public GetParticularDataResponse(RALROVO.Db.Server.Shared.MultipleValueRecord[] GetParticularDataResult, int nextVariableOffset, string returnCode) {
            this.GetParticularDataResult = GetParticularDataResult;
            this.nextVariableOffset = nextVariableOffset;
            this.returnCode = returnCode;
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetTransformedData", WrapperNamespace="http://services.example/esgdb", IsWrapped=true)]
    public class GetTransformedDataRequest {

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.Credentials credentials;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=1)]
        public RALROVO.Db.Server.Shared.AggregationRequest request;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=2)]
        public RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=3)]
        public int variableOffset;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=4)]
        public int variableCount;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=5)]
        public int intervalOffset;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=6)]
        public int intervalCount;
        
        public GetTransformedDataRequest() {
        }
        
        public GetTransformedDataRequest(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.AggregationRequest request, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, int variableOffset, int variableCount, int intervalOffset, int intervalCount) {
            this.credentials = credentials;
            this.request = request;
            this.variableKeys = variableKeys;
            this.variableOffset = variableOffset;
            this.variableCount = variableCount;
            this.intervalOffset = intervalOffset;
            this.intervalCount = intervalCount;
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetTransformedDataResponse", WrapperNamespace="http://services.example/esgdb", IsWrapped=true)]
    public class GetTransformedDataResponse {

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.VariableAggregate[] GetTransformedDataResult;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=1)]
        public int nextVariableOffset;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=2)]
        public int nextIntervalOffset;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=3)]
        public string returnCode;
        
        public GetTransformedDataResponse() {
        }
        
        public GetTransformedDataResponse(RALROVO.Db.Server.Shared.VariableAggregate[] GetTransformedDataResult, int nextVariableOffset, int nextIntervalOffset, string returnCode) {
            this.GetTransformedDataResult = GetTransformedDataResult;
            this.nextVariableOffset = nextVariableOffset;
            this.nextIntervalOffset = nextIntervalOffset;
            this.returnCode = returnCode;
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetAllVariables", WrapperNamespace="http://services.example/esgdb", IsWrapped=true)]
    public class GetAllVariablesRequest {

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.Credentials credentials;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=1)]
        public int offset;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=2)]
        public int count;
        
        public GetAllVariablesRequest() {
        }
        
        public GetAllVariablesRequest(RALROVO.Db.Server.Shared.Credentials credentials, int offset, int count) {
            this.credentials = credentials;
            this.offset = offset;
            this.count = count;
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetAllVariablesResponse", WrapperNamespace="http://services.example/esgdb", IsWrapped=true)]
    public class GetAllVariablesResponse {

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.VariableDescription[] GetAllVariablesResult;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=1)]
        public bool moreDataAvailable;
        
        public GetAllVariablesResponse() {
        }
        
        public GetAllVariablesResponse(RALROVO.Db.Server.Shared.VariableDescription[] GetAllVariablesResult, bool moreDataAvailable) {
            this.GetAllVariablesResult = GetAllVariablesResult;
            this.moreDataAvailable = moreDataAvailable;
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetVariables", WrapperNamespace="http://services.example/esgdb", IsWrapped=true)]
    public class GetVariablesRequest {

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.Credentials credentials;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=1)]
        public RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=2)]
        public int offset;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=3)]
        public int count;
        
        public GetVariablesRequest() {
        }
        
        public GetVariablesRequest(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, int offset, int count) {
            this.credentials = credentials;
            this.variableKeys = variableKeys;
            this.offset = offset;
            this.count = count;
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetVariablesResponse", WrapperNamespace="http://services.example/esgdb", IsWrapped=true)]
    public class GetVariablesResponse {

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.VariableDescription[] GetVariablesResult;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=1)]
        public int nextOffset;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=2)]
        public string returnCode;
        
        public GetVariablesResponse() {
        }
        
        public GetVariablesResponse(RALROVO.Db.Server.Shared.VariableDescription[] GetVariablesResult, int nextOffset, string returnCode) {
            this.GetVariablesResult = GetVariablesResult;
            this.nextOffset = nextOffset;
            this.returnCode = returnCode;
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetVariableStats", WrapperNamespace="http://services.example/esgdb", IsWrapped=true)]
    public class GetVariableStatsRequest {

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.Credentials credentials;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=1)]
        public RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=2)]
        public int offset;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=3)]
        public int count;
        
        public GetVariableStatsRequest() {
        }
        
        public GetVariableStatsRequest(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, int offset, int count) {
            this.credentials = credentials;
            this.variableKeys = variableKeys;
            this.offset = offset;
            this.count = count;
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetVariableStatsResponse", WrapperNamespace="http://services.example/esgdb", IsWrapped=true)]
    public class GetVariableStatsResponse {

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.VariableStatistics[] GetVariableStatsResult;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=1)]
        public int nextOffset;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=2)]
        public string returnCode;
        
        public GetVariableStatsResponse() {
        }
        
        public GetVariableStatsResponse(RALROVO.Db.Server.Shared.VariableStatistics[] GetVariableStatsResult, int nextOffset, string returnCode) {
            this.GetVariableStatsResult = GetVariableStatsResult;
            this.nextOffset = nextOffset;
            this.returnCode = returnCode;
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="DeleteData", WrapperNamespace="http://services.example/esgdb", IsWrapped=true)]
    public class DeleteDataRequest {

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.Credentials credentials;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=1)]
        public RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=2)]
        public System.DateTime from;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=3)]
        public System.DateTime to;
        
        public DeleteDataRequest() {
        }
        
        public DeleteDataRequest(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, System.DateTime from, System.DateTime to) {
            this.credentials = credentials;
            this.variableKeys = variableKeys;
            this.from = from;
            this.to = to;
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="DeleteDataResponse", WrapperNamespace="http://services.example/esgdb", IsWrapped=true)]
    public class DeleteDataResponse {

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=0)]
        public int DeleteDataResult;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=1)]
        public string returnCode;
        
        public DeleteDataResponse() {
        }
        
        public DeleteDataResponse(int DeleteDataResult, string returnCode) {
            this.DeleteDataResult = DeleteDataResult;
            this.returnCode = returnCode;
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="DeleteVariables", WrapperNamespace="http://services.example/esgdb", IsWrapped=true)]
    public class DeleteVariablesRequest {

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.Credentials credentials;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=1)]
        public RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys;
        
        public DeleteVariablesRequest() {
        }
        
        public DeleteVariablesRequest(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys) {
            this.credentials = credentials;
            this.variableKeys = variableKeys;
        }
    }
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="DeleteVariablesResponse", WrapperNamespace="http://services.example/esgdb", IsWrapped=true)]
    public class DeleteVariablesResponse {

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=0)]
        public int DeleteVariablesResult;

        [MessageBodyMemberAttribute(Namespace="http://services.example/esgdb", Order=1)]
        public string returnCode;
        
        public DeleteVariablesResponse() {
        }
        
        public DeleteVariablesResponse(int DeleteVariablesResult, string returnCode) {
            this.DeleteVariablesResult = DeleteVariablesResult;
            this.returnCode = returnCode;
        }
    }
}
