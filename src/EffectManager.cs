/*
 * Spawns praise effects from a shared pool. An int index is checked against PraiseEnum, mapped to
 * a prefab through the effect database, and spawned under this object at a given world position.
 * PreLoadPool warms the pool, and OnDestroy clears it.
 */
using System;
using BoardGame.Pool;
using Sirenix.OdinInspector;
using UnityEngine;

namespace PuzzleBlock
{
    public class EffectManager : MonoBehaviour, IEffectManager
    {
        [Required]
        [SerializeField]
        private EffectDatabase effectDatabase;

        private GameObject _effect;

        private void OnDestroy()
        {
            SimplePool.ClearPool();
        }

        public void PreLoadPool()
        {
            foreach (var pair in effectDatabase.effectDictionary)
            {
                // Tops up each prefab's pool to one stored copy: with none stored the amount is 1,
                // with one stored it is 0.
                var preloadAmount =  1 - SimplePool.GetStackCount(pair.Value.gameObject);
                var preloads = SimplePool.Preload(pair.Value.gameObject, preloadAmount);

                for (int i = 0; i < preloads.Length; i++)
                {
                    preloads[i].transform.SetParent(this.transform);
                }
            }
        }

        public void PutPriaseEffect(int index, Vector3 position)
        {
            // Undefined indexes are ignored, so the cast below only ever sees defined values.
            if (!Enum.IsDefined(typeof(PraiseEnum), index))
                return;
            var effect = SimplePool.Spawn(GetEffect((PraiseEnum) index));
            effect.transform.SetParent(this.transform);
            effect.transform.position = position;
        }

        private GameObject GetEffect(PraiseEnum praiseEnum)
        {
            return effectDatabase.effectDictionary.TryGetValue(praiseEnum, out _effect) ? _effect : null;
        }
    }
}
