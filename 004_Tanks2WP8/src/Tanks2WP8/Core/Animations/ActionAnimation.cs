/*
 * Wraps a delegate as an IAnimation that finishes at once when started.
 */
using System;
using MelneLor.Animations;

namespace Tanks2WP8.Core.Animations
{
	public class ActionAnimation : IAnimation
	{
		public event EventHandler Complete;
		private readonly Action _action;

		public ActionAnimation(Action action)
		{
			_action = action;
		}

		public void Start()
		{
			_action.Invoke();
			// Complete fires synchronously after the action returns; if the action throws, it
			// never fires.
			if (Complete != null)
				Complete.Invoke(this, new EventArgs());
		}
	}

}
