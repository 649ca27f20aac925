namespace Sage.UI.AppShell
{
	internal partial class TaskStateManager
	{
		/// <summary>
		/// Records a changer's vote on a state: a changer that sets the state false vetoes it
		/// until it sets it true again; one vote per changer and state.
		/// </summary>
		/// <param name="changer">The object making the change.</param>
		/// <param name="value">The changer's vote.</param>
		/// <param name="state">ENABLED_STATE or VISIBLE_STATE.</param>
		/// <param name="reason">The reason for the change.</param>
		private void SetState(object changer, bool value, byte state, string reason)
		{
			TaskStateInfo old = (TaskStateInfo)_StateVotes[changer];
			byte oldState = old == null ? (byte)(ENABLED_STATE | VISIBLE_STATE) : old.State;
			byte newState = value ? (byte)(oldState | state) : (byte)(oldState & ~state);
			int veto = state == ENABLED_STATE ? ENABLED_VETO : VISIBLE_VETO;

			if ((oldState & state) != 0 && (newState & state) == 0)
			{
				_vetoCount[veto]++;
			}
			else if ((oldState & state) == 0 && (newState & state) != 0)
			{
				_vetoCount[veto]--;
			}

			if (newState == (ENABLED_STATE | VISIBLE_STATE))
			{
				_StateVotes.Remove(changer);
			}
			else
			{
				_StateVotes[changer] = new TaskStateInfo(newState, value && old != null ? old.Reason : reason);
			}
		}
	}
}
