using UnityEngine;

namespace TelraTia.StoreFront
{
    /// <summary>
    /// Marks the object of a store pack's buy button; the pack's own visuals hang under it.
    /// </summary>
    public class StorePackController : MonoBehaviour
    {
    }
}
