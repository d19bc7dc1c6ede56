using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Web.Http;

namespace HandymanAPI.Areas.HelpPage
{
    public static class HelpPageConfigurationExtensions
    {
        /// <summary>
        /// Sets the sample shown on the help page for every body of the given media type.
        /// </summary>
        public static void SetSampleForMediaType(this HttpConfiguration config, object sample, MediaTypeHeaderValue mediaType)
        {
            config.GetSamplesForMediaTypes()[mediaType] = sample;
        }

        public static IDictionary<MediaTypeHeaderValue, object> GetSamplesForMediaTypes(this HttpConfiguration config)
        {
            return (IDictionary<MediaTypeHeaderValue, object>)config.Properties.GetOrAdd(
                typeof(HelpPageConfigurationExtensions), k => new Dictionary<MediaTypeHeaderValue, object>());
        }
    }

    /// <summary>
    /// A sample that the help page shows as plain text.
    /// </summary>
    public class TextSample
    {
        public TextSample(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
