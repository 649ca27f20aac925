using System;

namespace Sage.UI.AppShell
{
	internal partial class TaskStateManager
	{
		/// <summary>
		/// Records a changer's vote on a state: a changer that sets the state false vetoes it,
		/// with its reason, until it sets it true again; one vote per changer and state.
		/// </summary>
		/// <param name="changer">The object making the change.</param>
		/// <param name="value">The changer's vote.</param>
		/// <param name="state">ENABLED_STATE or VISIBLE_STATE.</param>
		/// <param name="reason">The reason for the change.</param>
		private void SetState(object changer, bool value, byte state, string reason)
		{
			// Tuple.Create compares by value, so a later call with the same changer and state
			// finds this key again.
			object vote = Tuple.Create(changer, state);
			bool vetoed = _StateVotes.Contains(vote);
			int veto = state == ENABLED_STATE ? ENABLED_VETO : VISIBLE_VETO;

			if (value)
			{
				if (vetoed)
				{
					_vetoCount[veto]--;
					_StateVotes.Remove(vote);
				}
			}
			else
			{
				// A repeated false vote is counted once; only its reason is replaced.
				if (!vetoed)
				{
					_vetoCount[veto]++;
				}
				// The vote keeps the other state's bit: it vetoes only this state.
				_StateVotes[vote] = new TaskStateInfo((byte)((ENABLED_STATE | VISIBLE_STATE) & ~state), reason);
			}
		}
	}
}
