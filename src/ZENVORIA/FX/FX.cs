using UnityEngine;

namespace ZENVORIA.FX
{
    /// <summary>
    /// An effect object: its visible part is kept in Representation, a child that can be
    /// switched off while the effect waits to show.
    /// </summary>
    public class FX : MonoBehaviour
    {
        public GameObject Representation;
    }
}
