// Stand-in for the Xamarin.Essentials package: speech and the share sheet, printed to the console.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Speaks by printing <c>speak: text</c>.
    /// </summary>
    public static class TextToSpeech
    {
        public static Task SpeakAsync(string text)
        {
            Console.WriteLine($"speak: {text}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Shares by printing <c>share: title: text</c>.
    /// </summary>
    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Console.WriteLine($"share: {request.Title}: {request.Text}");
            return Task.CompletedTask;
        }
    }

    public class ShareTextRequest
    {
        public string Text { get; set; }

        public string Title { get; set; }
    }
}
