// Stand-in for Xamarin.Forms.PinchZoomImage (not served here): a view whose content scales with
// a pinch, never below its own size.
using System;

namespace Xamarin.Forms.PinchZoomImage
{
    public class PinchZoom : ContentView
    {
        public PinchZoom()
        {
            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += (sender, e) =>
            {
                if (e.Status == GestureStatus.Running && Content != null)
                    Content.Scale = Math.Max(1, Content.Scale * e.Scale);
            };
            GestureRecognizers.Add(pinch);
        }
    }
}
