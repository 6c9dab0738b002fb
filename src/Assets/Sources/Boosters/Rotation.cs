/*
 * Spins its object around the local Z axis by speed degrees per second, caching the transform in
 * Awake.
 */
using UnityEngine;

namespace BravelandOnline
{
    public class Rotation : MonoBehaviour
    {
        public float speed;

        private Transform _t;

        void Awake ()
        {
            _t = transform;
        }

        void Update ()
        {
            _t.Rotate (Vector3.forward, speed * Time.deltaTime);
        }
    }
}
