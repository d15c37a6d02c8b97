// Stand-in for the ARCore SDK (GoogleARCore): a point fixed in the tracked world.
using UnityEngine;

namespace GoogleARCore
{
    public class Anchor : MonoBehaviour
    {
    }
}
