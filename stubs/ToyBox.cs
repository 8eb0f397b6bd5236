// Stand-in for the optional ToyBox plug-in: a toy prop is a ToyBuilding whose rig is its rigidbody.
using UnityEngine;

namespace ToyBox
{
    public class ToyBuilding : MonoBehaviour
    {
        public Rigidbody rig;
    }
}
