namespace SollaLia.Foundation.StatePattern
{
    public class TrueCondition : ICondition
    {
        public bool Test(StateMachine stateMachine, State nextState, object data)
        {
            return true;
        }
    }
    
    /// <summary>
    /// Acts as a one-shot trigger: it passes while the bool parameter is true and clears it when
    /// its transition fires.
    /// </summary>
    public class TriggerCondition : ICondition, IConditionEvent
    {
        private int _hashcode;

        public TriggerCondition(string name)
        {
            // Must use the same hash as SetParameter(string) so that setting the trigger by name
            // is seen here.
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

        public void OnTransition(StateMachine stateMachine, State transition, object data)
        {
            stateMachine.SetParameter(_hashcode, false);
        }
    }
}
