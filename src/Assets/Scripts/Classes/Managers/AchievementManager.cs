/*
 * Subsystem that keeps the friends-playing achievement in step with the Facebook manager. It
 * subscribes to the manager's Updated event when initialized and unsubscribes on shutdown.
 */
using leash.core.subsystems;
using leash.core.utility;
using leash.game.events;
using MatchThree;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace leash.game.achievements
{
    internal class AchievementManager : ISubsystem, IAchievementManager
    {
        private leash.core.facebook.IFacebookManager m_Facebook;

        public Type[] GetDependencies()
        {
            return new Type[]
            {
                typeof(leash.core.facebook.IFacebookManager)
            };
        }

        public IEnumerator Initialize(SubsystemContainer container)
        {
            m_Facebook = container.Get<leash.core.facebook.IFacebookManager>();

            m_Facebook.Updated += FacebookUpdated;

            yield return InitializeResult.Success;

            yield break;
        }

        public void Shutdown()
        {
            m_Facebook.Updated -= FacebookUpdated;
        }

        /// <summary>
        /// Runs on every Facebook update whatever its result, and sets the achievement progress to
        /// the current friend count rather than adding to it.
        /// </summary>
        private void FacebookUpdated(leash.core.facebook.UpdateResult result)
        {
            AchievementTracker.Instance.SetAchievementProgress(AchievementInfo.AchievementType.FriendsPlaying, m_Facebook.GetFriendCount());
        }
    }
}
