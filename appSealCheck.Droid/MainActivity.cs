using System;
using Xamarin.Forms.Headless;

namespace appSealCheck.Droid
{
    // On a phone, MainActivity starts the Forms platform and loads the app. No phone is here, so
    // the headless platform stand-in (stubs/) starts in its place and takes its input from the
    // console.
    public class MainActivity
    {
        public static void Main(string[] args)
        {
            HeadlessPlatform.Init();
            HeadlessPlatform.LoadApplication(new App());
            HeadlessPlatform.Run(Console.In);
        }
    }
}
