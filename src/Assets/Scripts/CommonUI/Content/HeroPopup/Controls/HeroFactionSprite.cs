/*
 * Once the player has loaded, swaps this object's sprite to the current faction's bundle named by
 * baseName. It polls each frame until loading completes, and skips the swap without a sprite, a
 * faction, a bundle, or when that bundle is already in use.
 */
using System.Collections;
using System.Collections.Generic;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
    public class HeroFactionSprite : MonoBehaviour
    {
        public string baseName;

        protected virtual IEnumerator Start()
        {
            while (!Player.current.isLoaded)
                yield return null;

            var sprite = GetComponent<PPSprite>();
            if (sprite)
            {
                var factionData = Player.current.currentFaction;
                if (factionData != null)
                {
                    var bundle = factionData.GetSpriteBundle(baseName);
                    if (bundle && bundle != sprite.spriteBundle)
                    {
                        // The bundle is preloaded before switching, and the start sprite is
                        // replayed so it draws from the new bundle.
                        bundle.Preload();
                        sprite.ChangeBundle(bundle);
                        sprite.Play(sprite.startSprite);
                    }
                }
            }
        }
    }
}
