/*
 * Contract for objects that build a map reward from an index.
 */
using UnityEngine;

public interface IMapRewardBuilder
{
    void BuildMapReward(int rewardIndex);
}
