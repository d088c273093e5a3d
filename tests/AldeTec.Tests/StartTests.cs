using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AldeTec.Tests
{
    public class StartTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly HttpClient client;

        public StartTests(WebApplicationFactory<Program> factory) => client = factory.CreateClient();

        private Task<HttpResponseMessage> Post(string url, string json) =>
            client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"));

        [Fact]
        public async Task LoginAnswersOkTest()
        {
            var response = await Post("api/login", "{\"user\":\"a\",\"pass\":\"b\"}");
            Assert.Equal("OK TEST", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task WeatherForecastAnswersFive()
        {
            var body = JArray.Parse(await client.GetStringAsync("/WeatherForecast"));
            Assert.Equal(5, body.Count);
        }

        [Fact]
        public async Task DetectImgJudgesTheImage()
        {
            var ok = await Post("api/detectimg", "{\"img\":\"AAEC\"}");
            Assert.Equal("TRUE", await ok.Content.ReadAsStringAsync());

            var none = await Post("api/detectimg", "{}");
            Assert.Equal(HttpStatusCode.BadRequest, none.StatusCode);

            Environment.SetEnvironmentVariable("VISION_SAFESEARCH", "Adult=Possible");
            try
            {
                var adult = await Post("api/detectimg", "{\"img\":\"AAEC\"}");
                Assert.Equal(HttpStatusCode.BadRequest, adult.StatusCode);
                Assert.Contains("contenido Adulto", await adult.Content.ReadAsStringAsync());
            }
            finally
            {
                Environment.SetEnvironmentVariable("VISION_SAFESEARCH", null);
            }
        }
    }
}
