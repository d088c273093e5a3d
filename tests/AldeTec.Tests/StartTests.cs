/*
 * Checks the routes that need no data: api/login answers OK TEST, /WeatherForecast answers five
 * items, and api/detectimg judges an image by its SafeSearch likelihoods.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AldeTec.Tests
{
    [Collection("app")]
    public class StartTests
    {
        private readonly AppFixture app;

        public StartTests(AppFixture app) => this.app = app;

        [Fact]
        public async Task LoginAnswersOkTest()
        {
            Assert.Equal("OK TEST", (await app.Post("api/login", new { user = "a", pass = "b" })).Body);
        }

        [Fact]
        public async Task WeatherForecastAnswersFive()
        {
            Assert.Equal(5, JArray.Parse(await app.Client.GetStringAsync("/WeatherForecast")).Count);
        }

        [Fact]
        public async Task DetectImgJudgesTheImage()
        {
            var image = new { img = new byte[] { 1, 2, 3 } };
            Assert.Equal((HttpStatusCode.OK, "TRUE"), await app.Post("api/detectimg", image));
            // With an empty object body, and so no img, detectimg answers 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await app.Post("api/detectimg")).Status);

            // ImageAnnotatorClient reads VISION_SAFESEARCH on each call, so Adult comes back
            // Possible and the image is refused with contenido Adulto. The variable is cleared in
            // finally so that later tests see the default.
            Environment.SetEnvironmentVariable("VISION_SAFESEARCH", "Adult=Possible");
            try
            {
                var adult = await app.Post("api/detectimg", image);
                Assert.Equal(HttpStatusCode.BadRequest, adult.Status);
                Assert.Contains("contenido Adulto", adult.Body);
            }
            finally
            {
                Environment.SetEnvironmentVariable("VISION_SAFESEARCH", null);
            }
        }
    }
}
