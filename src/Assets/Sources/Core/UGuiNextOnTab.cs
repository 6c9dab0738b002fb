/*
 * Moves uGUI selection with the keyboard. Tab selects the next control down the navigation graph
 * and Shift+Tab the next one up, wrapping to the far end when there is none. The EventSystem is
 * looked up lazily and kept.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BravelandOnline
{
    public class UGuiNextOnTab : MonoBehaviour
    {
        EventSystem system;

        void Update()
        {
            if (!system)
            {
                system = EventSystem.current;
                if (!system)
                {
                    return;
                }
            }
            if(system.currentSelectedGameObject == null)
            {
                return;
            }
            if(!Input.GetKeyDown(KeyCode.Tab))
            {
                return;
            }
            var current = system.currentSelectedGameObject.GetComponent<Selectable>();
            if (current == null)
            {
                return;
            }
            var shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            var next = shift ? current.FindSelectableOnUp() : current.FindSelectableOnDown();

            // Wrap by walking the opposite way until it ends. Example with fields A, B and C from
            // top to bottom: Tab on C finds nothing below, walks up through B to A and selects A.
            if (next == null)
            {
                next = current;
                Selectable loop;
                if (shift)
                {
                    while((loop = next.FindSelectableOnDown()) != null)
                    {
                        next = loop;
                    }
                }
                else
                {
                    while ((loop = next.FindSelectableOnUp()) != null)
                    {
                        next = loop;
                    }
                }
            }

            var inputField = (next.GetComponent<InputField>());
            if (inputField != null)
                inputField.OnPointerClick(new PointerEventData(system));

            system.SetSelectedGameObject(next.gameObject);
        }
    }
}
