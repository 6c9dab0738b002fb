/*
 * Adds no behavior of its own to the Popup base class.
 */
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
    public class UnknownErrorPopup : Popup
    {
    }
}
