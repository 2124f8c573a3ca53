using CrosswalkAssistant.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CrosswalkAssistant
{
    /// <summary>
    /// A content page base class which keeps the current display rotation and announces the page's accessible name
    /// through the accessibility manager when the page appears.
    /// </summary>
    /// <example> To use this content page base class for your various pages inside of this framework, please follow this
    /// pattern for the following example:
    /// <code>public partial class MyContentPage : ContentPageBase{}</code></example>
    public class ContentPageBase : ContentPage
    {
        #region - Properties -

        public DisplayRotation CurrentRotation { get; set; }
        public IAccessibilityManager AccessibilityManager { get; private set; }

        #endregion

        #region - Constructor -

        protected ContentPageBase()
        {
            AccessibilityManager = DependencyService.Resolve<IAccessibilityManager>();
        }

        protected ContentPageBase(IAccessibilityManager accessibilityManager = null)
        {
            AccessibilityManager = accessibilityManager ?? DependencyService.Resolve<IAccessibilityManager>();
        }

        #endregion

        #region - Overrides -

        /// <summary>
        /// Announces only after the base handler runs, so every page deriving from this one speaks
        /// its name each time it becomes visible.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            AnnounceScreenForAccessibilityIfRequired();
        }

        #endregion

        #region -- Public --

        public void AnnounceScreenForAccessibilityIfRequired()
        {
            // A derived page can reach here before either constructor has resolved the manager;
            // resolve lazily so the announcement call below has a target.
            if (AccessibilityManager == null)
            {
                AccessibilityManager = DependencyService.Resolve<IAccessibilityManager>();
            }

            // Pages removed from the accessibility tree stay silent, so hidden or decorative
            // screens are not read aloud.
            if (AutomationProperties.GetIsInAccessibleTree(this) == false)
            {
                return;
            }

            // Without an accessible name there is nothing to speak; a null or empty name skips the
            // call.
            if (string.IsNullOrEmpty(AutomationProperties.GetName(this)))
            {
                return;
            }

            AccessibilityManager.AnnounceAccessibility(AutomationProperties.GetName(this));
        }

        #endregion
    }
}
