/*
 * Concrete, empty subclass of IapManager.Behaviour that adds no members of its own.
 */
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
    public class IapManagerBehaviour : IapManager.Behaviour
    {

    }
}
