/*
 * Turns a WPF text box into a hotkey recorder. Preview key handlers catch each keystroke and build
 * an immutable Hotkey of at most two modifier ("dead") keys plus one main key. The result is
 * stored in the Hotkey dependency property and shown as text. The keysDown set tracks held keys,
 * so the first key of a fresh press starts a new combination. Releasing a modifier either drops it
 * at once, when no main key is chosen yet, or arms a one-second timer whose callback, marshalled
 * to the dispatcher, trims modifiers that were let go.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using AppCommon;

namespace AppWindows
{
    public class HotkeyBox : TextBox
    {
        /// <summary>
        /// One-shot timer for the delayed modifier cleanup; it exists only while the control is
        /// visible, so every use goes through ?. and may find it null.
        /// </summary>
        private Timer keyUpTimer;
        /// <summary>
        /// Keys currently held as seen by this control, with Alt combinations already mapped from
        /// Key.System to the real key. Cleared on focus loss so a release that happens elsewhere
        /// cannot leave a stale entry that would stop the next press from starting a new hotkey.
        /// </summary>
        private readonly HashSet<Key> keysDown = new HashSet<Key>();

        #region Public DependencyProperties

        /// <summary>
        /// Default is an empty Hotkey instance; the change callback keeps Text in sync when the
        /// value is set from outside, for example by a binding.
        /// </summary>
        public static readonly DependencyProperty HotkeyProperty = DependencyProperty.Register(
            "Hotkey", typeof(Hotkey), typeof(HotkeyBox),
            new UIPropertyMetadata(new Hotkey(), OnHotkeyChangedExternally));

        /// <summary>
        /// Comparer that orders modifier labels in the text; RebuildText falls back to the default
        /// comparer whenever this yields null.
        /// </summary>
        public static readonly DependencyProperty DeadKeyComparerProperty = DependencyProperty.Register(
            "DeadKeysComparer", typeof(IComparer<Key>), typeof(HotkeyBox),
            new UIPropertyMetadata(defaultDeadKeyComparer));

        #endregion

        #region Statics

        /// <summary>
        /// Orders Ctrl, then Alt, then Shift.
        /// </summary>
        private static DefaultDeadKeyComparer defaultDeadKeyComparer = new DefaultDeadKeyComparer();

        public HotkeyBox()
        {
            // Preview handlers run before the TextBox's own typing logic, which lets them mark
            // events handled so no character is inserted.
            this.PreviewKeyDown += TextBox_PreviewKeyDown;
            this.PreviewKeyUp += TextBox_PreviewKeyUp;
            this.LostKeyboardFocus += (s, e) => keysDown.Clear();
            this.IsReadOnlyCaretVisible = true;
            this.IsVisibleChanged += (s, e) =>
            {
                if ((bool)e.NewValue)
                {
                    // A fresh timer is created disarmed (both times infinite); PreviewKeyUp arms
                    // it.
                    keyUpTimer = new Timer(OnKeyUpTimerExpired, null, Timeout.Infinite, Timeout.Infinite);
                }
                else
                {
                    // Stop and release the timer while hidden; key-up arming and the timer
                    // callback tolerate the null.
                    keyUpTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                    keyUpTimer?.Dispose();
                    keyUpTimer = null;
                }
            };
        }

        /// <summary>
        /// Shown in place of the combination when the hotkey is Hotkey.None or null; static, so one
        /// value serves every HotkeyBox.
        /// </summary>
        public static string EmptyHotKeyText { get; set; } = string.Empty;

        /// <summary>
        /// Modifiers accepted as dead keys, mapped to the label written before the main key. Any
        /// key absent from this table and from AllowedKeys is ignored, except Delete and Back.
        /// </summary>
        public static Dictionary<Key, string> AllowedDeadKeys { get; } = new Dictionary<Key, string>()
        {
            { Key.LeftAlt, StringProvider.LoadString("AltLeft+") },
            { Key.RightAlt, StringProvider.LoadString("AltRight+") },
            { Key.LeftCtrl, StringProvider.LoadString("CtrlLeft+") },
            { Key.LWin, StringProvider.LoadString("LWin+") },
            { Key.RightCtrl, StringProvider.LoadString("CtrlRight+") },
            { Key.LeftShift, StringProvider.LoadString("ShiftLeft+") },
            { Key.RightShift, StringProvider.LoadString("ShiftRight+") },
            { Key.RWin, StringProvider.LoadString("RWin+") },
        };

        /// <summary>
        /// Keys accepted as the main key: letters, top-row digits, F1–F12, Scroll Lock and Cancel.
        /// Numpad digits are absent, so they are swallowed without effect.
        /// </summary>
        public static Dictionary<Key, string> AllowedKeys { get; } = new Dictionary<Key, string>()
        {
            { Key.A, "A" },
            { Key.B, "B" },
            { Key.C, "C" },
            { Key.D, "D" },
            { Key.E, "E" },
            { Key.F, "F" },
            { Key.G, "G" },
            { Key.H, "H" },
            { Key.I, "I" },
            { Key.J, "J" },
            { Key.K, "K" },
            { Key.L, "L" },
            { Key.M, "M" },
            { Key.N, "N" },
            { Key.O, "O" },
            { Key.P, "P" },
            { Key.Q, "Q" },
            { Key.R, "R" },
            { Key.S, "S" },
            { Key.T, "T" },
            { Key.U, "U" },
            { Key.V, "V" },
            { Key.W, "W" },
            { Key.X, "X" },
            { Key.Y, "Y" },
            { Key.Z, "Z" },
            { Key.D0, "0" },
            { Key.D1, "1" },
            { Key.D2, "2" },
            { Key.D3, "3" },
            { Key.D4, "4" },
            { Key.D5, "5" },
            { Key.D6, "6" },
            { Key.D7, "7" },
            { Key.D8, "8" },
            { Key.D9, "9" },
            { Key.F1, "F1" },
            { Key.F2, "F2" },
            { Key.F3, "F3" },
            { Key.F4, "F4" },
            { Key.F5, "F5" },
            { Key.F6, "F6" },
            { Key.F7, "F7" },
            { Key.F8, "F8" },
            { Key.F9, "F9" },
            { Key.F10, "F10" },
            { Key.F11, "F11" },
            { Key.F12, "F12" },
            { Key.Scroll, StringProvider.LoadString("ScrollLock") },
            { Key.Cancel, StringProvider.LoadString("Cancel") },
        };

        #endregion

        #region CLR Properties

        public Hotkey Hotkey
        {
            // as yields null when no Hotkey is stored, and the key handlers check for that.
            get { return this.GetValue(HotkeyProperty) as Hotkey; }
            set { this.SetValue(HotkeyProperty, value); }
        }

        #endregion

        #region DependencyProperties Management

        /// <summary>
        /// Stores the value and writes Text directly; the property-change callback rebuilds the
        /// same text again. Does nothing for an element that is not a HotkeyBox.
        /// </summary>
        public static void SetHotkey(UIElement element, Hotkey value)
        {
            HotkeyBox overriddenInstance = element as HotkeyBox;
            if (overriddenInstance != null)
            {
                element.SetValue(HotkeyProperty, value);
                var sorter = GetDeadKeyComparer(element);
                overriddenInstance.Text = RebuildText(value, sorter);
            }
        }

        public static Hotkey GetHotKey(UIElement element)
        {
            return element.GetValue(HotkeyProperty) as Hotkey;
        }

        public static void SetDeadKeyComparer(UIElement element, IComparer<Key> value)
        {
            element.SetValue(DeadKeyComparerProperty, value);
        }

        /// <summary>
        /// Returns null when the stored value is not an IComparer&lt;Key&gt;; RebuildText then uses
        /// the default comparer.
        /// </summary>
        public static IComparer<Key> GetDeadKeyComparer(UIElement element)
        {
            return element.GetValue(DeadKeyComparerProperty) as IComparer<Key>;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Change callback for HotkeyProperty: a null value shows EmptyHotKeyText, any other value
        /// its rebuilt text.
        /// </summary>
        public static void OnHotkeyChangedExternally(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HotkeyBox overriddenInstance = d as HotkeyBox;
            Hotkey value = e.NewValue as Hotkey;
            var sorter = GetDeadKeyComparer(overriddenInstance);

            if (overriddenInstance != null)
            {
                if (value != null)
                    overriddenInstance.Text = RebuildText(value, sorter);
                else
                    overriddenInstance.Text = EmptyHotKeyText;
            }
        }

        private static void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Tab is left unhandled so keyboard focus can still move out of the box.
            if (e.Key == Key.Tab)
            {
                e.Handled = false;
                return;
            }

            // Auto-repeat from a held key is swallowed, so holding a key neither re-adds it nor
            // types characters.
            if (e.IsRepeat || e.IsDown == false)
            {
                e.Handled = true;
                return;
            }

            var instance = sender as HotkeyBox;
            var hotKey = GetHotKey(instance);
            // With Alt held WPF reports Key.System and puts the real key in SystemKey; mapping it
            // back lets LeftAlt with F4 record as LeftAlt and F4.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;

            instance.keysDown.Add(key);

            // Only this key is held, so a new press sequence starts from an empty Hotkey and the
            // old combination is discarded. Example: Ctrl+A recorded, all keys released, then
            // pressing B gives B alone.
            if (instance.keysDown.Count == 1)
            {
                hotKey = new Hotkey();
            }

            // hotKey is null only when a later key finds no Hotkey stored; the event is then left
            // unhandled.
            if (hotKey != null)
            {
                if (AllowedDeadKeys.ContainsKey(key))
                {
                    // At most two distinct modifiers: a third, or one already present, leaves the
                    // hotkey unchanged. Example: LeftCtrl then LeftShift keeps both, a following
                    // LeftAlt is dropped.
                    if (hotKey.DeadKeys.Contains(key) == false && hotKey.DeadKeys.Count() < 2)
                    {
                        var deadKeys = new List<Key>(hotKey.DeadKeys) { key };
                        hotKey = new Hotkey(hotKey.ActiveKey, deadKeys);
                        SetHotkey(instance, hotKey);
                    }
                }
                else if (AllowedKeys.ContainsKey(key))
                {
                    // A main key replaces any previous one while keeping the modifiers, so
                    // pressing A then B with Ctrl held ends as Ctrl with B.
                    hotKey = new Hotkey(key, hotKey.DeadKeys);
                    SetHotkey(instance, hotKey);
                }
                else
                {
                    if (key == Key.Delete || key == Key.Back)
                    {
                        // Delete or Backspace clears the combination to Hotkey.None, whose text is
                        // EmptyHotKeyText.
                        hotKey = Hotkey.None;
                        SetHotkey(instance, hotKey);
                    }
                }

                // Every other key is swallowed too, so the text box never receives typed input.
                e.Handled = true;
            }
        }

        private static void TextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Repeated or non-up events are swallowed without touching keysDown.
            if (e.IsRepeat || e.IsUp == false)
            {
                e.Handled = true;
                return;
            }

            var instance = sender as HotkeyBox;
            var hotKey = GetHotKey(instance);
            var key = e.Key == Key.System ? e.SystemKey : e.Key;

            instance.keysDown.Remove(key);

            // Only releasing a modifier can change the hotkey on key-up; releasing the main key
            // leaves it recorded.
            if (AllowedDeadKeys.ContainsKey(key) && hotKey != null)
            {
                // No main key chosen yet, so the released modifier is dropped at once: press Ctrl,
                // press Shift, release Shift leaves Ctrl alone.
                if (hotKey.ActiveKey == Key.None)
                {
                    var deadKeys = new List<Key>(hotKey.DeadKeys);
                    deadKeys.Remove(key);
                    hotKey = new Hotkey(hotKey.ActiveKey, deadKeys);
                    SetHotkey(instance, hotKey);
                }
                else
                {
                    // A main key is set, so the modifier is kept for now and the decision is
                    // deferred: the timer fires once after 1000 ms and re-checks which modifiers
                    // are still down. Each further release restarts the one-second wait.
                    instance.keyUpTimer?.Change(1000, Timeout.Infinite);
                }
            }
        }

        #endregion

        #region Common

        private static string RebuildText(Hotkey hotkey, IComparer<Key> comparer)
        {
            StringBuilder sb = new StringBuilder();

            // Hotkey.None shows EmptyHotKeyText instead of any key labels.
            if (hotkey == Hotkey.None)
                sb.Append(EmptyHotKeyText);
            else
            {
                // Modifiers are sorted so the text does not depend on press order; with the
                // default comparer dead keys [LeftShift, LeftCtrl] get indices 4 and 0 and print
                // as LeftCtrl then LeftShift. LWin and RWin both get -1 and compare equal, so the
                // set keeps only one of them.
                foreach (var key in new SortedSet<Key>(hotkey.DeadKeys, comparer ?? defaultDeadKeyComparer))
                {
                    // Keys absent from the table contribute nothing.
                    if (AllowedDeadKeys.TryGetValue(key, out string result))
                        sb.Append(result);
                }

                if (hotkey.ActiveKey != Key.None)
                {
                    if (AllowedKeys.TryGetValue(hotkey.ActiveKey, out string result))
                        sb.Append(result);
                }
            }

            return sb.ToString();
        }

        private class DefaultDeadKeyComparer : IComparer<Key>
        {
            /// <summary>
            /// Position in this list is the sort key: Ctrl before Alt before Shift, left before
            /// right.
            /// </summary>
            private static readonly List<Key> OrderedKeys = new List<Key>()
            {
                Key.LeftCtrl, Key.RightCtrl, Key.LeftAlt, Key.RightAlt, Key.LeftShift, Key.RightShift
            };

            public int Compare(Key x, Key y)
            {
                // IndexOf returns -1 for unlisted keys, which therefore sort ahead of every listed
                // one.
                return OrderedKeys.IndexOf(x).CompareTo(OrderedKeys.IndexOf(y));
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so it disarms the timer and posts the real work to the UI
        /// dispatcher at Background priority, where Keyboard and the dependency property may be
        /// used.
        /// </summary>
        private void OnKeyUpTimerExpired(object state)
        {
            keyUpTimer?.Change(Timeout.Infinite, Timeout.Infinite);

            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                var hotKey = GetHotKey(this);
                if (hotKey != null)
                {
                    bool remove = true;
                    var deadKeys = new List<Key>(hotKey.DeadKeys);
                    // removedKeys collects the modifiers that Keyboard still reports as down;
                    // remove turns false once any modifier is up.
                    var removedKeys = new List<Key>();
                    foreach (var deadKey in deadKeys)
                    {
                        if (Keyboard.IsKeyDown(deadKey) == false)
                        {
                            remove = false;
                        }
                        else
                        {
                            removedKeys.Add(deadKey);
                        }
                    }


                    // Rewrites the hotkey only when a modifier was let go and more than one key is
                    // still tracked, keeping the main key and only the still-held modifiers.
                    // Example: Ctrl+Shift+A with Shift released and Ctrl and A still down gives
                    // Ctrl+A.
                    if (remove == false && keysDown.Count > 1)
                    {
                        hotKey = new Hotkey(hotKey.ActiveKey, removedKeys);
                        SetHotkey(this, hotKey);
                    }
                }
            }));
        }

        #endregion
    }
}
