// Stand-in for Unity's Input System: the keyboard and mouse are set from outside before each frame
// (the example or a test) and cleared of this frame's motion after it; no part of the game.
namespace UnityEngine.InputSystem
{
    public sealed class ButtonControl
    {
        bool pressed, before;
        public bool isPressed => pressed;
        public bool wasPressedThisFrame => pressed && !before;
        public bool wasReleasedThisFrame => !pressed && before;
        public void Set(bool isPressed) => pressed = isPressed;
        internal void EndFrame() => before = pressed;
    }

    public sealed class Vector2Control
    {
        Vector2 value;
        public Vector2 ReadValue() => value;
        public void Set(Vector2 frameValue) => value = frameValue;
    }

    public sealed class Keyboard
    {
        public static Keyboard current { get; internal set; }
        public ButtonControl rKey { get; } = new ButtonControl();
    }

    public sealed class Mouse
    {
        public static Mouse current { get; internal set; }
        /// <summary>This frame's motion in pixels.</summary>
        public Vector2Control delta { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl();
    }

    internal static class InputState
    {
        internal static void Reset()
        {
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
        }

        internal static void EndFrame()
        {
            Keyboard.current.rKey.EndFrame();
            Mouse.current.leftButton.EndFrame();
            Mouse.current.delta.Set(Vector2.zero);
        }
    }
}
