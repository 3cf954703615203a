/*
 * Wraps a project's run action so that a periodic scheduler can call it. PeriodicalRuntimeItem
 * gives the fixed evaluation period as its next scheduling interval and calls the descriptor's
 * LocalRunImplementation on each Process.
 */
using global::System;
using RALROVO.SCADA.Server.Data;
using RALROVO.Core.Multithreading;


namespace RALROVO.SCADA.Server.Data
{
    internal class RunningProjectDescriptor
    {
        public RunningProjectDescriptor(Action localRunImplementation)
        {
            LocalRunImplementation = localRunImplementation;
        }

        public Action LocalRunImplementation;
     
    }
    
    internal class PeriodicalRuntimeItem : IPeriodicalItem<RunningProjectDescriptor>
    {
        public PeriodicalRuntimeItem(RunningProjectDescriptor descriptior, TimeSpan evalPeriod)
        {
            this.m_Descriptior = descriptior;
            this.m_EvalPeriod = evalPeriod;
        }
        public TimeSpan NextScheduling {get { return this.m_EvalPeriod; } }
        public void Process()
        {
            // An exception from the action reaches the caller of Process.
            m_Descriptior.LocalRunImplementation();
        }

        private RunningProjectDescriptor m_Descriptior;
        private readonly TimeSpan m_EvalPeriod;
    }

}
