/*
 * On Awake, preloads each assigned sprite bundle, skipping null or destroyed entries.
 */
using UnityEngine;

public class Preload : MonoBehaviour {
	public PPSpriteBundle[] spriteBundles;
	void Awake(){
		if( spriteBundles != null ){
			foreach( var ppsp in spriteBundles ){
				if( ppsp ){
					ppsp.Preload();
				}
			}
		}
	}
}
