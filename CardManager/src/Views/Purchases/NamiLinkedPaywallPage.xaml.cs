/*
 * A paywall page that, when shown, tints the status bar dark under the light app theme, notifies
 * its view model, and after five seconds wiggles the continue button three times. The three
 * rotation animations are built on first use and reused. When the page hides, the status bar tint
 * goes back to light.
 */
using System;
using System.Threading.Tasks;
using CardManager.Dependencies;
using CardManager.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;
using Xamarin.Forms.CommonCore.Pages;
using Xamarin.Forms.CommonCore.Styles;
using Xamarin.Forms.Xaml;

namespace CardManager.Views.Purchases
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NamiLinkedPaywallPage : CorePageNoSafeArea<NamiLinkedPaywallViewModel>
    {
        private AnimationBase _rotateUp;
        /// <summary>
        /// Built on first access and then reused, so later changes to the duration or rotation
        /// fields don't reach an animation that already exists.
        /// </summary>
        public AnimationBase RotateUp =>_rotateUp ??= new CoreRotateToAnimation()
        {
            Duration = animationDuration,
            Rotation = animationRotation
        };


        private AnimationBase _rotateDown;
        public AnimationBase RotateDown =>_rotateDown ??= new CoreRotateToAnimation()
        {
            Duration = animationDuration,
            Rotation = -animationRotation
        };


        private AnimationBase _rotateBack;
        public AnimationBase RotateBack =>_rotateBack ??= new CoreRotateToAnimation()
        {
            Duration = animationDuration,
            Rotation = 0
        };


        /// <summary>
        /// With these values, one cycle tilts the button to 1, then to -1, then back to 0.
        /// </summary>
        private string animationDuration = "80";
        private double animationRotation = 1;
        public NamiLinkedPaywallPage()
        {
            InitializeComponent();
        }

        private async Task StartButtonAnimation()
        {
            // Targets are assigned only after the delay, so nothing moves during the first five
            // seconds.
            await Task.Delay(5000);
            RotateUp.Target = continueButton;
            RotateDown.Target = continueButton;
            RotateBack.Target = continueButton;

            // Runs nine awaited animations one after another in three up, down, back cycles.
            for (int i = 0; i < 3; i++)
            {
                await RotateUp.Begin();
                await RotateDown.Begin();
                await RotateBack.Begin();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Application.Current.UserAppTheme == OSAppTheme.Light)
            {
                DependencyService.Get<IStatusBarColor>(DependencyFetchTarget.GlobalInstance).SetDarkStatusBarTint();
            }
            VM.OnAppearing();
            // Not awaited, so OnAppearing returns at once, and each appearance starts its own
            // delayed run.
            StartButtonAnimation();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (Application.Current.UserAppTheme == OSAppTheme.Light)
            {
                DependencyService.Get<IStatusBarColor>(DependencyFetchTarget.GlobalInstance).SetLightStatusBarTint();
            }
        }
    }
}
