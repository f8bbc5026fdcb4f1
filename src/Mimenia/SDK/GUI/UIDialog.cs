/*
 * Builds dialogs through the GUI manager's queue. ShowQueued captures the title, text, items and
 * button data in a closure, and the manager runs it only while no window is open; the dialog it
 * opens then holds the queue, so dialogs appear one at a time. A click on a dialog button runs
 * that button's action and then closes the dialog, which lets the next queued call run.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// A dialog with a title, a text, the items it grants and its buttons.
    /// </summary>
    public class UIDialog : UIWindow
    {
        public string title;
        public string text;
        public List<Item> items;
        public List<UIDialogButton> buttons = new List<UIDialogButton>();

        public class ButtonDefault : UIDialogButton.Data
        {
            public ButtonDefault(string label, Action action) : base(label, action) { }
        }

        public static void ShowQueued(string title, string text, List<Item> items, UIDialogButton.Data[] buttons)
        {
            GUIManager.Instance.CallInQueue(() =>
            {
                var dialog = GUIManager.Instance.OpenWindow<UIDialog>();
                dialog.title = title;
                dialog.text = text;
                dialog.items = items;
                foreach (var data in buttons)
                {
                    var button = dialog.gameObject.AddComponent<UIDialogButton>();
                    button.data = data;
                    // The back reference is what lets a button close the dialog it belongs to.
                    button.dialog = dialog;
                    dialog.buttons.Add(button);
                }
            }, false, false, false);
        }
    }

    /// <summary>
    /// A dialog's button: a click runs its action and closes the dialog.
    /// </summary>
    public class UIDialogButton : MonoBehaviour, IPointerClickHandler
    {
        public class Data
        {
            public string label;
            public Action action;

            public Data(string label, Action action)
            {
                this.label = label;
                this.action = action;
            }
        }

        public Data data;
        public UIDialog dialog;

        public void OnPointerClick(PointerEventData eventData)
        {
            // The action runs before Close. If the action queues another dialog, this dialog still
            // counts as open, so the new one waits and opens only when Close calls back into the
            // manager.
            data.action.Invoke();
            dialog.Close();
        }
    }
}
