// Stand-in for the Input System's Mouse: buttons, per-frame delta, and position in screen pixels (y up).
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public sealed class Mouse
    {
        static Mouse instance;
        public static Mouse current => instance ??= new Mouse();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public Vector2Control delta { get; } = new Vector2Control();
        public Vector2Control position { get; } = new Vector2Control { value = new Vector2(Screen.width / 2f, Screen.height / 2f) };
        internal ButtonControl Button(int index) => index == 0 ? leftButton : rightButton;
    }
}
