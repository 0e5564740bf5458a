using UnityEngine;
using UnityEngine.InputSystem;

namespace ValheimAnno
{
    /// <summary>
    /// The top-down city view. ToggleKey switches it on and off while the CityBuilder module is on;
    /// while it is on, its interface is drawn through UI. The camera, HUD and weather of the view
    /// belong to the game.
    /// </summary>
    public class AnnoMode : MonoBehaviour
    {
        public static bool On;

        void Update()
        {
            if (Keyboard.current[Plugin.ToggleKey.Value].wasPressedThisFrame && Plugin.CityOn.Value) On = !On;
        }

        void OnGUI()
        {
            if (!On || Plugin.UiHidden) return;
            UI.Begin();
            // Ko-fi and Discord buttons at the bottom left.
            if (Plugin.SupportLink.Value)
            {
                if (UI.Button(new Rect(16, UI.H - 52, 110, 36), "Ko-fi")) Application.OpenURL(Plugin.KofiUrl);
                if (UI.Button(new Rect(134, UI.H - 52, 110, 36), "Discord")) Application.OpenURL(Plugin.DiscordUrl);
            }
            UI.End();
        }
    }
}
