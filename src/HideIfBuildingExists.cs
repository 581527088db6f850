/*
 * Deactivates its GameObject at Start if the given upgrade is already built. Later builds have no
 * effect.
 */
using UnityEngine;
using Mivoza;

public class HideIfBuildingExists : MonoBehaviour
{
    public UpgradeManager.UpgradeUICategory upgradeUICategory;
    public int id;

    void Start()
    {
        if(SaveData.IsBuilt(upgradeUICategory, id))
        {
            gameObject.Deactivate();
        }
    }

    void Update()
    {
        
    }
}
