// Stands in for the Android UI toolkit pieces the renderers use: Android.Views (View, ViewGroup),
// Android.Widget (TextView, EditText, AutoCompleteTextView, Button, ArrayAdapter), Android.Graphics
// (Color) and Android.Text (TextChangedEventArgs). Widgets keep their state; nothing is drawn.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
    }

    public abstract class ViewGroup : View
    {
        protected ViewGroup(Context context) : base(context)
        {
        }
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        private string _text = string.Empty;

        public TextView(Context context) : base(context)
        {
        }

        /// <summary>Every set raises TextChanged, as on a device.</summary>
        public string Text
        {
            get => _text;
            set
            {
                _text = value ?? string.Empty;
                TextChanged?.Invoke(this, new TextChangedEventArgs());
            }
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public int CurrentTextColor { get; private set; }

        public bool IsAllCaps { get; private set; }

        public void SetSingleLine()
        {
        }

        public void SetAllCaps(bool allCaps) => IsAllCaps = allCaps;

        public void SetTextColor(Color color) => CurrentTextColor = color.ToArgb();
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context) : base(context)
        {
        }

        /// <summary>Where the suggestions come from.</summary>
        public IListAdapter Adapter { get; set; }
    }

    public class Button : TextView
    {
        /// <summary>Button text is all caps by default, as in the app's theme.</summary>
        public Button(Context context) : base(context)
        {
            SetAllCaps(true);
        }
    }

    public interface IListAdapter
    {
        int Count { get; }
    }

    /// <summary>Keeps its items in a list.</summary>
    public class ArrayAdapter<T> : Java.Lang.Object, IListAdapter
    {
        private readonly List<T> _items = new List<T>();

        public ArrayAdapter(Context context, int textViewResourceId)
        {
        }

        public int Count => _items.Count;

        public T GetItem(int position) => _items[position];

        public void Add(T @object) => _items.Add(@object);

        public void AddAll(ICollection<T> collection) => _items.AddRange(collection);

        public void Clear() => _items.Clear();
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public int ToArgb() => _argb;
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
    }
}
