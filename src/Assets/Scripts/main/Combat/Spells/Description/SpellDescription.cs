/*
 * Base component that fills a spell description's placeholders from spell and player levels.
 */
using UnityEngine;

public abstract class SpellDescription : MonoBehaviour {
    public abstract string ProcessDescription(int spellLevel, int playerLevel, string description);
}
