using Xamarin.Forms;

namespace CardManager.Models.OnBoarding
{
    /// <summary>One onboarding slide: its picture, title and text, and the view the rotator shows for it.</summary>
    public class Boarding
    {
        public string ImagePath { get; set; }
        public string Header { get; set; }
        public string Content { get; set; }
        public View RotatorItem { get; set; }
    }
}
