using Mimenia.SDK.Networking;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mimenia.SDK.BannerRouter
{
    /// <summary>
    /// Shows a promoted file's picture; a click on it goes to the router as a banner click.
    /// </summary>
    public class BannerButton : MonoBehaviour, IPointerClickHandler
    {
        public RawImage picture;
        protected LoadedFile myFile;

        public void init(LoadedFile file)
        {
            myFile = file;
            if (picture == null)
            {
                picture = gameObject.AddComponent<RawImage>();
            }
            picture.texture = file == null ? null : file.GetTextureAsync().Result;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            BannerRouter.ClickBanner(myFile);
        }
    }
}
