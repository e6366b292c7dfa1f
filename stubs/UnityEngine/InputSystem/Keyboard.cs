// Stand-in for the Input System's Keyboard: one always-present keyboard whose keys InputDriver sets each frame.
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public sealed class Keyboard
    {
        static Keyboard instance;
        internal readonly KeyControl[] keys;
        Keyboard()
        {
            var all = (Key[])Enum.GetValues(typeof(Key));
            keys = new KeyControl[(int)all[all.Length - 1] + 1];
            foreach (var k in all) keys[(int)k] = new KeyControl(k);
        }
        /// <summary>
        /// Never null in this stub, while Unity's Keyboard.current is null when no keyboard is
        /// connected.
        /// </summary>
        public static Keyboard current => instance ??= new Keyboard();
        public KeyControl this[Key key] => keys[(int)key];

        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl leftBracketKey => this[Key.LeftBracket];
        public KeyControl rightBracketKey => this[Key.RightBracket];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl aKey => this[Key.A]; public KeyControl dKey => this[Key.D]; public KeyControl eKey => this[Key.E];
        public KeyControl pKey => this[Key.P]; public KeyControl qKey => this[Key.Q]; public KeyControl rKey => this[Key.R];
        public KeyControl sKey => this[Key.S]; public KeyControl wKey => this[Key.W]; public KeyControl xKey => this[Key.X];
    }
}
