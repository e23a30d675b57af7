using System.Collections.Generic;
using UnityEngine;

namespace PuzzleBlock
{
    /// <summary>
    /// Values are the number of lines cleared at once.
    /// </summary>
    public enum PraiseEnum
    {
        Good = 2,
        Great = 3,
        Excellent = 4,
        Perfect = 5
    }

    public class EffectDatabase : ScriptableObject
    {
        public Dictionary<PraiseEnum, GameObject> effectDictionary = new Dictionary<PraiseEnum, GameObject>();
    }
}
