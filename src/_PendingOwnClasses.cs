// Temporary compile shells of the app's missing classes; replaced by the real classes, one file each.
using UnityEngine;
public class IntroTutorial : UIState { }
public class NotesPopup : UIState { }
public class IconPickerWindow : UIState { public delegate void ImagePickedFunction(Sprite s); public ImagePickedFunction ImagePickedCallback; public void SetSprite(Sprite s){} public void PicTaken(Texture2D t){} }
public class LinkButton : MonoBehaviour { public AppLink Link; }
public class IconManager : MonoBehaviour { public static IconManager Instance; public Sprite DefaultSprite; public bool GetSpriteByName(string n, out Sprite s){s=null;return false;} public void LoadSprite(string id, CloudFileReference f){} }
public class Suggestion : SyncObject { public CloudObjectReference Owner {get;set;} public string IconSuggestion {get;set;} }
public class ReportedImage : SyncObject { public string ExtraNote {get;set;} public CloudFileReference Image{get;set;} public string UserNote{get;set;} }
namespace Belmelor { public static class Crypto { public static byte[] encrypt(byte[] d, string k)=>d; public static byte[] decrypt(byte[] d, string k)=>d; } }
