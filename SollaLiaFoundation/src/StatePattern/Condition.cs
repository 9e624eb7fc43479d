/*
 * Defines the checks a Transition runs before it fires. Test decides whether the transition may
 * fire, and a condition that also implements IConditionEvent is told once all of its transition's
 * conditions pass. The trigger kind reads a bool parameter of the StateMachine and clears it on
 * transition, so each setting fires at most one transition.
 */
using System;

namespace SollaLia.Foundation.StatePattern
{
    /// <summary>
    /// 转移条件
    /// </summary>
    public interface ICondition
    {
        bool Test(StateMachine stateMachine, State nextState, object data);
    }

    /// <summary>
    /// 转移发生时收到通知的条件
    /// </summary>
    public interface IConditionEvent
    {
        void OnTransition(StateMachine stateMachine, State nextState, object data);
    }

    /// <summary>
    /// 闭包条件
    /// </summary>
    public class FuncCondition : ICondition
    {
        private Func<bool> _func;

        public FuncCondition(Func<bool> func)
        {
            _func = func;
        }

        public bool Test(StateMachine stateMachine, State nextState, object data)
        {
            return _func();
        }
    }

    public class TrueCondition : ICondition
    {
        public bool Test(StateMachine stateMachine, State nextState, object data)
        {
            return true;
        }
    }
    
    public class TriggerCondition : ICondition, IConditionEvent
    {
        private int _hashcode;

        public TriggerCondition(string name)
        {
            // Uses the same string hash as StateMachine.SetParameter(string, ...), so a trigger
            // built from a name matches a parameter set under that name.
            _hashcode = name.GetHashCode();
        }

        public TriggerCondition(int hashcode)
        {
            _hashcode = hashcode;
        }

        public bool Test(StateMachine stateMachine, State nextState, object data)
        {
            return stateMachine.GetParameter<bool>(_hashcode);
        }

        public void OnTransition(StateMachine stateMachine, State nextState, object data)
        {
            stateMachine.SetParameter(_hashcode, false);
        }
    }
}
