/*
 * Turns one Biochip into a clickable icon in a crew member's biochip drawer. Init sets the icon
 * from the chip's description id and wires the button by the chip's canUse flag. A usable chip
 * asks BattleManager for its area and passes this view along. An unusable chip is greyed and only
 * plays an error sound. SetBiochipInCrewView passes the chip back to the owning PlayerCrewView,
 * which flashes it.
 */
using Assets.Battlefield.Scripts;
using Assets.Battlefield.Scripts.Crew;
using Assets.Battlefield.Scripts.Manager;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Battlefield.Scripts.ViewContainers
{
    public class BiochipView : MonoBehaviour
    {
        private Biochip biochip;
        private Image biochipImage;
        private PlayerCrewView playerCrewView;

        public void Init(Biochip b, PlayerCrewView p)
        {
            playerCrewView = p;
            biochip = b;
            biochipImage = GetComponent<Image>();


            // Requires an entry in DontDestroy.biochips whose desc_id matches the chip's
            // descriptionId.
            biochipImage.sprite = DontDestroy.biochips.Find(s => s.desc_id == b.descriptionId).icon;
            if (b.canUse)
            {
                biochipImage.color = Color.white;
                SoundController soundController = GetComponent<SoundController>();
                soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.changeBiochip));
                // The sound controller is captured once here and reused on every click.
                GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => {
                    if (BattleManager.Current.state < GameState.actions)
                    {
                        soundController.PlayTrack(SoundsContainer.TrackNames.changeBiochip.ToString());
                    }
                    // Only the sound depends on the state; the area request runs in every state.
                    BattleManager.Current.GetBiochipArea(b.descriptionId, b.effect, this);

                });
            }
            else
            {
                biochipImage.color = Color.gray;
                SoundController soundController = GetComponent<SoundController>();
                soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.interfaceWrong));
                GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => {
                    soundController.PlayTrack(SoundsContainer.TrackNames.interfaceWrong.ToString());

                });
            }
        }

        public Biochip GetBiochip()
        {
            return biochip;
        }

        public Sprite GetImage()
        {
            return biochipImage.sprite;
        }

        public void SetBiochipInCrewView()
        {
            playerCrewView.ChangeBiochip(this);
        }

        
    }
}
