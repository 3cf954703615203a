#pragma warning disable 1591

namespace RALROVO.SharkPLC.IDE.DebugEngine.Resources {
    using RALROVO.Core.Gettext;
    
    
    public static class Strings {
        
        public static string Item {
            get {
                return GT._("Item");
            }
        }
        
        public static string Info {
            get {
                return GT._("Info");
            }
        }
        
        public static string MethodThrownException {
            get {
                return GT._("Method \"{0}\" thrown exception @ {1} : {2}");
            }
        }
        
        public static string InvalidState {
            get {
                return GT._("Invalid state");
            }
        }
        
        public static string Uptime {
            get {
                return GT._("Uptime: \n{0:d\\.hh\\:mm\\:ss\\.ffff}");
            }
        }
        
        public static string TaskCount {
            get {
                return GT._("Task count: \n{0}");
            }
        }
        
        public static string EvalState {
            get {
                return GT._("Eval state: \n{0}");
            }
        }
        
        public static string RunningTasksMask {
            get {
                return GT._("Running tasks mask: \n{0}");
            }
        }
        
        public static string FailedTasksMask {
            get {
                return GT._("Failed tasks mask: \n{0}");
            }
        }
        
        public static string PlcUtcTime {
            get {
                return GT._("UTC Time: \n{0}");
            }
        }
        
        public static string LicenseStatus {
            get {
                return GT._("License status: \n{0}");
            }
        }
        
        public static string StartupFlags {
            get {
                return GT._("Startup flags: \n{0}");
            }
        }
        
        public static string TotalHeapMask {
            get {
                return GT._("Total heap: \n{0} kB");
            }
        }
        
        public static string FreeHeapBeforeLoadMask {
            get {
                return GT._("Heap available: \n{0} kB");
            }
        }
        
        public static string FreeHeapMask {
            get {
                return GT._("Free heap: \n{0} kB");
            }
        }
        
        public static string TotalCodeSpaceMask {
            get {
                return GT._("Total code: \n{0} kB");
            }
        }
        
        public static string FreeCodeSpaceMask {
            get {
                return GT._("Free code: \n{0} kB");
            }
        }
        
        public static string RetainSizeMask {
            get {
                return GT._("Retain: \n{0} kB");
            }
        }
        
        public static string SectionVmexTotalMask {
            get {
                return GT._("VMEX used: \n{0} kB");
            }
        }
        
        public static string SectionRtcmTotalMask {
            get {
                return GT._("RTCM used: \n{0} kB");
            }
        }
        
        public static string SectionOtherTotalMask {
            get {
                return GT._("Other used: \n{0} kB");
            }
        }
        
        public static string AllocatorTotalSize {
            get {
                return GT._("Heap2 available: \n{0} kB");
            }
        }
        
        public static string AllocatorFreeSpace {
            get {
                return GT._("Free heap2: \n{0} kB");
            }
        }
        
        public static string Author {
            get {
                return GT._("Author: \n{0}");
            }
        }
        
        public static string CompiledBy {
            get {
                return GT._("Compiled by: \n{0}");
            }
        }
        
        public static string CompilationTimestamp {
            get {
                return GT._("Compilation UTC timestamp: \n{0}");
            }
        }
        
        public static string IdeVersion {
            get {
                return GT._("IDE version: \n{0}");
            }
        }
        
        public static string ProjectStatus {
            get {
                return GT._("Project status: \n{0}");
            }
        }
        
        public static string Last {
            get {
                return GT._("Last: \n{0:hh\\:mm\\:ss\\.ffff}");
            }
        }
        
        public static string Max {
            get {
                return GT._("Max: \n{0:hh\\:mm\\:ss\\.ffff}");
            }
        }
        
        public static string Avg {
            get {
                return GT._("Avg: \n{0:hh\\:mm\\:ss\\.ffff}");
            }
        }
        
        public static string Min {
            get {
                return GT._("Min: \n{0:hh\\:mm\\:ss\\.ffff}");
            }
        }
        
        public static string Count {
            get {
                return GT._("Count: \n{0}");
            }
        }
        
        public static string PacketSent {
            get {
                return GT._("Sent packets: \n{0}");
            }
        }
        
        public static string PacketReceived {
            get {
                return GT._("Received packets: \n{0}");
            }
        }
        
        public static string PacketWrong {
            get {
                return GT._("Wrong packets: \n{0}");
            }
        }
        
        public static string BytesSent {
            get {
                return GT._("Sent bytes: \n{0}");
            }
        }
        
        public static string BytesReceived {
            get {
                return GT._("Received bytes: \n{0}");
            }
        }
        
        public static string PacketErrorRatio {
            get {
                return GT._("Packet error ratio: \n{0:0.0} %");
            }
        }
        
        public static string DebugInstance {
            get {
                return GT._("Debug Instance");
            }
        }
        
        public static string ControllerColon {
            get {
                return GT._("Controller:");
            }
        }
        
        public static string DeclarationColon {
            get {
                return GT._("Declaration:");
            }
        }
        
        public static string VariableColon {
            get {
                return GT._("Variable:");
            }
        }
        
        public static string SelectControllersForDebug {
            get {
                return GT._("Select controllers to debug");
            }
        }
        
        public static string Include {
            get {
                return GT._("Include");
            }
        }
        
        public static string SelectAll {
            get {
                return GT._("Select All");
            }
        }
        
        public static string DeselectAll {
            get {
                return GT._("Deselect All");
            }
        }
        
        public static string StartSelected {
            get {
                return GT._("Selected");
            }
        }
        
        public static string StartAll {
            get {
                return GT._("All");
            }
        }
        
        public static string RememberLastUsed {
            get {
                return GT._("Remember the last used");
            }
        }
        
        public static string Controller {
            get {
                return GT._("Controller");
            }
        }
        
        public static string CodeUnit {
            get {
                return GT._("Code Unit");
            }
        }
        
        public static string Line {
            get {
                return GT._("Line");
            }
        }
        
        public static string ExecUid {
            get {
                return GT._("Exec UID");
            }
        }
        
        public static string ExecOffset {
            get {
                return GT._("Exec Offset");
            }
        }
        
        public static string Status {
            get {
                return GT._("Status: \n{0}");
            }
        }
        
        public static string RecordsSaved {
            get {
                return GT._("Records saved: \n{0}");
            }
        }
        
        public static string LastSaveTime {
            get {
                return GT._("Last save time: \n{0}");
            }
        }
        
        public static string LastRequestTime {
            get {
                return GT._("Last request time: \n{0}");
            }
        }
        
        public static string ActualStorage {
            get {
                return GT._("Storage: \n{0}");
            }
        }
        
        public static string LastSavedRecordTime {
            get {
                return GT._("Last saved record time: \n{0}");
            }
        }
        
        public static string ProxyId {
            get {
                return GT._("Proxy ID: \n{0}");
            }
        }
        
        public static string CommunicationSlotsTotal {
            get {
                return GT._("Slots total: \n{0}");
            }
        }
        
        public static string CommunicationSlotsFree {
            get {
                return GT._("Slots free: \n{0}");
            }
        }
        
        public static string Priority {
            get {
                return GT._("Priority");
            }
        }
        
        public static string LastComm {
            get {
                return GT._("Last Comm");
            }
        }
        
        public static string SelectRunMode {
            get {
                return GT._("Select run mode");
            }
        }
        
        public static string ManualMode {
            get {
                return GT._("Manual Mode");
            }
        }
        
        public static string VariableCollection {
            get {
                return GT._("Variable Collection");
            }
        }
        
        public static string ChannelStatusColon {
            get {
                return GT._("Channel Status:");
            }
        }
        
        public static string PortMonitorFormatColon {
            get {
                return GT._("Format:");
            }
        }
        
        public static string StartCapture {
            get {
                return GT._("Start Capture");
            }
        }
        
        public static string StopCapture {
            get {
                return GT._("Stop Capture");
            }
        }
        
        public static string ClearWindow {
            get {
                return GT._("Clear Window");
            }
        }
        
        public static string PortMonitorUnavailable {
            get {
                return GT._("Port Monitor Not Available");
            }
        }
        
        public static string SaveToFile {
            get {
                return GT._("Save To File");
            }
        }
        
        public static string WordWrap {
            get {
                return GT._("Word Wrap");
            }
        }
        
        public static string SaveToVariableCollection {
            get {
                return GT._("Add To Variables Collection");
            }
        }
        
        public static string MakeInitialValues {
            get {
                return GT._("Make Initial Values");
            }
        }

        public static string WriteToVariableBrowser
        {
            get
            {
                return GT._( "Write To Variable Browser" );
            }
        }

        public static string Name
        {
            get
            {
                return GT._( "Name" );
            }
        }

        public static string State
        {
            get
            {
                return GT._( "State" );
            }
        }

        public static string RaiseTime
        {
            get
            {
                return GT._( "RaiseTime" );
            }
        }

        public static string CancelTime
        {
            get
            {
                return GT._( "CancelTime" );
            }
        }

        public static string AckedTime
        {
            get
            {
                return GT._( "AckedTime" );
            }
        }

        public static string ResetTime
        {
            get
            {
                return GT._( "ResetTime" );
            }
        }

        public static string Subject
        {
            get
            {
                return GT._( "Subject: \n{0}" );
            }
        }

        public static string ValidFrom
        {
            get
            {
                return GT._( "Valid from: \n{0}" );
            }
        }

        public static string ValidTo
        {
            get
            {
                return GT._( "Valid to: \n{0}" );
            }
        }
    }
}

#pragma warning restore 1591
