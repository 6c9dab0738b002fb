using UnityEngine;

/// <summary>
/// <para>Preloads textures, atlases and creature swfs for the given serializeable list.</para> 
/// <para>It can be used to prevent unwanted preloading during a battle, since the loading manager is the only mono behaviour that can release HTTP connections.</para>
/// <para>Sends the specified event as soon as the textures were loaded (Fake Progress).</para> 
/// </summary>
public class PreloadAnimation : AnimationBase
{   
    public PPSpriteBundle[] bundles;
    public PreloadAnimationSprite[] sprites;
    public string[] sounds;
    public string[] creatureSwfs;
    public string signalEvent;
    
    /// <summary>
    /// Starts the preloading process.
    /// </summary>
    public override void Play()
    {
        if (bundles != null)
        {
            for (int i = 0; i < bundles.Length; ++i)
            {
                bundles[i].Preload();
            }
        }
        
        if (sprites != null)
        {
            for (int i = 0; i < sprites.Length; ++i)
            {
                PPSpriteBundle bundle = sprites[i].bundle;
                PPSpriteAnimation sprite;
                // Sprites whose name is not found in their bundle are skipped.
                if (bundle.FindAnimation(sprites[i].sprite, out sprite))
                {
                    sprite.atlas.PreloadMaterial();
                }
            }
        }
        
        if (sounds != null)
        {
            for (int i = 0; i < sounds.Length; ++i)
            {
                PPSoundManager.current.PreloadSound(sounds[i]);
            }
        }

        if (creatureSwfs != null)
        {
            for (int i = 0; i < creatureSwfs.Length; ++i)
            {
                // The return value is unused, and the call alone is what preloads here.
                CreatureSwf.Find(creatureSwfs[i]);
            }
        }
    }
    
    /// <summary>
    /// Returns the signalEvent when the files are loaded, otherwise returns null.
    /// </summary>
    public override string currentEvent {
        get {
            // Reads the global managers, so loads not started by this animation also hold it back.
            // While idle, signalEvent is returned on every read.
            return !PPTextureManager.current.isLoading && !PPSoundManager.current.isLoading ? signalEvent : null;
        }
    }
    
    /// <summary>
    /// true when the files are loaded, otherwise false.
    /// </summary>
    public override bool isFinished {
        get {
            return !PPTextureManager.current.isLoading && !PPSoundManager.current.isLoading;
        }
    }
}
