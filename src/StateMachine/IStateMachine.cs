/*
 * Machine lifecycle: start at an initial state, stop, suspend, resume and tick.
 */
namespace Carbon.Core.StateMachine
{
    public interface IStateMachine
    {
        void StartFSM(IState initialState);
        void StopFSM();

        void Suspend();
        void Resume();

        void Tick();
    }
}
