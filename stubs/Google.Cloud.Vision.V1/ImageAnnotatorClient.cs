// STAND-IN for the Google Cloud Vision client (a cloud image classifier that can't be had here).
// It keeps only what AldeTec calls. SafeSearch answers VeryUnlikely for Adult, Violence and Medical,
// unless the environment variable VISION_SAFESEARCH names others, e.g. "Adult=Possible,Medical=Likely".
using System;

namespace Google.Cloud.Vision.V1
{
    public enum Likelihood { Unknown, VeryUnlikely, Unlikely, Possible, Likely, VeryLikely }

    public sealed class Image
    {
        private readonly byte[] content;

        private Image(byte[] content) => this.content = content;

        public static Image FromBytes(byte[] bytes) => new Image(bytes ?? throw new ArgumentNullException(nameof(bytes)));
    }

    public sealed class SafeSearchAnnotation
    {
        public Likelihood Adult { get; set; } = Likelihood.VeryUnlikely;
        public Likelihood Violence { get; set; } = Likelihood.VeryUnlikely;
        public Likelihood Medical { get; set; } = Likelihood.VeryUnlikely;
    }

    public sealed class ImageAnnotatorClient
    {
        public static ImageAnnotatorClient Create() => new ImageAnnotatorClient();

        public SafeSearchAnnotation DetectSafeSearch(Image image)
        {
            var answer = new SafeSearchAnnotation();
            foreach (var pair in (Environment.GetEnvironmentVariable("VISION_SAFESEARCH") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split('=', 2);
                var value = Enum.Parse<Likelihood>(parts[1].Trim(), true);
                switch (parts[0].Trim())
                {
                    case "Adult": answer.Adult = value; break;
                    case "Violence": answer.Violence = value; break;
                    case "Medical": answer.Medical = value; break;
                }
            }
            return answer;
        }
    }
}
