/*
 * Defines plain parameter holders for PLC control tasks: an evaluator state paired with a run
 * mode, the settings for starting or stopping a controller, and the criteria for waiting until a
 * controller's evaluator reaches a wanted state. They carry data only and do no communication
 * themselves. Most of them also carry an optional SharkClient<byte> alongside the controller Item.
 */
using RALROVO.ApplicationModel.Definitions.Tasks;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.Core.Persistence;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using static System.Runtime.CompilerServices.RuntimeHelpers;
using EvalState = RALROVO.Drivers.SscpParser.EvaluatorState;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    using static DefinitionsUtils;

    /// <summary>
    /// Bundles an evaluator state with a run mode so both can be passed or returned as one object.
    /// </summary>
    public class CombinedEvaluatorState
    {
        public EvaluatorState State;
        public RunMode RunMode;

        /// <summary>
        /// Copies both arguments into a new instance without validating them.
        /// </summary>
        public static CombinedEvaluatorState Create(EvaluatorState evalState, RunMode runMode)
        {
            return new CombinedEvaluatorState
            {
                State = evalState,
                RunMode = runMode,
            };
        }
    }

    /// <summary>
    /// Start and stop requests share this type and Start selects the direction. CreateStop fixes
    /// RunMode.Idle and clears both flags, so a stop built that way never carries flash-clear or
    /// cold-start options.
    /// </summary>
    public class StartStopPlcParams
    {
        public Item Controller;
        public bool Start;
        public RunMode RequestedRunMode;
        public bool ClearFlashVariables;
        public bool RunAsColdStart;
        public SharkClient<byte> ClientInstance;

        /// <summary>
        /// Legacy constructor that sets every field except ClientInstance, which stays null.
        /// </summary>
        [Obsolete]
        public StartStopPlcParams(Item controller, bool start,
            RunMode requestedRunMode = RunMode.Run, bool clearFlashVariables = false, bool runAsColdStart = false)
        {
            this.Controller = controller;
            this.Start = start;
            this.RequestedRunMode = requestedRunMode;
            this.ClearFlashVariables = clearFlashVariables;
            this.RunAsColdStart = runAsColdStart;
        }

        /// <summary>
        /// Private constructor behind CreateStop and CreateStart, and the only constructor that
        /// sets ClientInstance.
        /// </summary>
        StartStopPlcParams(Item controller,
            SharkClient<byte> clientInstance,
            bool start,
            RunMode requestedRunMode,
            bool clearFlashVariables,
            bool runAsColdStart)
        {
            this.Controller = controller;
            this.ClientInstance = clientInstance;
            this.Start = start;
            this.RequestedRunMode = requestedRunMode;
            this.ClearFlashVariables = clearFlashVariables;
            this.RunAsColdStart = runAsColdStart;
        }

        public static StartStopPlcParams CreateStop(Item controller, SharkClient<byte> clientInstance) =>
            new StartStopPlcParams(controller, clientInstance, false, RunMode.Idle, false, false);

        /// <summary>
        /// A start uses the caller's run mode, while flash clearing and cold start default to off.
        /// </summary>
        public static StartStopPlcParams CreateStart(Item controller, SharkClient<byte> clientInstance, RunMode requestedRunMode, bool clearFlashVariables = false, bool runAsColdStart = false) =>
            new StartStopPlcParams(controller, clientInstance, true, requestedRunMode, clearFlashVariables, runAsColdStart);
    }

    /// <summary>
    /// Describes what to wait for on a controller: either an explicit set of acceptable evaluator
    /// states or a callback that judges a state together with its run mode.
    /// </summary>
    public class WaitForEvaluatorStateParams
    {
        public Item Controller;
        public IEnumerable<EvalState> States;
        public SharkClient<byte> ClientInstance;
        
        /// <summary>
        /// Only the callback constructor sets this, and it sets States to null. The other
        /// constructors leave it null, so an instance built through a constructor holds exactly one
        /// of the two criteria.
        /// </summary>
        public Func<EvalState, RunMode, bool> CheckCallback;

        public WaitForEvaluatorStateParams(Item controller, IEnumerable<EvalState> states)
        {
            this.Controller = controller;
            this.States = states;
        }

        public WaitForEvaluatorStateParams(Item controller, IEnumerable<EvalState> states, 
            SharkClient<byte> clientInstance)
        {
            this.Controller = controller;
            this.States = states;
            this.ClientInstance = clientInstance;
        }

        public WaitForEvaluatorStateParams(Item controller, Func<EvalState, RunMode, bool> checkCallback,
            SharkClient<byte> clientInstance)
        {
            this.Controller = controller;
            this.CheckCallback = checkCallback;
            this.States = null;
            this.ClientInstance = clientInstance;
        }
    }
}
