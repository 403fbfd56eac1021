/*
 * Bridges a Forms AutoCompleteTextBox to a native AutoCompleteTextView. The element's ItemsSource
 * fills an ArrayAdapter of strings that feeds the suggestion list, and the element's Add and Reset
 * collection notifications keep that adapter in step. Text flows both ways through one shared
 * _inTextChange flag: the native TextChanged handler writes Element.Text, which raises a property
 * change, and the property handler skips while the flag is set, so neither side echoes a change
 * back to the other.
 */
using Android.Content;
using Android.Database.Sqlite;
using Android.Widget;
using System;
using System.Collections.Generic;
using TennisUmpireXamarin.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TennisUmpireXamarin.Controls.AutoCompleteTextBox), typeof(TennisUmpireXamarin.Droid.CustomRenderers.AutoCompleteTextBoxRenderer))]

namespace TennisUmpireXamarin.Droid.CustomRenderers
{
    public class AutoCompleteTextBoxRenderer : ViewRenderer<AutoCompleteTextBox, AutoCompleteTextView>
    {
        /// <summary>
        /// Replaced on each element change; the collection handler and ResetAdapter check it for
        /// null before use.
        /// </summary>
        private ArrayAdapter<string> _adapter;
        /// <summary>
        /// True while one side is copying text to the other, so the write it causes is not copied
        /// back.
        /// </summary>
        private bool _inTextChange;
        public AutoCompleteTextBoxRenderer(Context context) : base(context)
        {

        }

        /// <summary>
        /// Swaps in a new native view and adapter. It unsubscribes from the old element first, so
        /// events never reach a detached element, and on teardown (no new element) stops there.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<AutoCompleteTextBox> e)
        {
            base.OnElementChanged(e);

            var formControl = e.NewElement;
            var previousFormControl = e.OldElement;

            // Captured before SetNativeControl replaces it, and disposed only once the new view is
            // in place.
            var oldnativeControl = Control;

            if (previousFormControl != null)
                previousFormControl.ItemSourceCollectionChanged -= Element_ItemSourceCollectionChanged;
            if (formControl == null)
                return;

            var nativeControl = new AutoCompleteTextView(Context);
            nativeControl.SetSingleLine();
            _adapter = new ArrayAdapter<string>(Context, Android.Resource.Layout.SimpleListItem1);
            if (formControl.ItemsSource != null)
            {
                var list = new List<string>();
                // The foreach casts each item to string, so ItemsSource must hold only strings;
                // any other item type throws InvalidCastException.
                foreach (string item in formControl.ItemsSource)
                    list.Add(item);
                _adapter.AddAll(list);
            }
            nativeControl.Adapter = _adapter;
            SetNativeControl(nativeControl);
            // Set before TextChanged is subscribed, so loading the initial text does not write
            // back to the element.
            nativeControl.Text = formControl.Text;
            nativeControl.TextChanged += Control_TextChanged;

            formControl.ItemSourceCollectionChanged += Element_ItemSourceCollectionChanged;

            oldnativeControl?.Dispose();

        }

        private void Element_ItemSourceCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Reset change the adapter; other actions leave it as it is.
            switch(e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    //We need to push the list of items to the array adapter
                    if(_adapter != null && e.NewItems != null)
                    {
                        foreach (var i in e.NewItems)
                            _adapter.Add(Convert.ToString(i));
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    ResetAdapter();
                    break;
            }
        }

        /// <summary>
        /// Clears the adapter and refills it from the current ItemsSource, so the suggestions match
        /// the whole collection again after a Reset.
        /// </summary>
        void ResetAdapter()
        {
            if(_adapter!= null)
            {
                _adapter.Clear();

                if (Element.ItemsSource != null)
                {
                    var list = new List<string>();
                    foreach (string item in Element.ItemsSource)
                        list.Add(item);
                    _adapter.AddAll(list);
                }
            }
        }


        private void Control_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            if(!_inTextChange)
            {
                _inTextChange = true;
                try
                {
                    Element.Text = Control.Text;
                }
                finally
                {
                    _inTextChange = false;

                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Skips the update while Control_TextChanged is writing, because that write is what
            // raised this event.
            if (e.PropertyName == nameof(AutoCompleteTextBox.Text) && !_inTextChange)
            {
                _inTextChange = true;
                try
                {
                    Control.Text = Element.Text;
                }
                finally
                {

                    _inTextChange = false;
                }
            }
        }
    }
}
