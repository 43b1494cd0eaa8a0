// Stand-in for the Spine runtime for Unity: a skeleton animation only records which skeleton it
// shows and which animation plays; nothing is drawn.
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonDataAsset : Object
    {
        public bool loaded;

        public void Reset() { loaded = false; }
    }

    public class SkeletonAnimation : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string AnimationName = "";
        public bool loop;

        public void Initialize(bool overwrite)
        {
            skeletonDataAsset.loaded = true;
        }
    }
}
