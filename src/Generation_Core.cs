using BepInEx;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MapGenerator
{
    /// <summary>
    /// Parent Class - All generators use this to work
    /// </summary>
    public class Generation_Core : MonoBehaviour
    {
        /// <summary>
        /// The base version only waits one frame. Generators override it with their own stages.
        /// </summary>
        public virtual IEnumerator GenerateProps()
        {
            yield return null;
        }
    }
}
