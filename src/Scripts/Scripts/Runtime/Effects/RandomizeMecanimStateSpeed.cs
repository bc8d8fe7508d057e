using UnityEngine;

namespace leash.game.effects
{
    /// <summary>
    /// Sets up a random speed to play an animation on OnStateEnter of the animator
    /// </summary>
    public class RandomizeMecanimStateSpeed : StateMachineBehaviour 
    {
        public float MinSpeed = 0.9f;
        public float MaxSpeed = 1f;

        public override void OnStateEnter(Animator pAnimator, AnimatorStateInfo oStateInfo, int nLayerIndex)
        {
            // Sets the whole Animator's speed, which persists after this state exits.
            pAnimator.speed = Random.Range(MinSpeed, MaxSpeed);
        } 
    }
}
