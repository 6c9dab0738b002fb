/*
 * Declares PlayerBehaviour as an empty subclass of Player.Behaviour that has only a parameterless
 * constructor.
 */
using UnityEngine;

namespace BravelandOnline.Core {
    // Player behaviour
    public class PlayerBehaviour : Player.Behaviour {
        public PlayerBehaviour() {
        }
    }
}
