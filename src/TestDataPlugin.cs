using Microsoft.Extensions.Configuration;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.DiscountOrder
{
    /// <summary>
    /// Licence state of the plugin: the saved serial number is checked for the store URL with the licence server
    /// ("LicenceServer:Url" in the host's settings). Without a serial number, or without an answer, it is not registered.
    /// </summary>
    public class TestDataPlugin
    {
        private static readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(10) };
        private static readonly ConcurrentDictionary<string, LicenceAnswer> _answers = new();

        public TestDataPlugin()
        {
            StoreUrl = EngineContext.Current.Resolve<IWebHelper>().GetStoreLocation();
            SetState(CheckAsync(EngineContext.Current.Resolve<DiscountOrderSettings>().SerialNumber, false).GetAwaiter().GetResult());
        }

        public string StoreUrl { get; }

        public bool IsRegisted { get; private set; }

        public bool IsExpired { get; private set; }

        /// <summary>
        /// Checks the serial number saved now with the licence server again
        /// </summary>
        public async Task RefreshRegisterAsync()
        {
            var settings = await EngineContext.Current.Resolve<ISettingService>().LoadSettingAsync<DiscountOrderSettings>();
            SetState(await CheckAsync(settings.SerialNumber, true));
        }

        private void SetState(LicenceAnswer answer)
        {
            IsRegisted = answer.Registered;
            IsExpired = answer.Expired;
        }

        private async Task<LicenceAnswer> CheckAsync(string serialNumber, bool refresh)
        {
            if (string.IsNullOrWhiteSpace(serialNumber))
                return new LicenceAnswer();

            var key = serialNumber.Trim() + "|" + StoreUrl;
            if (!refresh && _answers.TryGetValue(key, out var known))
                return known;

            var answer = new LicenceAnswer();
            try
            {
                var url = EngineContext.Current.Resolve<IConfiguration>()["LicenceServer:Url"];
                var response = await _httpClient.PostAsJsonAsync(url, new { SerialNumber = serialNumber.Trim(), StoreUrl });
                if (response.IsSuccessStatusCode)
                    answer = await response.Content.ReadFromJsonAsync<LicenceAnswer>() ?? answer;
            }
            catch (Exception)
            {
                //no answer from the licence server: not registered
            }

            return _answers[key] = answer;
        }

        private class LicenceAnswer
        {
            public bool Registered { get; set; }
            public bool Expired { get; set; }
        }
    }
}
