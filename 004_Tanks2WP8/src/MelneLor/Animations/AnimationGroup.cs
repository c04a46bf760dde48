/*
 * AnimationGroup tracks its running members in a list. Each member removes itself from the list
 * when it completes, and the group raises Complete when the list becomes empty. Since finished
 * members are dropped, the group is spent after one run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MelneLor.Animations
{
	/// <summary>
	/// Starts all members together and completes when the last one has completed. Members can
	/// also be given with a collection initialiser.
	/// </summary>
	public class AnimationGroup : IAnimation, IEnumerable
	{
		private readonly List<IAnimation> _animations;
		public event EventHandler Complete;

		public AnimationGroup(params IAnimation[] animations)
		{
			_animations = new List<IAnimation>(animations);

			foreach (IAnimation a in _animations)
				a.Complete += OnAnimationComplete;
		}

		public void Add(IAnimation animation)
		{
			_animations.Add(animation);
			animation.Complete += OnAnimationComplete;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _animations.GetEnumerator();
		}

		public void Start()
		{
			if (_animations.Count > 0)
			{
				// A copy is iterated because a member can complete inside its own Start. An empty
				// group does this, for instance. Its handler then removes it from the list while
				// the loop is still running.
				foreach (IAnimation anim in _animations.ToList())
					anim.Start();
			}
			else
			{
				// With no members, the group completes straight away, so a chain that contains it
				// moves on.
				if (Complete != null)
					Complete(this, new EventArgs());
			}
		}

		private void OnAnimationComplete(object sender, EventArgs eventArgs)
		{
			var anim = (IAnimation)sender;
			_animations.Remove(anim);

			if (_animations.Count == 0 && Complete != null)
			{
				Complete(this, new EventArgs());
			}
		}
	}
}
