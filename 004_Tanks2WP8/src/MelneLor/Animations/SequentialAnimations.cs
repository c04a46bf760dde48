/*
 * Supplies an ordered list of animations to AnimationChain, built from the constructor arguments
 * and extended through AddAnimation.
 */
using System.Collections.Generic;

namespace MelneLor.Animations
{
    public class SequentialAnimations : AnimationChain
    {
        #region Fields

        private readonly List<IAnimation> _animations;
        #endregion

        public SequentialAnimations(params IAnimation[] animations)
        {
            _animations = new List<IAnimation>(animations);
        }



        public void AddAnimation(IAnimation animation)
        {
            _animations.Add(animation);
        }

        #region Overrides of Animation

        /// <summary>
        /// Indexing with Count rechecked each step yields animations added during enumeration,
        /// which a List enumerator would reject.
        /// </summary>
        protected override IEnumerable<IAnimation> Animations()
        {
            for (int i = 0; i < _animations.Count; i++)
            {
                yield return _animations[i];
            }
        }

        #endregion
    }
}
