/*
 * Checks the state machine's trigger parameters, transition priorities with an any-state, and the
 * rule that all conditions of a transition must hold. Traced adds each enter, update and exit call
 * to a shared list, so the tests can assert the exact order of calls.
 */
using System.Collections.Generic;
using SollaLia.Foundation.StatePattern;
using Xunit;

public class StateMachineTests
{
    private sealed class Traced : State
    {
        private readonly List<string> _trace;
        public Traced(string name, List<string> trace) : base(name) { _trace = trace; }
        protected override void OnStateEnter(StateMachine stateMachine, object data) { _trace.Add("enter " + Name); }
        protected override void OnStateUpdate(StateMachine stateMachine, object data) { _trace.Add("update " + Name); }
        protected override void OnStateExit(StateMachine stateMachine, object data) { _trace.Add("exit " + Name); }
    }

    [Fact]
    public void TriggerMovesTheMachineOnceAndClearsItself()
    {
        var trace = new List<string>();
        var idle = new Traced("idle", trace);
        var run = new Traced("run", trace);
        idle.AddTransition(new TriggerCondition("go"), run);
        // The same trigger, given by hash code; because a trigger is cleared when it fires, the
        // third Update stays in run.
        run.AddTransition(new TriggerCondition("go".GetHashCode()), idle);
        var machine = new StateMachine { CurrentState = idle };

        machine.Update();
        machine.SetParameter("go", true);
        machine.Update();
        machine.Update();

        Assert.Same(run, machine.CurrentState);
        Assert.False(machine.GetParameter<bool>("go"));
        // Each Update runs the current state's update first and then checks transitions, so the
        // second call logs "update idle" before "exit idle" and "enter run".
        Assert.Equal(new[] { "update idle", "update idle", "exit idle", "enter run", "update run" }, trace);
    }

    [Fact]
    public void LowestPriorityWinsAndTheAnyStateComesFirst()
    {
        var start = new State("start");
        var low = new State("low");
        var high = new State("high");
        var any = new State("any");
        var fromAny = new State("fromAny");
        bool open = false;
        // The lower priority number wins, so low (1) is chosen over high (5).
        start.AddTransition(() => true, high, 5);
        start.AddTransition(new TrueCondition(), low, 1);
        any.AddTransition(() => open, fromAny, 10);
        var machine = new StateMachine { CurrentState = start };
        // The any-state's transitions apply whatever the current state is; once open is true, the
        // machine moves from low to fromAny.
        machine.SetAnyState(any);

        machine.Update();
        Assert.Same(low, machine.CurrentState);

        open = true;
        machine.Update();
        Assert.Same(fromAny, machine.CurrentState);
    }

    [Fact]
    public void EveryConditionOfATransitionMustPass()
    {
        var start = new State();
        var next = new State("next");
        var transition = new Transition { NextState = next };
        var trigger = new TriggerCondition("armed");
        transition.AddCondition(trigger);
        // A condition that is always false blocks the transition although the trigger is set.
        transition.AddCondition(new FuncCondition(() => false));
        start.AddTransition(transition);
        var machine = new StateMachine { CurrentState = start };
        machine.SetParameter("armed", true);

        machine.Update();
        Assert.Same(start, machine.CurrentState);
        // The trigger is not cleared when its transition does not fire.
        Assert.True(machine.GetParameter<bool>("armed"));
        // An unset parameter reads as the default value of its type.
        Assert.Equal(0, machine.GetParameter<int>("unset"));
    }
}
