using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;
using Nop.Services.Orders;
using MelveVo.Plugin.Misc.DiscountOrder.Factories;
using MelveVo.Plugin.Misc.DiscountOrder.Services;

namespace MelveVo.Plugin.Misc.DiscountOrder
{
    /// <summary>
    /// Represents a plugin dependency registrar
    /// </summary>
    public class DiscountOrderDependencyRegistrar : IDependencyRegistrar
    {
        /// <summary>
        /// Register services and interfaces
        /// </summary>
        /// <param name="services">Collection of service descriptors</param>
        /// <param name="typeFinder">Type finder</param>
        /// <param name="appSettings">App settings</param>
        public virtual void Register(IServiceCollection services, ITypeFinder typeFinder, AppSettings appSettings)
        {
            //factories
            services.AddScoped<IDiscountOrderModelFactory, DiscountOrderModelFactory>();

            //services
            services.AddScoped<IDiscountOrderService, DiscountOrderService>();

            //override default OrderTotalCalculationservice
            services.AddScoped<IOrderTotalCalculationService, DiscountOrderTotalCalculationService>();
	
        }
        /// <summary>
        /// Gets order of this dependency registrar implementation
        /// </summary>
        public int Order => 100;
    }
}
