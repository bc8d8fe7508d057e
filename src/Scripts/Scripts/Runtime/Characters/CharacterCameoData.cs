/*
 * Assets describing a character cameo: its prefab, a fixed offset, and flags for board placement,
 * flipping and bottom-row handling. The subclasses add the combo or powerup key that
 * CharacterCameoController looks up.
 */
using UnityEngine;

namespace leash.game.characterCameo
{
    public class CharacterCameoData : ScriptableObject
    {
        public GameObject CameoPrefab;
        public Vector3 CameoOffset;

        public bool DynamicLocation;
	    public bool AllowHorizontalFlipping;
        public bool IgnoreBottomRowAdjustment;
    }

    public class CharacterCameoComboData : CharacterCameoData
    {
        public CommonLevelSetRes.eComboPrefabTypes ComboType;
        public bool WaitForCameoBeforeFill;
    }

    public class CharacterCameoPowerupData : CharacterCameoData
    {
        public zFriendFlixUser.GiftTypes PowerupType;
    }
}
