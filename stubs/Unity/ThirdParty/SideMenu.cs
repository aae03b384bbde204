// Stand-in for the Vatio.UI side menu: a panel that slides open and closed.
using UnityEngine;

namespace Vatio.UI
{
    public class SideMenu : MonoBehaviour
    {
        public enum MenuState { Closed, Opened }

        [SerializeField] RectTransform m_panel;
        public MenuState CurrentMenuState { get; private set; }

        public void Toggle(bool animated) { Slide(CurrentMenuState == MenuState.Closed ? MenuState.Opened : MenuState.Closed); }
        public void SlideOut(bool animated) { Slide(MenuState.Closed); }

        void Slide(MenuState state)
        {
            CurrentMenuState = state;
            if (m_panel != null) m_panel.gameObject.SetActive(state == MenuState.Opened);
        }
    }
}
