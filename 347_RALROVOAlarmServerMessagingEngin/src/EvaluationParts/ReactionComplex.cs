/*
 * Holds the settings of a composite reaction: named send reactions with delays, a repeat count, a
 * repeat delay and flags. ReactionComplexInst reads them through its ProtoReaction reference and
 * runs the schedule, while Action here passes control to the base part.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
    public class ReactionComplex : CompositionPart
    {
        public string EnableCondition {get; set; }

        /// <summary>
        /// RepeatCount 0 gives one run, and RepeatCount 2 gives three runs, each after waiting
        /// RepeatDelay.
        /// </summary>
        public int RepeatCount;
        public TimeSpan RepeatDelay;
        /// <summary>
        /// Stores the reaction name as the key and its delay from the run start as the value.
        /// </summary>
        public void AddReaction(TimeSpan del, string reaction)
        {
            Reactions.Add(new KeyValuePair<string, TimeSpan>(reaction, del));
        }
        public readonly List<KeyValuePair<string, TimeSpan>> Reactions = new List<KeyValuePair<string, TimeSpan>>();
        /// <summary>
        /// Read by ReactionComplexInst: true selects DoTransitionTrim and makes the enable
        /// condition terminate its accumulators.
        /// </summary>
        public bool TrimByTrigger;
        public bool RestartAfterTriggerChange;


        public ReactionComplex(string id) : base(id)
        {
        }

        public ReactionComplex()
        {
        }

        public override int Action(int i)      
        {
            switch (ParentEvaluation.CurrentState)
            {
                case 1:
                    {

                        break;
                    }
                case 2:
                    {


                        break;
                    }
                case 3:
                    {
                        break;
                    }
            }
            return base.Action(i);
        }
    }
}
