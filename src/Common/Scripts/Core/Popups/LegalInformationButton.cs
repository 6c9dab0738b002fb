/*
 * Makes a button open the legal popup: on Start it wires the tap of a PPButtonBase on the same
 * object, if one is present.
 */
using UnityEngine;
using RalteNex;

namespace BravelandOnline {
  public class LegalInformationButton : MonoBehaviour
  {
  	public LegalPopup legalPopupPrototype;
  	
  	private void Start()
  	{
  		PPButtonBase component = base.GetComponent<PPButtonBase>();
  
  		if (component) {
  			component.Tap = delegate(PPButtonBase b) {
  				Popup.Spawn(legalPopupPrototype);
  			};
  		}
  	}
  }
}
