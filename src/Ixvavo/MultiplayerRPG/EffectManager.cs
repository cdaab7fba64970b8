/*
 * Builds a name-to-prefab map of the cast, active and potion-use effects found in
 * GameNetworkManagerConfig's skill and item data, and spawns copies by name under a parent. Init
 * must run after those data maps are filled and before SpawnEffect, because lookups only see
 * registered effects. The single shared instance is created on first access to Singleton.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Ixvavo.MultiplayerRPG
{
    /// <summary>
    /// Holds the skill and item effects by name, so the clients can show an effect the server names.
    /// </summary>
    public class EffectManager
    {
        protected static EffectManager singleton;
        public static EffectManager Singleton
        {
            get
            {
                if (singleton == null)
                    singleton = new EffectManager();
                return singleton;
            }
        }

        protected Dictionary<string, GameObject> effects;
        public Dictionary<string, GameObject> Effects
        {
            get
            {
                if (effects == null)
                    effects = new Dictionary<string, GameObject>();
                return effects;
            }
        }

        public void Init()
        {
            // Clearing first makes a repeat Init rebuild the map rather than merge into it.
            Effects.Clear();
            foreach (var skillData in GameNetworkManagerConfig.SkillDataMap.Values)
            {
                AddEffect(skillData.castSkillEffect);
                AddEffect(skillData.activeSkillEffect);
            }
            foreach (var itemData in GameNetworkManagerConfig.ItemDataMap.Values)
                AddEffect(itemData.usePotionEffect);
        }

        protected void AddEffect(GameObject effect)
        {
            if (effect != null)
                Effects[effect.name] = effect;
        }

        /// <summary>
        /// Null when no effect has the name.
        /// </summary>
        public GameObject SpawnEffect(string effectName, Transform parent)
        {
            GameObject effect;
            // A null name makes Dictionary.TryGetValue throw ArgumentNullException instead of
            // returning null.
            if (!Effects.TryGetValue(effectName, out effect))
                return null;
            var result = Object.Instantiate(effect);
            result.transform.SetParent(parent);
            result.transform.localPosition = Vector3.zero;
            // The copy is placed at the parent's origin and activated, so an effect stored
            // inactive still shows. A null parent leaves it at the scene root.
            result.SetActive(true);
            return result;
        }
    }
}
