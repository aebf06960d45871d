/*
 * Registers DiscountOrderObjectContext with the service container at startup so that later code,
 * such as UpdateStartUpTask, can resolve it; no request pipeline setup is done.
 */
using MelveVo.Plugin.Misc.DiscountOrder.Data;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Web.Framework.Infrastructure.Extensions;

namespace MelveVo.Plugin.Misc.DiscountOrder.Infrastructure
{
    public class PluginDbStartup : INopStartup
    {
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            //data context
            services.AddDbContext<DiscountOrderObjectContext>(optionsBuilder =>
            {
                optionsBuilder.UseSqlServerWithLazyLoading(services);
            });
        }

        public void Configure(IApplicationBuilder application)
        {
        }

        public int Order
        {
            // nopCommerce runs INopStartup implementations in ascending Order, so 11 fixes when
            // this registration runs relative to the others.
            get { return 11; }
        }
    }
}
