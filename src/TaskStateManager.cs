using System.Collections;

namespace Sage.UI.AppShell
{
	/// <summary>
	/// Internal use only
	/// Class for tracking task state and reason
	/// </summary>
    internal class TaskStateInfo
    {
        private byte m_state;
        private string m_reason;
        public TaskStateInfo(byte stateVal, string reason)
        {
            m_state = stateVal;
            m_reason = reason;
        }
        public byte State { get { return m_state; } }
        public string Reason { get { return m_reason; } }
    }
	/// <summary>
	/// Internal use only
	/// This class implements complex state evaluation for tasks
	/// and presents that state to those concerned with the state.
	/// In other words, this class centralizes task enable/visible
	/// requests and allows the task to be disabled if more than one
	/// entity has disallowed it.
	/// </summary>
	internal partial class TaskStateManager
	{
		/// <summary>
		/// Distinct bits: a vote stores the states it leaves alone, e.g. an enabled veto stores 3
		/// &amp; ~1 = 2.
		/// </summary>
		private const byte	ENABLED_STATE	= 1;
		private const byte	VISIBLE_STATE	= 2;

        /// <summary>
        /// Vetoes per state; a count drops only when a stored vote is removed, so it stays at or
        /// above zero.
        /// </summary>
        private int[] _vetoCount = new int[2];
		private short ENABLED_VETO = 0;
		private short VISIBLE_VETO = 1;

        private Hashtable _StateVotes = new Hashtable();

		public TaskStateManager()
		{
		}

		public bool Enabled
		{
			get{ return _vetoCount[this.ENABLED_VETO] == 0; }
		}

		public bool Visible
		{
			get{ return _vetoCount[this.VISIBLE_VETO] == 0; }
		}

		public void SetEnabled(object changer, bool enabledVal, string reason)
		{
			SetState(changer, enabledVal, ENABLED_STATE, reason);
		}

		public void SetVisible(object changer, bool visibleVal, string reason)
		{
			SetState(changer, visibleVal, VISIBLE_STATE, reason);
		}

		/// <summary>
		/// Creates a state manager that starts with the same votes.
		/// </summary>
		public TaskStateManager Copy()
		{
			TaskStateManager copy = new TaskStateManager();
			// Counts and votes are cloned together so they stay in step; both clones are shallow.
			copy._vetoCount = (int[])_vetoCount.Clone();
			copy._StateVotes = (Hashtable)_StateVotes.Clone();
			return copy;
		}

        public IList DisabledReasons
        {
            get
            {
                ArrayList disabledReasons = new ArrayList();
                // Order is unspecified; a changer vetoing both states gives its reason twice.
                foreach (DictionaryEntry entry in _StateVotes)
                {
                    TaskStateInfo state_info = (TaskStateInfo)entry.Value;
                    // A veto with a null reason still counts but is not listed.
                    if (state_info.Reason != null)
                    {
                        if ((state_info.State & TaskStateManager.ENABLED_STATE) == 0 ||
                            (state_info.State & TaskStateManager.VISIBLE_STATE) == 0)
                        {
                            disabledReasons.Add(state_info.Reason);
                        }
                    }
                }
                return disabledReasons;
            }
        }
	}
}
