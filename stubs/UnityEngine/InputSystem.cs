// Stand-in for Unity's Input System: Keyboard.current with the keys the plugin reads. A host
// presses a key; it reads as pressed for the frame that follows.
namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        private int pressedFrame = -1;

        public bool wasPressedThisFrame => pressedFrame == Time.frameCount;
        /// <summary>
        /// Reads as held only on the single frame after Press, unlike Unity, where isPressed stays
        /// true on every frame the key is held down.
        /// </summary>
        public bool isPressed => wasPressedThisFrame;

        /// <summary>Presses the key for the next frame.</summary>
        public void Press() => pressedFrame = Time.frameCount + 1;
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl spaceKey { get; } = new KeyControl();
        public KeyControl escapeKey { get; } = new KeyControl();
        public KeyControl tabKey { get; } = new KeyControl();
        public KeyControl enterKey { get; } = new KeyControl();
        public KeyControl numpadEnterKey { get; } = new KeyControl();
        public KeyControl aKey { get; } = new KeyControl();
        public KeyControl cKey { get; } = new KeyControl();
        public KeyControl dKey { get; } = new KeyControl();
        public KeyControl eKey { get; } = new KeyControl();
        public KeyControl sKey { get; } = new KeyControl();
        public KeyControl tKey { get; } = new KeyControl();
        public KeyControl wKey { get; } = new KeyControl();
        public KeyControl digit1Key { get; } = new KeyControl();
        public KeyControl digit2Key { get; } = new KeyControl();
        public KeyControl digit3Key { get; } = new KeyControl();
        public KeyControl digit4Key { get; } = new KeyControl();
        public KeyControl leftArrowKey { get; } = new KeyControl();
        public KeyControl rightArrowKey { get; } = new KeyControl();
        public KeyControl upArrowKey { get; } = new KeyControl();
        public KeyControl downArrowKey { get; } = new KeyControl();
    }
}
