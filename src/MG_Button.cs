/*
 * Attaches to a menu control and carries whatever data that control needs: an index, a string, mod
 * data, or its Text label. Its click methods pass that data to MG_Menu. Toggle state lives in isOn
 * and is shown by turning the Image's GameObject on or off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MapGenerator
{
    public class MG_Button : MonoBehaviour
    {
        public int index = -1;
        public int value = -1;
        public float amount = 0;

        public string sentence;

        public Toggle toggle;
        public Image image;
        public Color color;
        public Button button;
        public InputField inputField;
        public Text text;

        public bool isOn = false;

        [HideInInspector]
        public MG_ModLoader.ModData modData;

        public void SetToggleButton(bool status)
        {
            isOn = status;
            image.gameObject.SetActive(status);
        }

        public void ToggleButton()
        {
            isOn = !isOn;
            image.gameObject.SetActive(isOn);
        }

        public void UpdateTheme()
        {
            // Clients return before changing themes. The current isOn is sent, so any ToggleButton
            // call made before this one decides which state MG_Menu receives.
            if (MG_Manager.instance.isClient) return;
            MG_Menu.instance.ToggleTheme(index, isOn);
            MG_Menu.instance.UpdateUI();
        }

        public void SelectLandscape()
        {
            MG_Menu.instance.SelectLandscape(text.text);
        }

        public void SelectProfile()
        {
            MG_Menu.instance.SetProfile(sentence);
        }
    }
}
