/*
 * Copies a changed coupon code from the plugin's own discount into its settings whenever a
 * discount is updated. Updates to other discounts, or with a blank coupon code, are ignored, and a
 * code equal to the stored one (ignoring case) is not saved again.
 */
using Nop.Core.Domain.Discounts;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Events;
using System;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.DiscountOrder
{
    /// <summary>
    /// Represents a discount update event consumer
    /// </summary>
    public class UpdateDiscountEventConsumer : IConsumer<EntityUpdatedEvent<Discount>>
    {
        #region Methods

        /// <summary>
        /// Handle entity updated event
        /// </summary>
        /// <param name="eventMessage">Event message</param>
        public async Task HandleEventAsync(EntityUpdatedEvent<Discount> eventMessage)
        {
            var entity = eventMessage.Entity;
            if (entity == null)
                return;

            if (string.IsNullOrWhiteSpace(entity.Name) || !entity.Name.Equals(DiscountOrderDefaults.DiscountName, StringComparison.InvariantCultureIgnoreCase))
                return;

            if (string.IsNullOrWhiteSpace(entity.CouponCode))
                return;

            //get settings
            var settings = EngineContext.Current.Resolve<DiscountOrderSettings>();
            // A change only in letter case counts as equal here, so it is never written to
            // settings.
            if (entity.CouponCode.Equals(settings.CouponCode, StringComparison.InvariantCultureIgnoreCase))
                return;

            settings.CouponCode = entity.CouponCode;

            //save settings
            var settingService = EngineContext.Current.Resolve<ISettingService>();
            // Saves for store id 0 and skips clearing the cache, which is done once on the next
            // line instead.
            await settingService.SaveSettingAsync(settings, setting => setting.CouponCode, 0, false);
            await settingService.ClearCacheAsync();
        }

        #endregion
    }
}
