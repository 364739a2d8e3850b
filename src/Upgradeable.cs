/*
 * Tracks a building's upgrade level and shows the matching model from upgrades, sending UpgradeTo
 * to the object's components on each change.
 */
using System;
using UnityEngine;


public class Upgradeable : MonoBehaviour
{
    public Upgrade[] upgrades;
    public int level = 0;

    public void OnInit()
    {
        level = 0;
    }
    #region Saving Infrastructure
    [System.Serializable]
    public class UpgradeableSaveData : SaveClass<Upgradeable, UpgradeableSaveData>
    {
        public int level;
        public override UpgradeableSaveData Pack(Upgradeable obj)
        {
            level = obj.level;
            return this;
        }
        /// <summary>
        /// Restores through SetUpgrade, so the models and UpgradeTo listeners match the saved
        /// level.
        /// </summary>
        public override Upgradeable Unpack(Upgradeable obj)
        {
            obj.SetUpgrade(level);
            return obj;
        }
    }
    #endregion
    /// <summary>
    /// The caller must ensure level + 1 is a valid index, for example by checking IsFullyUpgraded;
    /// this always reports success.
    /// </summary>
    internal bool TryUpgrade()
    {
        SendMessage("UpgradeTo", level + 1, SendMessageOptions.DontRequireReceiver);
        StartCoroutine(GetComponent<Building>().AnimateUpgrade(6, upgrades[level].model));
        upgrades[level + 1].model.SetActive(true);
        level++;
        return true;
    }

    public void SetUpgrade(int _level)
    {
        level = _level;
        for (int i = 0; i < upgrades.Length; i++)
        {
            upgrades[i].model.SetActive(false);
        }
        SendMessage("UpgradeTo", level, SendMessageOptions.DontRequireReceiver);
        upgrades[level].model.SetActive(true);
    }

    internal bool IsFullyUpgraded()
    {
        return level == (upgrades.Length - 1);
    }

    /// <summary>
    /// Shows only the level 0 model and leaves level unchanged.
    /// </summary>
    void OnShutdown()
    {
        for (int i = 0; i < upgrades.Length; i++)
        {
            upgrades[i].model.SetActive(i == 0);
        }
    }
}
