/*
 * Shows one AvatarAnimation at a time through BoneTransforms, a read-only view over the pose array
 * that Blend rewrites in place, so a collection handed out once stays current. The constructor,
 * Play and Update each end with Blend. Play keeps the pose on screen in fromPose before it
 * switches animation, and Update moves the animation and the blend clock forward together.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace SimpleGame
{
    /// <summary>
    /// Plays one avatar animation at a time. Play starts the new animation from its beginning and
    /// blends from the pose shown at that moment over BlendTime, so a gesture never snaps.
    /// </summary>
    class AvatarBlendedAnimation : IAvatarAnimation
    {
        static readonly TimeSpan BlendTime = TimeSpan.FromSeconds(0.25);
        AvatarAnimation current;
        /// <summary>
        /// Starts at BlendTime, so the first animation shows with no blend.
        /// </summary>
        TimeSpan blendPosition = BlendTime;
        readonly Matrix[] fromPose;
        readonly Matrix[] pose;

        public AvatarBlendedAnimation(AvatarAnimation startAnimation)
        {
            current = startAnimation;
            fromPose = new Matrix[startAnimation.BoneTransforms.Count];
            pose = new Matrix[fromPose.Length];
            BoneTransforms = new ReadOnlyCollection<Matrix>(pose);
            Blend();
        }

        public ReadOnlyCollection<Matrix> BoneTransforms { get; private set; }

        public AvatarExpression Expression
        {
            get { return current.Expression; }
        }

        public void Play(AvatarAnimation animation)
        {
            // This copy comes before the switch, so a Play during a blend starts from the
            // half-blended pose on screen.
            pose.CopyTo(fromPose, 0);
            current = animation;
            current.CurrentPosition = TimeSpan.Zero;
            blendPosition = TimeSpan.Zero;
            Blend();
        }

        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            current.Update(elapsedAnimationTime, loop);
            if (blendPosition < BlendTime)
                blendPosition += elapsedAnimationTime;
            Blend();
        }

        void Blend()
        {
            if (blendPosition >= BlendTime)
            {
                current.BoneTransforms.CopyTo(pose, 0);
                return;
            }
            // The weight grows in a straight line with time: 0.1 s into the 0.25 s blend gives a
            // weight of 0.4.
            float weight = (float)(blendPosition.Ticks / (double)BlendTime.Ticks);
            for (int i = 0; i < pose.Length; i++)
                pose[i] = Matrix.Lerp(fromPose[i], current.BoneTransforms[i], weight);
        }
    }
}
