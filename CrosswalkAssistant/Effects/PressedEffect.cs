/*
 * Declares a routing effect and three attached bindable properties, each defaulting to null, that
 * carry two commands and their shared parameter. Setting the properties on a view only stores
 * values; a platform effect resolved under the effect's name must read them for anything to
 * happen. The static Get and Set pairs let XAML set the properties by name.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace CrosswalkAssistant.Effects
{
    /// <summary>
    /// Routes to the platform's CrosswalkAssistant.PressedEffect, which runs LongPressedCommand on touch down and
    /// LongRelesedCommand on touch up, both with LongParameter.
    /// </summary>
    public class PressedEffect : RoutingEffect
    {
        /// <summary>
        /// XAML finds an attached property through the Property field and the Get and Set methods
        /// sharing its name, so the string, field and accessors must change together.
        /// </summary>
        public static readonly BindableProperty LongPressedCommandProperty =
            BindableProperty.CreateAttached("LongPressedCommand", typeof(ICommand), typeof(PressedEffect), null);

        /// <summary>
        /// The XAML name is LongRelesedCommand, spelled as here and in the accessors.
        /// </summary>
        public static readonly BindableProperty LongRelesedCommandProperty =
            BindableProperty.CreateAttached("LongRelesedCommand", typeof(ICommand), typeof(PressedEffect), null);

        public static readonly BindableProperty LongParameterProperty =
            BindableProperty.CreateAttached("LongParameter", typeof(object), typeof(PressedEffect), null);

        /// <summary>
        /// The effect id is "CrosswalkAssistant.PressedEffect"; if no platform effect is exported
        /// under that id, adding this effect to a view does nothing.
        /// </summary>
        public PressedEffect() : base("CrosswalkAssistant." + nameof(PressedEffect))
        {
        }

        public static ICommand GetLongPressedCommand(BindableObject view) => (ICommand)view.GetValue(LongPressedCommandProperty);

        public static void SetLongPressedCommand(BindableObject view, ICommand value) => view.SetValue(LongPressedCommandProperty, value);

        public static ICommand GetLongRelesedCommand(BindableObject view) => (ICommand)view.GetValue(LongRelesedCommandProperty);

        public static void SetLongRelesedCommand(BindableObject view, ICommand value) => view.SetValue(LongRelesedCommandProperty, value);

        public static object GetLongParameter(BindableObject view) => view.GetValue(LongParameterProperty);

        public static void SetLongParameter(BindableObject view, object value) => view.SetValue(LongParameterProperty, value);
    }
}
