/*
 * Stand-in for S1API, the modding library that gives phone apps and UI helpers: UIFactory builds
 * panels, texts and labelled buttons under a parent, and PhoneApp is the base that the phone
 * creates an app through once it is ready.
 */
using UnityEngine;
using UnityEngine.UI;

namespace S1API.UI
{
    public static class UIFactory
    {
        // Fills the parent unless a size is given. The stand-in draws no title, so underlineTitle
        // has nothing to underline.
        public static GameObject Panel(string name, Transform parent, Color bgColor,
            Vector2? sizeDelta = null, Vector2? anchoredPosition = null, bool underlineTitle = false)
        {
            GameObject go = Make(name, parent);
            go.AddComponent<Image>().color = bgColor;
            RectTransform rt = go.GetComponent<RectTransform>();
            if (sizeDelta.HasValue)
            {
                rt.sizeDelta = sizeDelta.Value;
            }
            else
            {
                Stretch(rt);
            }
            rt.anchoredPosition = anchoredPosition ?? Vector2.zero;
            return go;
        }

        public static Text Text(string name, string text, Transform parent, int fontSize,
            TextAnchor alignment, FontStyle fontStyle)
        {
            Text t = Make(name, parent).AddComponent<Text>();
            t.text = text;
            t.fontSize = fontSize;
            t.alignment = alignment;
            t.fontStyle = fontStyle;
            return t;
        }

        public static (GameObject, Button, Text) ButtonWithLabel(string name, string label, Transform parent,
            Color bgColor, float width, float height)
        {
            GameObject go = Make(name, parent);
            go.AddComponent<Image>().color = bgColor;
            go.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
            Button button = go.AddComponent<Button>();
            Text text = Text("Label", label, go.transform, 16, TextAnchor.MiddleCenter, FontStyle.Normal);
            Stretch(text.rectTransform);
            return (go, button, text);
        }

        private static GameObject Make(string name, Transform parent)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }

        private static void Stretch(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = rt.offsetMax = Vector2.zero;
        }
    }
}

namespace S1API.PhoneApp
{
    public abstract class PhoneApp
    {
        private GameObject _container;

        protected abstract string AppName { get; }
        protected abstract string AppTitle { get; }
        protected abstract string IconLabel { get; }
        // The library can load the icon from this file; the stand-in takes IconSprite.
        protected abstract string IconFileName { get; }
        protected abstract Sprite IconSprite { get; }

        protected virtual void OnCreated()
        {
        }

        protected abstract void OnCreatedUI(GameObject container);

        // Called by the phone once it is ready: the app's hidden container goes under appsParent
        // and its icon, named after the app, onto the home screen.
        public void CreateOnPhone(Transform appsParent, Transform homeScreen)
        {
            _container = new GameObject(AppName, typeof(RectTransform));
            _container.transform.SetParent(appsParent, false);
            _container.SetActive(false);
            OnCreated();
            OnCreatedUI(_container);
            GameObject icon = new GameObject(AppName, typeof(RectTransform), typeof(Image));
            icon.transform.SetParent(homeScreen, false);
            icon.GetComponent<Image>().sprite = IconSprite;
            UI.UIFactory.Text("Label", IconLabel, icon.transform, 14, TextAnchor.UpperCenter, FontStyle.Normal);
        }

        public void OpenApp()
        {
            _container.SetActive(true);
        }
    }
}
