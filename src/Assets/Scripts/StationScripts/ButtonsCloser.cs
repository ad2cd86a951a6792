/*
 * Opens and closes the station view by setting the Animator bool open, and switches the station
 * sounds to match. CloseStation also restores the previous grid state, closes the info of the
 * selected hex, hides every listed button and resizes the ships panel to the screen.
 */
using UnityEngine;
using UnityEngine.UI;

namespace stationGrid
{
    public class ButtonsCloser : MonoBehaviour
    {
        [SerializeField]
        private Animator anim;

        [HideInInspector]
        public bool open;

        [SerializeField]
        private GameObject[] buttons;

        public void OpenStation()
        {
            // The animator is set only when the station is not already open, but the entry sound
            // plays on every call, and any sound error is swallowed.
            if(!this.open)
            {
                this.open = true;
                this.anim.SetBool("open", this.open);
            }

            try
            {
                SoundManager.instance.GetSoundController("StationBackSounds").SetLowpassAndVolume(true);
                SoundManager.instance.GetSoundController("StationSounds").PlayTrack("StationIn", 0);
            }
            catch
            {

            }
        }

        public void CloseStation()
        {
            // The grid state is restored before the selected hex closes its info and the buttons
            // are hidden.
            GridStateInfo.SetPreviousState();

            if (GridBuilder.Current.CurrentSelectedHex != null)
            {
                GridBuilder.Current.CurrentSelectedHex.CloseAllInfo();
            }

            for(int i = 0; i < this.buttons.Length; i++)
            {
                this.buttons[i].SetActive(false);
            }

            this.open = false;
            this.anim.SetBool("open", this.open);

            try
            {
                SoundManager.instance.GetSoundController("StationBackSounds").SetLowpassAndVolume(false);
                SoundManager.instance.GetSoundController("StationSounds").PlayTrack("StationOut", 0);
            }
            catch
            {

            }

            GridBuilder.Current.ships.sizeDelta = new Vector2(Screen.width, Screen.height);
        }
    }
}
