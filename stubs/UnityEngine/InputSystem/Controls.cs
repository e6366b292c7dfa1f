// Stand-in for the Input System's controls: button/key state latched per frame by InputDriver, and 2D values.
namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        internal bool down, pressed;
        public bool isPressed => down;
        public bool wasPressedThisFrame => pressed;

        // Latches the state for a new frame: held now, or pressed for this frame only.
        internal void Latch(bool holding, bool tapped)
        {
            bool now = holding || tapped;
            pressed = tapped || now && !down; down = now;
        }
        internal void EndFrame() => pressed = false;
    }

    public sealed class KeyControl : ButtonControl
    {
        public Key keyCode { get; }
        internal KeyControl(Key key) { keyCode = key; }
    }

    public sealed class Vector2Control
    {
        internal Vector2 value;
        public Vector2 ReadValue() => value;
    }
}
