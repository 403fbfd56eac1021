// Stands in for the Xamarin.Forms Android renderers the app derives from (VisualElementRenderer,
// ViewRenderer, ButtonRenderer, the entry and switch cell renderers and their cell views), plus
// ElementChangedEventArgs, PlatformEffect, ColorExtensions.ToAndroid and ExportRendererAttribute.
// The host attaches an element with SetElement and gets a cell's view with GetCell.
using System;
using System.ComponentModel;
using Android.Content;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using AColor = Android.Graphics.Color;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public abstract class VisualElementRenderer<TElement> : AViewGroup where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        /// <summary>
        /// Attaches the element: moves the PropertyChanged subscription (which calls
        /// OnElementPropertyChanged) from the old element to the new one, then raises
        /// OnElementChanged.
        /// </summary>
        public void SetElement(TElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null)
                element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View
        where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        /// <summary>
        /// Only stores the control here; in Xamarin.Forms, SetNativeControl also adds it as a child
        /// of the renderer view.
        /// </summary>
        protected void SetNativeControl(TNativeView control) => Control = control;
    }

    /// <summary>Makes the native button when an element arrives and keeps its text in step.</summary>
    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        public ButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                if (Control == null)
                    SetNativeControl(new global::Android.Widget.Button(Context));
                Control.Text = e.NewElement.Text;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Only Text is followed here; Xamarin.Forms' ButtonRenderer also updates colours, font
            // and other properties when they change.
            if (e.PropertyName == Button.TextProperty.PropertyName)
                Control.Text = Element.Text;
        }
    }

    public abstract class CellRenderer
    {
        /// <summary>The view for a cell, reusing convertView when it fits.</summary>
        public AView GetCell(Cell item, AView convertView, AViewGroup parent, Context context) =>
            GetCellCore(item, convertView, parent, context);

        protected abstract AView GetCellCore(Cell item, AView convertView, AViewGroup parent, Context context);
    }

    public class EntryCellRenderer : CellRenderer
    {
        protected override AView GetCellCore(Cell item, AView convertView, AViewGroup parent, Context context)
        {
            var view = convertView as EntryCellView ?? new EntryCellView(context);
            // Only the entry text is copied here; Xamarin.Forms also sets the label, placeholder
            // and keyboard from the EntryCell.
            view.EditText.Text = ((EntryCell)item).Text;
            return view;
        }
    }

    public class SwitchCellRenderer : CellRenderer
    {
        /// <summary>
        /// Hands back the cell view without setting its text or switch state, unlike Xamarin.Forms,
        /// which fills both from the SwitchCell.
        /// </summary>
        protected override AView GetCellCore(Cell item, AView convertView, AViewGroup parent, Context context) =>
            convertView as SwitchCellView ?? new SwitchCellView(context);
    }

    public class EntryCellView : AViewGroup
    {
        public EntryCellView(Context context) : base(context)
        {
            EditText = new global::Android.Widget.EditText(context);
        }

        public global::Android.Widget.EditText EditText { get; }
    }

    public class SwitchCellView : AViewGroup
    {
        public SwitchCellView(Context context) : base(context)
        {
        }

        /// <summary>The colour last given to SetMainTextColor.</summary>
        public Color MainTextColor { get; private set; }

        public void SetMainTextColor(Color color) => MainTextColor = color;
    }

    public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView>
    {
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self) =>
            new AColor(((byte)(255 * self.A) << 24) | ((byte)(255 * self.R) << 16) | ((byte)(255 * self.G) << 8) | (byte)(255 * self.B));
    }
}

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}
