namespace RALROVO.Db.ServerAccess {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetData", WrapperNamespace="http://dev.vendor.example/esgdb", IsWrapped=true)]
    public class GetDataRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.Credentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=1)]
        public RALROVO.Db.Server.Shared.KeyValuePair[][] variablesKey;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=2)]
        public System.DateTime utcFrom;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=3)]
        public System.DateTime utcTo;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=4)]
        public int variableOffset;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=5)]
        public int variableCount;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=6)]
        public int valueOffset;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=7)]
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDataResponse", WrapperNamespace="http://dev.vendor.example/esgdb", IsWrapped=true)]
    public class GetDataResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.MultipleValueRecord[] GetDataResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=1)]
        public int nextVariableOffset;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=2)]
        public int nextValueOffset;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=3)]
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetParticularData", WrapperNamespace="http://dev.vendor.example/esgdb", IsWrapped=true)]
    public class GetParticularDataRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.Credentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=1)]
        public RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=2)]
        public System.Nullable<System.DateTime> referenceTime;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=3)]
        public RALROVO.Db.Server.Shared.ParticularDataSpecification dataSpecification;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=4)]
        public int variableOffset;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=5)]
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetParticularDataResponse", WrapperNamespace="http://dev.vendor.example/esgdb", IsWrapped=true)]
    public class GetParticularDataResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.MultipleValueRecord[] GetParticularDataResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=1)]
        public int nextVariableOffset;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=2)]
        public string returnCode;
        
        public GetParticularDataResponse() {
        }
        
        public GetParticularDataResponse(RALROVO.Db.Server.Shared.MultipleValueRecord[] GetParticularDataResult, int nextVariableOffset, string returnCode) {
            this.GetParticularDataResult = GetParticularDataResult;
            this.nextVariableOffset = nextVariableOffset;
            this.returnCode = returnCode;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTransformedData", WrapperNamespace="http://dev.vendor.example/esgdb", IsWrapped=true)]
    public class GetTransformedDataRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.Credentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=1)]
        public RALROVO.Db.Server.Shared.AggregationRequest request;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=2)]
        public RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=3)]
        public int variableOffset;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=4)]
        public int variableCount;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=5)]
        public int intervalOffset;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=6)]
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTransformedDataResponse", WrapperNamespace="http://dev.vendor.example/esgdb", IsWrapped=true)]
    public class GetTransformedDataResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.VariableAggregate[] GetTransformedDataResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=1)]
        public int nextVariableOffset;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=2)]
        public int nextIntervalOffset;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=3)]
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAllVariables", WrapperNamespace="http://dev.vendor.example/esgdb", IsWrapped=true)]
    public class GetAllVariablesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.Credentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=1)]
        public int offset;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=2)]
        public int count;
        
        public GetAllVariablesRequest() {
        }
        
        public GetAllVariablesRequest(RALROVO.Db.Server.Shared.Credentials credentials, int offset, int count) {
            this.credentials = credentials;
            this.offset = offset;
            this.count = count;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAllVariablesResponse", WrapperNamespace="http://dev.vendor.example/esgdb", IsWrapped=true)]
    public class GetAllVariablesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.VariableDescription[] GetAllVariablesResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=1)]
        public bool moreDataAvailable;
        
        public GetAllVariablesResponse() {
        }
        
        public GetAllVariablesResponse(RALROVO.Db.Server.Shared.VariableDescription[] GetAllVariablesResult, bool moreDataAvailable) {
            this.GetAllVariablesResult = GetAllVariablesResult;
            this.moreDataAvailable = moreDataAvailable;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetVariables", WrapperNamespace="http://dev.vendor.example/esgdb", IsWrapped=true)]
    public class GetVariablesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.Credentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=1)]
        public RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=2)]
        public int offset;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=3)]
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetVariablesResponse", WrapperNamespace="http://dev.vendor.example/esgdb", IsWrapped=true)]
    public class GetVariablesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.VariableDescription[] GetVariablesResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=1)]
        public int nextOffset;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=2)]
        public string returnCode;
        
        public GetVariablesResponse() {
        }
        
        public GetVariablesResponse(RALROVO.Db.Server.Shared.VariableDescription[] GetVariablesResult, int nextOffset, string returnCode) {
            this.GetVariablesResult = GetVariablesResult;
            this.nextOffset = nextOffset;
            this.returnCode = returnCode;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetVariableStats", WrapperNamespace="http://dev.vendor.example/esgdb", IsWrapped=true)]
    public class GetVariableStatsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.Credentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=1)]
        public RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=2)]
        public int offset;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=3)]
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetVariableStatsResponse", WrapperNamespace="http://dev.vendor.example/esgdb", IsWrapped=true)]
    public class GetVariableStatsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.VariableStatistics[] GetVariableStatsResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=1)]
        public int nextOffset;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=2)]
        public string returnCode;
        
        public GetVariableStatsResponse() {
        }
        
        public GetVariableStatsResponse(RALROVO.Db.Server.Shared.VariableStatistics[] GetVariableStatsResult, int nextOffset, string returnCode) {
            this.GetVariableStatsResult = GetVariableStatsResult;
            this.nextOffset = nextOffset;
            this.returnCode = returnCode;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="DeleteData", WrapperNamespace="http://dev.vendor.example/esgdb", IsWrapped=true)]
    public class DeleteDataRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.Credentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=1)]
        public RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=2)]
        public System.DateTime from;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=3)]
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="DeleteDataResponse", WrapperNamespace="http://dev.vendor.example/esgdb", IsWrapped=true)]
    public class DeleteDataResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=0)]
        public int DeleteDataResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=1)]
        public string returnCode;
        
        public DeleteDataResponse() {
        }
        
        public DeleteDataResponse(int DeleteDataResult, string returnCode) {
            this.DeleteDataResult = DeleteDataResult;
            this.returnCode = returnCode;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="DeleteVariables", WrapperNamespace="http://dev.vendor.example/esgdb", IsWrapped=true)]
    public class DeleteVariablesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.Credentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=1)]
        public RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys;
        
        public DeleteVariablesRequest() {
        }
        
        public DeleteVariablesRequest(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys) {
            this.credentials = credentials;
            this.variableKeys = variableKeys;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="DeleteVariablesResponse", WrapperNamespace="http://dev.vendor.example/esgdb", IsWrapped=true)]
    public class DeleteVariablesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=0)]
        public int DeleteVariablesResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=1)]
        public string returnCode;
        
        public DeleteVariablesResponse() {
        }
        
        public DeleteVariablesResponse(int DeleteVariablesResult, string returnCode) {
            this.DeleteVariablesResult = DeleteVariablesResult;
            this.returnCode = returnCode;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ReplaceData", WrapperNamespace="http://dev.vendor.example/esgdb", IsWrapped=true)]
    public class ReplaceDataRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=0)]
        public RALROVO.Db.Server.Shared.Credentials credentials;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=1)]
        public RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=2)]
        public System.DateTime from;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=3)]
        public System.DateTime to;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=4)]
        public RALROVO.Db.Server.Shared.ValueRecord[] records;
        
        public ReplaceDataRequest() {
        }
        
        public ReplaceDataRequest(RALROVO.Db.Server.Shared.Credentials credentials, RALROVO.Db.Server.Shared.KeyValuePair[][] variableKeys, System.DateTime from, System.DateTime to, RALROVO.Db.Server.Shared.ValueRecord[] records) {
            this.credentials = credentials;
            this.variableKeys = variableKeys;
            this.from = from;
            this.to = to;
            this.records = records;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ReplaceDataResponse", WrapperNamespace="http://dev.vendor.example/esgdb", IsWrapped=true)]
    public class ReplaceDataResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=0)]
        public int ReplaceDataResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dev.vendor.example/esgdb", Order=1)]
        public string returnCode;
        
        public ReplaceDataResponse() {
        }
        
        public ReplaceDataResponse(int ReplaceDataResult, string returnCode) {
            this.ReplaceDataResult = ReplaceDataResult;
            this.returnCode = returnCode;
        }
    }
}
