/*
 * A small polled state machine. Each State holds transitions sorted by Priority.
 * StateMachine.Update runs the current state's update hook, then asks the optional any-state for a
 * next state and, failing that, the current state; when one is found it switches states with the
 * exit and enter hooks. A Transition passes only if all its conditions pass, and it then notifies
 * its event conditions. Parameters are kept by string hash in a locked dictionary and read by
 * conditions such as TriggerCondition. CurrentState must be set before the first Update, and
 * setting it directly runs no enter hook.
 */
using System;
using System.Collections.Generic;

namespace SollaLia.Foundation.StatePattern
{
    /// <summary>
    /// 状态
    /// </summary>
    public class State
    {
        /// <summary>
        /// 状态名
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 状态转移
        /// </summary>
        private List<Transition> _transitions = new List<Transition>();

        /// <summary>
        /// 构造状态
        /// </summary>
        /// <param name="name"></param>
        public State(string name)
        {
            Name = name;
        }

        /// <summary>
        /// 构造状态
        /// </summary>
        public State() : this("State")
        {
            // nop
        }

        /// <summary>
        /// 添加转移,按优先级排序
        /// </summary>
        /// <param name="transition"></param>
        public void AddTransition(Transition transition)
        {
            _transitions.Add(transition);
            // Re-sorts after every add by ascending Priority, so lower values are tested first: a
            // priority 0 transition beats a priority 5 one. List.Sort is not stable, so
            // transitions with equal Priority may be tested in any order.
            _transitions.Sort(_comparison);
        }

        /// <summary>
        /// 添加一个闭包转移
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="newState"></param>
        /// <param name="priority"></param>
        public void AddTransition(Func<bool> condition, State newState, int priority = 0)
        {
            var transition = new Transition();
            transition.NextState = newState;
            transition.Priority = priority;
            // The closure ignores the machine, the target and the data, and it is evaluated on
            // every Update while this state is being checked.
            transition.AddCondition(new FuncCondition(condition));
            AddTransition(transition);
        }

        /// <summary>
        /// 添加一个条件转移
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="newState"></param>
        /// <param name="priority"></param>
        public void AddTransition(ICondition condition, State newState, int priority = 0)
        {
            var transition = new Transition();
            transition.NextState = newState;
            transition.Priority = priority;
            transition.AddCondition(condition);
            AddTransition(transition);
        }

        /// <summary>
        /// 移除转移
        /// </summary>
        /// <param name="transition"></param>
        public void RemoveTransition(Transition transition)
        {
            _transitions.Remove(transition);
        }

        /// <summary>
        /// 获取下一个状态
        /// </summary>
        /// <param name="stateMachine"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        internal State GetNextState(StateMachine stateMachine, object data)
        {
            // The first passing transition wins and later ones are not tested, so their event
            // conditions do not fire; null means stay in the current state.
            for (var i = 0; i < _transitions.Count; i++)
            {
                if (_transitions[i].Test(stateMachine, data))
                {
                    return _transitions[i].NextState;
                }
            }

            return null;
        }

        /// <summary>
        /// 状态进入
        /// </summary>
        /// <param name="stateMachine"></param>
        /// <param name="data"></param>
        protected internal virtual void OnStateEnter(StateMachine stateMachine, object data)
        {
            // nop
        }

        /// <summary>
        /// 状态更新
        /// </summary>
        /// <param name="stateMachine"></param>
        /// <param name="data"></param>
        protected internal virtual void OnStateUpdate(StateMachine stateMachine, object data)
        {
            // nop
        }

        /// <summary>
        /// 状态退出
        /// </summary>
        /// <param name="stateMachine"></param>
        /// <param name="data"></param>
        protected internal virtual void OnStateExit(StateMachine stateMachine, object data)
        {
            // nop
        }

        private static Comparison<Transition> _comparison = (t1, t2) => t1.Priority.CompareTo(t2.Priority);
    }

    /// <summary>
    /// 状态机
    /// </summary>
    public sealed class StateMachine
    {
        private object _data;

        /// <summary>
        /// 当前状态
        /// </summary>
        public State CurrentState { get; set; }

        private State _anyState;

        private Dictionary<int, object> _parameters = new Dictionary<int, object>();

        /// <summary>
        /// 创建状态机
        /// </summary>
        /// <param name="data"></param>
        public StateMachine(object data)
        {
            _data = data;
        }

        /// <summary>
        /// 创建状态机
        /// </summary>
        public StateMachine() : this(null)
        {
            // nop
        }

        /// <summary>
        /// 更新状态机,建议在TimerManager中注册此方法
        /// </summary>
        public void Update()
        {
            // Does nothing until CurrentState has been assigned.
            if (CurrentState != null)
            {
                State nextState = null;
                // The update hook runs before transitions are tested, so it can set parameters
                // that decide this tick's transition.
                CurrentState.OnStateUpdate(this, _data);

                if (_anyState != null)
                {
                    // Any-state transitions are tried first and win over the current state's own.
                    // They may also target the current state, in which case ChangeState runs its
                    // exit and enter hooks again.
                    nextState = _anyState.GetNextState(this, _data);
                }

                if (nextState == null)
                {
                    nextState = CurrentState.GetNextState(this, _data);
                }

                ChangeState(nextState);
            }
        }

        /// <summary>
        /// 获取状态机参数
        /// </summary>
        /// <param name="name"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T GetParameter<T>(string name)
        {
            return GetParameter<T>(name.GetHashCode());
        }

        /// <summary>
        /// 获取状态机参数
        /// </summary>
        /// <param name="hashcode"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T GetParameter<T>(int hashcode)
        {
            lock (_parameters)
            {
                object value;
                if (_parameters.TryGetValue(hashcode, out value))
                {
                    // This is an unboxing cast, so a stored value of another type throws
                    // InvalidCastException, e.g. SetParameter("x", 1) followed by
                    // GetParameter<bool>("x").
                    return (T) value;
                }

                // A missing key is stored as default(T) and returned, e.g. false for a trigger
                // that was never set.
                _parameters[hashcode] = default(T);
                return default(T);
            }
        }

        /// <summary>
        /// 设置状态机参数
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <typeparam name="T"></typeparam>
        public void SetParameter<T>(string name, T value)
        {
            SetParameter(name.GetHashCode(), value);
        }

        /// <summary>
        /// 设置状态机参数
        /// </summary>
        /// <param name="hashcode"></param>
        /// <param name="value"></param>
        /// <typeparam name="T"></typeparam>
        public void SetParameter<T>(int hashcode, T value)
        {
            // Both this and GetParameter lock the dictionary, so each read or write is serialized
            // between threads.
            lock (_parameters)
            {
                _parameters[hashcode] = value;
            }
        }

        /// <summary>
        /// 设置一个任意状态
        /// </summary>
        /// <param name="state"></param>
        public void SetAnyState(State state)
        {
            // Its transitions are checked on every Update regardless of the current state, but
            // Update never calls its own hooks.
            _anyState = state;
        }

        /// <summary>
        /// 更新状态
        /// </summary>
        /// <param name="nextState"></param>
        private void ChangeState(State nextState)
        {
            // Null leaves the machine where it is. Otherwise the old state's exit runs before the
            // switch and the new state's enter runs after it, even when nextState is the current
            // state.
            if (nextState != null)
            {
                if (CurrentState != null)
                {
                    CurrentState.OnStateExit(this, _data);
                }

                CurrentState = nextState;
                CurrentState.OnStateEnter(this, _data);
            }
        }
    }

    /// <summary>
    /// 状态转移
    /// </summary>
    public sealed class Transition
    {
        private List<ICondition> _conditions = new List<ICondition>();
        private Action<StateMachine, State, object> _onTransition;

        /// <summary>
        /// 目标状态
        /// </summary>
        public State NextState { get; set; }

        /// <summary>
        /// 优先级
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// 添加条件
        /// </summary>
        /// <param name="condition"></param>
        public void AddCondition(ICondition condition)
        {
            _conditions.Add(condition);
            // Event conditions are chained into one delegate, which Test fires once every
            // condition passes.
            if (condition is IConditionEvent)
            {
                _onTransition += (condition as IConditionEvent).OnTransition;
            }
        }

        /// <summary>
        /// 移除条件
        /// </summary>
        /// <param name="condition"></param>
        public void RemoveCondition(ICondition condition)
        {
            _conditions.Remove(condition);
            if (condition is IConditionEvent)
            {
                // Removes one matching subscription, so a condition added twice keeps one
                // subscription.
                _onTransition -= (condition as IConditionEvent).OnTransition;
            }
        }

        /// <summary>
        /// 测试状态转移
        /// </summary>
        /// <param name="stateMachine"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        internal bool Test(StateMachine stateMachine, object data)
        {
            // Stops at the first failing condition, so later conditions are not evaluated; a
            // transition with no conditions always passes.
            for (var i = 0; i < _conditions.Count; i++)
            {
                if (!_conditions[i].Test(stateMachine, NextState, data))
                {
                    return false;
                }
            }

            if (_onTransition != null)
            {
                // Fired inside Test before the state changes, so a TriggerCondition's parameter,
                // for example, is already cleared when the exit and enter hooks run.
                _onTransition(stateMachine, NextState, data);
            }
            
            return true;
        }
    }
}
