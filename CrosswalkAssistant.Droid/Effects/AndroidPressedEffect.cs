/*
 * Platform effect that turns touches on an Android view into the pressed and released commands
 * read from PressedEffect's attached properties on the element. OnAttached hooks the touch handler
 * to the native control, or to the container when the element has no control, and OnDetached
 * unhooks it from the same one. The _attached flag keeps repeated attach or detach calls from
 * adding or removing the handler twice. The assembly attributes register the effect under the
 * group name joined with the effect name, which is how shared Xamarin.Forms code resolves it.
 */
using System;

using CrosswalkAssistant.Droid.Effects;
using CrosswalkAssistant.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Android.Runtime;
using Android.Graphics.Drawables;
using System.ComponentModel;
using Android.Content.Res;
using Android.Views;
using Android.Widget;

using View = Android.Views.View;

[assembly: ResolutionGroupName("CrosswalkAssistant")]
[assembly: ExportEffect(typeof(AndroidPressedEffect), nameof(PressedEffect))]

namespace CrosswalkAssistant.Droid.Effects
{
    public class AndroidPressedEffect : PlatformEffect
    {
        /// <summary>
        /// True between a completed OnAttached and the next OnDetached; it guards against
        /// subscribing the same handler twice.
        /// </summary>
        bool _attached;


        public AndroidPressedEffect()
        {
        }

        protected override void OnAttached()
        {
            if (!_attached)
            {
                // Elements backed by a layout have no Control, so the touch handler goes on the
                // Container view instead.
                if (Control != null)
                {
                    Control.LongClickable = true;
                    Control.Touch += Control_Touch;
                }else{
                    Container.LongClickable = true;
                    Container.Touch += Control_Touch;
                }

                _attached = true;
            }
        }

        /// <summary>
        /// Touch down runs the pressed command and touch up or cancel runs the released command, both
        /// with the same parameter, so a command runs while the control is held. Move events are
        /// ignored.
        /// </summary>
        void Control_Touch(object sender, View.TouchEventArgs e)
        {
            if(e.Event.Action == Android.Views.MotionEventActions.Down)
            {
                // Command and parameter are read from the element on each event, so changes to the
                // bindable properties apply from the next touch on.
                PressedEffect.GetLongPressedCommand(Element)?.Execute(PressedEffect.GetLongParameter(Element));
            }
            else if (e.Event.Action == Android.Views.MotionEventActions.Up || e.Event.Action == Android.Views.MotionEventActions.Cancel)
            {
                PressedEffect.GetLongRelesedCommand(Element)?.Execute(PressedEffect.GetLongParameter(Element));
            }
        }

        protected override void OnDetached()
        {
            if (_attached)
            {
                // Checks Control again rather than remembering the view used in OnAttached, so
                // both methods pick the same view only while Control stays null or non-null.
                if (Control != null)
                {
                    Control.LongClickable = true;
                    Control.Touch -= Control_Touch;
                }else{
                    Container.LongClickable = true;
                    Container.Touch -= Control_Touch;
                }

                _attached = false;
            }
        }

    }
}
