/*
 * Generic base for custom-value actions that apply a numeric operation, with a parameter of type
 * TParam, to one value in the graph state. Setting ActionData also builds a
 * CustomValueOperatorNumber for its OperationType, so the data and the operator stay paired.
 * Compute passes both, together with ActionData.Param, to ComputeBase. ComputeBase runs the
 * operation through the graph's custom-value context and turns any exception into an Error result.
 * Copy also clones the data, so a copy and its original do not share it.
 */
using RALROVO.NotificationLibrary.Base.Action.CustomValue.Data;
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.CustomValue;
using RALROVO.NotificationLibrary.Shared.Data;
using Microsoft.Extensions.Logging;
using System;

namespace RALROVO.NotificationLibrary.Base.Action.CustomValue
{
    /// <summary>
    /// This is abstract class, action is transition function, provides computing operation between input and output values
    /// Default execution time is possible set 
    /// </summary>
    public abstract class ActionCustomValueNumberBase<TParam> : ActionCustomValueBase
    {
        public ActionCustomValueNumberBase() : base(Guid.Empty)
        {

        }

        public ActionCustomValueNumberBase(Guid id, ActionCustomValueNumberBaseData<TParam> actionData) : base(id)
        {
            this.ActionData = actionData;
        }


        ActionCustomValueNumberBaseData<TParam> m_ActionData;
        ICustomValueOperator<TParam> m_ValueOperator;
        public ActionCustomValueNumberBaseData<TParam> ActionData
        {
            get
            {
                return m_ActionData;
            }
            set
            {
                m_ActionData            = value;
                // The operator takes OperationType at the moment of assignment, so changing
                // OperationType on the same data object later does not change it; assigning null
                // data leaves no operator.
                m_ValueOperator         = value != null ? new CustomValueOperatorNumber<TParam>(m_ActionData.OperationType) : null;
            }
        }

        protected override ActionCustomValueBaseData GetBaseData()
        {
            return ActionData;
        }

        public override Result Compute(Guid graphId, GraphStateCtxCustomValues graphStateCtxCustomValues)
        {
            // ActionData must be set, because ActionData.Param is read here, before ComputeBase's
            // try block.
            return ComputeBase(graphStateCtxCustomValues, ActionData, ActionData.Param, m_ValueOperator);
        }



        protected Result ComputeBase(GraphStateCtxCustomValues graphStateCtxCustomValues, ActionCustomValueBaseData baseData, TParam paramValue, ICustomValueOperator<TParam> valueOperator)
        {
            Result result = null;

            try
            {
                // The target is looked up with the name and id exactly as they are stored in
                // baseData.
                graphStateCtxCustomValues.DoOperationWithValue<TParam>(
                                                                        baseData.ValueName, 
                                                                        baseData.ValueId, 
                                                                        paramValue, 
                                                                        valueOperator,
                                                                        true);

                result = new Result(ResultCodeType.Ok);
            }
            catch (Exception exc)
            {
                // The exception is not rethrown; the caller sees only an Error result that carries
                // it. Logging goes through m_Logger, so Init should have run first.
                result = new Result(ResultCodeType.Error, exc);
                m_Logger.LogError(String.Format("ActionCustomValueNumberBase of type={0} with TParam={1} - DoOperationWithValue error: {2}",  this.GetType(), typeof(TParam), exc));
            }

            return result;
        }


        public override IAction Copy()
        {
            // The memberwise clone still shares the operator with this action; assigning
            // ActionData below builds a fresh operator for the cloned data.
            ActionCustomValueNumberBase<TParam> res = (ActionCustomValueNumberBase<TParam>) base.Copy();

            if (this.ActionData != null)
            {
                res.ActionData              = (ActionCustomValueNumberBaseData<TParam>) this.ActionData.Copy();
            }

            return res;
        }
    }
}
