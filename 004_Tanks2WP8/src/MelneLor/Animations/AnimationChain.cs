/*
 * AnimationChain runs a sequence of animations one after another. Each member's Complete event
 * starts the next member, and Complete is raised once the sequence runs out. Because members are
 * pulled from the enumerator one at a time, an iterator-based Animations() creates each member
 * only when the one before it finishes.
 */
using System;
using System.Collections.Generic;

namespace MelneLor.Animations
{
	public abstract class AnimationChain : IAnimation
	{
		public event EventHandler Complete;
		private IEnumerator<IAnimation> _enumerator;

		protected abstract IEnumerable<IAnimation> Animations();

		public void Start()
		{
			// The enumerator is made only once, so a second Start goes on from the next member
			// instead of starting over.
			if (_enumerator == null)
				_enumerator = Animations().GetEnumerator();

			NextAnimation();
		}

		private void NextAnimation()
		{
			if (_enumerator.MoveNext())
			{
				IAnimation anim = _enumerator.Current;
				anim.Complete += 
					(s, e) =>
					{
						NextAnimation();
					};
				anim.Start();
			}
			else if (Complete != null)
			{
				Complete(this, new EventArgs());
			}
		}
	}
}
