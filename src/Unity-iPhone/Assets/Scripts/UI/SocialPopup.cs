/*
 * Builds the social popup from the player's registration provider: it wires the group, nickname
 * and register buttons, hides those that don't apply and shifts the rest, then shows the player's
 * name and picture. A guest provider gets only the register button. Any other provider is asked
 * for a photo, which arrives as a ready texture, as a URL loaded through WWW, or not at all, in
 * which case the faction hero sprite is used. The loader, its coroutine, the photo texture and its
 * material are shared by these steps and released on replacement and in OnDestroy.
 */
using System.Collections;
using LitJson;
using RalteNex;
using BravelandOnline.Core;
using UnityEngine;

namespace BravelandOnline
{
    /// <summary>
    /// Попап "Социальные Сети"
    /// </summary>
    public class SocialPopup : Popup
    {
        /// <summary>
        /// Путь к базовой папке, содержащей Sprite-ы, которые относятся к попапу /// ("Assets/Textures/WorldMapUI")
        /// </summary>
        private const string Base = "WorldMapUI";
        
        /// <summary>
        /// Максимальная длина имени
        /// </summary>
        private const int NameMaxLength = 18;
        
        /// <summary>
        /// Кнопка закрытия
        /// </summary>
        [SerializeField]
        private PPButtonBase _closeButton;

        /// <summary>
        /// Кнопка "Вступить в группу игры"
        /// </summary>
        [SerializeField]
        private PPButtonBase _gameGroupButton;
        
        /// <summary>
        /// Кнопка "Сменить ник"
        /// </summary>
        [SerializeField]
        private PPButtonBase _changeNickButton;

        /// <summary>
        /// Кнопка "Вступить в группу платформы"
        /// </summary>
        [SerializeField]
        private PPButtonBase _bravelandGroupButton;

        /// <summary>
        /// Кнопка "Зарегистрироваться"
        /// </summary>
        [SerializeField]
        private PPButtonBase _registerButton;

        /// <summary>
        /// Префаб попапа смены ника
        /// </summary>
        [SerializeField]
        private ChangeNicknamePopup _changeNickPopupPrototype;

        /// <summary>
        /// Имя
        /// </summary>
        [SerializeField]
        private PPTextMesh _nameUser;

        /// <summary>
        /// Изображение ГГ
        /// </summary>
        [SerializeField]
        private PPSprite _spriteUser;

        /// <summary>
        /// Загрузчик фото игрока
        /// </summary>
        [System.NonSerialized]
        private WWW _textureLoader;

        /// <summary>
        /// Корутина для загрузки фото
        /// </summary>
        [System.NonSerialized]
        private IEnumerator _textureLoaderCoroutine;

        /// <summary>
        /// Текущее фото игрока для удаления
        /// </summary>
        [System.NonSerialized]
        private Texture2D _photoTexture;

        /// <summary>
        /// Материал фотографии
        /// </summary>
        [System.NonSerialized] 
        private PPInstanceMaterial _photoMaterial;

        /// <summary>
        /// Попап с фотографией игрока
        /// </summary>
        [SerializeField] 
        private PPBackgroundArea _userPhoto;

        /// <summary>
        /// Обработчик, выполняющийся после старта
        /// </summary>
        protected override void OnConfigure()
        {
            // If the provider is null, the group button handlers do nothing when tapped.
            RegisterProvider provider = RegisterProvider.GetRegisterProvider(Player.current.cache.registerType);
            _closeButton.Tap = CloseHandler;
            _bravelandGroupButton.Tap = b => { 
                if (provider != null)
                    provider.JoinGameGroup();
            };
            _gameGroupButton.Tap = b =>
            {
                if (provider != null)
                    provider.JoinPlatformGroup();
            };
            _changeNickButton.Tap = b =>
            {
                // The social popup closes before the nickname popup is spawned, so the two are not
                // shown together.
                Close();
                Popup.Spawn(_changeNickPopupPrototype);
            };
            if (Player.current.cache.registerType == RegisterType.Ok || Player.current.cache.registerType == RegisterType.Facebook)
            {
                _gameGroupButton.gameObject.SetActive(false);
            }

            // The nickname button appears only when the change_nickname flag is unset and the
            // register type is one of the two listed.
            _changeNickButton.gameObject.SetActive(!Player.current.variables.Bool("change_nickname") && (Player.current.cache.registerType == RegisterType.Facebook || Player.current.cache.registerType == RegisterType.GamersChoice));

            // With the nickname button hidden, the remaining buttons move up to close the gap: the
            // game group button by 40, and the other group button by 60, or by 0 when the game
            // group button is hidden.
            if (!_changeNickButton.gameObject.activeSelf)
            {
                _bravelandGroupButton.transform.localPosition = new Vector3(_bravelandGroupButton.transform.localPosition.x, _bravelandGroupButton.transform.localPosition.y + (_gameGroupButton.gameObject.activeSelf ? 60 : 0), _bravelandGroupButton.transform.localPosition.z);
                _gameGroupButton.transform.localPosition = new Vector3(_gameGroupButton.transform.localPosition.x, _gameGroupButton.transform.localPosition.y + 40, _gameGroupButton.transform.localPosition.z);
            }
            
            // Only a guest provider shows the register button, which loads the lobby scene; every
            // other provider hides it and loads the player's picture.
            if(!(provider is GuestRegisterProvider))
            {
                _registerButton.gameObject.SetActive(false);
                    StartCoroutine(SetPhotoUser(provider));
            } else
            {
                _registerButton.gameObject.SetActive(true);
                _nameUser.gameObject.SetActive(false);
                _spriteUser.gameObject.SetActive(false);
                _userPhoto.gameObject.SetActive(false);
                _registerButton.Tap = b =>
                {
                    Loader.LoadLevel("lobby");
                };
            }
        }

        /// <summary>
        /// Polls the provider's result each frame until it completes. On success the cached player
        /// name is shown, replaced by the provider's name when one is given and the nickname was
        /// not changed in game; both are scaled to NameMaxLength.
        /// </summary>
        private IEnumerator SetPhotoUser(RegisterProvider provider)
        {
            var result = provider.GetPhotoUser(this);
            while (!result.IsCompleted) yield return null;
            if (result.IsSuccessful)
            {
                _nameUser.text = Utilities.ScaleStringWidth(Player.current.cache.name, SocialPopup.NameMaxLength);

                if(!string.IsNullOrEmpty(result.name) && !Player.current.variables.Bool("change_nickname"))
                    _nameUser.text = Utilities.ScaleStringWidth(result.name, SocialPopup.NameMaxLength);

                // A texture from the provider takes priority over an image URL. Any load still in
                // flight is disposed and stopped first so it cannot later overwrite this picture.
                if (result.texture)
                {
                    if (_textureLoader != null)
                    {
                        _textureLoader.Dispose();
                        _textureLoader = null;
                    }

                    if (_textureLoaderCoroutine != null)
                    {
                        StopCoroutine(_textureLoaderCoroutine);
                        _textureLoaderCoroutine = null;
                    }

                    ShowTexture(result.texture);
                }
                else if(!string.IsNullOrEmpty(result.imageUrl))
                {
                    // The hero sprite is hidden while the URL loads.
                    _spriteUser.opacity = 0;
                    if (_textureLoader != null)
                    {
                        _textureLoader.Dispose();
                        _textureLoader = null;
                    }

                    if (_textureLoaderCoroutine != null)
                    {
                        StopCoroutine(_textureLoaderCoroutine);
                        _textureLoaderCoroutine = null;
                    }

                    // The coroutine is assigned to the field before StartCoroutine runs it, so
                    // OnDestroy or a later load can stop it.
                    StartCoroutine(_textureLoaderCoroutine = LoadImageCoroutine(result.imageUrl));
                }
                else
                {
                    ShowImageHero();
                }
            }
            else ShowImageHero();
        }

        /// <summary>
        /// Downloads the image with WWW and waits each frame until done. On an error, or when no
        /// texture can be read, the photo area is hidden, the coroutine reference cleared and the
        /// hero sprite shown; otherwise the texture goes to ShowTexture.
        /// </summary>
        private IEnumerator LoadImageCoroutine(string url)
        {
            _textureLoader = new WWW(url);
            while (!_textureLoader.isDone) yield return null;
            if (!string.IsNullOrEmpty(_textureLoader.error))
            {
                _userPhoto.opacity = 0;
                _textureLoader.Dispose();
                _textureLoaderCoroutine = null;
                ShowImageHero();
                yield break;
            }

            Texture2D tex = null;
            try
            {
                // Reading the texture can throw; the exception is swallowed, and the null texture
                // falls through to the hero fallback below.
                tex = _textureLoader.textureNonReadable;
            }
            catch
            {

            }
            
            _textureLoader.Dispose();
            if (!tex)
            {
                _userPhoto.opacity = 0;
                _textureLoaderCoroutine = null;
                ShowImageHero();
                yield break;
            }
            ShowTexture(tex);
        }

        /// <summary>
        /// Replaces the shown photo: the previous texture is destroyed and its material released
        /// before a new material is built from the RalteNex/Sprite shader and the new texture.
        /// Photo and name are activated at zero opacity and faded in.
        /// </summary>
        private void ShowTexture(Texture2D tex)
        {
            if (_photoTexture)
                DestroyImmediate(_photoTexture);
            _photoTexture = tex;
            if (_photoMaterial != null)
            {
                _photoMaterial.Release();
            }
            _photoMaterial = new PPInstanceMaterial(new Material(Shader.Find("RalteNex/Sprite")){ mainTexture = tex });
            _userPhoto.SetMaterial(_photoMaterial);
            _userPhoto.opacity = 0;
            _userPhoto.gameObject.SetActive(true);
            _nameUser.gameObject.SetActive(true);
            _textureLoaderCoroutine = null;
            StartCoroutine(ShowImage(_userPhoto));
        }

        /// <summary>
        /// Обработчик, выполняемый после удаления
        /// </summary>
        protected override void OnDestroy()
        {
            // Releases whatever the popup still holds, in order: the WWW loader, the running load
            // coroutine, the photo material and the photo texture, all before base cleanup.
            if (_textureLoader != null)
            {
                _textureLoader.Dispose();
                _textureLoader = null;
            }

            if (_textureLoaderCoroutine != null)
            {
                StopCoroutine(_textureLoaderCoroutine);
                _textureLoaderCoroutine = null;
            }

            if (_photoMaterial != null)
            {
                _photoMaterial.Release();
                _photoMaterial = null;
            }
            
            if (_photoTexture)
            {
                DestroyImmediate(_photoTexture);
                _photoTexture = null;
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Устанавливает фотографию игрока по умолчанию
        /// </summary>
        private void ShowImageHero()
        {
            // Used whenever no photo is available: it shows the cached name and the hero sprite
            // from the current faction's WorldMapUI bundle.
            _nameUser.gameObject.SetActive(true);
            _spriteUser.gameObject.SetActive(true);
            _nameUser.text = Utilities.ScaleStringWidth(Player.current.cache.name, SocialPopup.NameMaxLength);
            _spriteUser.opacity = 0;
            PPSpriteBundle bundleSprite = Player.current.currentFaction.GetSpriteBundle(SocialPopup.Base);
            // The bundle is preloaded and swapped in only when it differs from the sprite's
            // current one, keeping the sprite's start frame.
            if (bundleSprite != null && bundleSprite != _spriteUser.spriteBundle)
            {
                bundleSprite.Preload();
                _spriteUser.ChangeBundle(bundleSprite, _spriteUser.startSprite);
            }
            StartCoroutine(ShowImage(_spriteUser));
        }
        
        /// <summary>
        /// Плавно показывает фотографию
        /// </summary>
        /// <returns></returns>
        private IEnumerator ShowImage(IPPOpaque opacity)
        {
            // Opacity follows elapsed seconds clamped to 0..1, so the picture fades in over one
            // second; the first yield skips a frame before the first change.
            float time = 0;
            const float appearTime = 1f;
            while (time < appearTime)
            {
                yield return null;
                opacity.opacity = Mathf.Clamp(time, 0, appearTime);
                time += Time.deltaTime;
            }
        }
    }
}
