// Stand-in for Unity's Standard Assets image effect BloomOptimized: only the intensity the game animates.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects {
    public class BloomOptimized : MonoBehaviour {
        public float intensity;
    }
}
