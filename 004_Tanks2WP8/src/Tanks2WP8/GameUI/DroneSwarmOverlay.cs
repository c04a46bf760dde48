/*
 * Draws five copies of a sprite that fly around the centre of the parent area like a swarm. Each
 * drone keeps its goal and velocity in a DroneInfo stored in its Tag. On every Update each drone
 * turns a little toward its goal and moves at a fixed speed. Goals alternate between the centre
 * and a random point 30 vixels from it, so the drones keep looping out and back.
 */
using MelneLor.Controls;
using System;
using System.Collections.Generic;
using Tanks2Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Tanks2WP8.Core;
using Tanks2WP8.Core.Sprites;
using Tanks2Engine.Utilities;
using MelneLor;

namespace Tanks2WP8.GameUI
{
    public class DroneSwarmOverlay : Control
    {
        /// <summary>
        /// Steering state for one drone; Velocity holds the displacement applied in the last frame,
        /// in vixels.
        /// </summary>
        public class DroneInfo
        {
            public Vector2 Goal;
            public Vector2 Velocity;
        }

        private readonly FastRandom _random;
        private readonly Vector2 _center;
        private readonly List<SpriteControl> _drones;
        private readonly Sprite _sprite;

        public DroneSwarmOverlay(ControlBasedScreen parentScreen, Control parentControl, Sprite sprite)
            : base(parentScreen, parentControl)
        {
            _random = new FastRandom();
            _drones = new List<SpriteControl>();
            _sprite = sprite;
            WidthInVixels = Parent.WidthInVixels;
            HeightInVixels = Parent.HeightInVixels;
            // Offsets the centre by half the sprite size, converted from pixels to vixels, so a
            // drone placed at _center draws centred in the parent.
            _center = new Vector2(WidthInVixels / 2, HeightInVixels / 2) - ResolutionProvider.PixelToVixel(new Vector2(sprite.WidthInPixels, sprite.HeightInPixels)) / 2;
            int droneNumber = 5;

            for (int i = 0; i < droneNumber; i++)
            {
                _drones.Add(InitializeDrone(new SpriteControl(parentScreen, this, sprite)));
            }
        }

        public override void Update(GameTime gameTime)
        {
            foreach (var drone in _drones)
            {
                var droneInfo = drone.Tag as DroneInfo;

                var distanceToGoal = Vector2.Distance(droneInfo.Goal, drone.RelativePositionInVixels);
                var distancePastGoal = Vector2.Distance(droneInfo.Goal, drone.RelativePositionInVixels + droneInfo.Velocity);

                // A drone counts as arrived when it is within 2 vixels of the goal or when one
                // more step would take it farther away, so it does not circle a goal it keeps
                // overshooting.
                bool atGoal = distanceToGoal < 2 || distanceToGoal < distancePastGoal;

                if (atGoal)
                {
                    // Exact comparison works here because the goal is assigned from _center
                    // itself.
                    if (droneInfo.Goal == _center)
                    {
                        droneInfo.Goal = GenerateDroneGoalPosition();
                    }
                    else
                    {
                        droneInfo.Goal = _center;
                    }
                }

                // Both directions are normalized before blending so the previous speed does not
                // weight the turn; zero vectors are left alone because normalizing them gives NaN.
                Vector2 currentDirection = droneInfo.Velocity;
                if (currentDirection != Vector2.Zero)
                {
                    currentDirection.Normalize();
                }

                Vector2 deisredDirection = droneInfo.Goal - drone.RelativePositionInVixels;
                if (deisredDirection != Vector2.Zero)
                {
                    deisredDirection.Normalize();
                }


                const double TURN_SPEED = 5.0;
                // At 60 frames per second the elapsed time is about 0.0167 s, so amount is about
                // 0.083 and traveled is about 1.67 vixels per frame.
                float amount = (float)(TURN_SPEED * gameTime.ElapsedGameTime.TotalSeconds);
                const float speed = 100f;
                float traveled = speed * (float)gameTime.ElapsedGameTime.TotalSeconds;

                // Blends the old and desired directions. On the first frame Velocity is zero, so
                // the drone heads straight at its goal.
                droneInfo.Velocity = (1.0f - amount) * currentDirection + amount * deisredDirection;

                if (droneInfo.Velocity != Vector2.Zero)
                {
                    droneInfo.Velocity.Normalize();
                }

                droneInfo.Velocity *= traveled;



                drone.RelativePositionInVixels += droneInfo.Velocity;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// A new drone starts on its own goal, so its first Update treats it as arrived and
        /// retargets it to the centre.
        /// </summary>
        private SpriteControl InitializeDrone(SpriteControl drone)
        {
            var goal = GenerateDroneGoalPosition();
            drone.RelativePositionInVixels = goal;

            drone.Tag = new DroneInfo { Goal = goal, Velocity = Vector2.Zero };
        
            return drone;
        }

        /// <summary>
        /// Returns a point at a uniformly random angle on a circle of radius 30 vixels around
        /// _center.
        /// </summary>
        private Vector2 GenerateDroneGoalPosition()
        {
            double angle = _random.NextDouble() * (2 * Math.PI);
            return _center + 30 * new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }
    }
}
