/*
 * Returns the single order-subtotal discount found by the constant name, creating it if absent. It
 * forces that discount to require a coupon, have a zero amount and use the configured coupon code,
 * or the default constant when the setting is blank.
 */
using Nop.Core.Domain.Discounts;
using Nop.Core.Infrastructure;
using Nop.Services.Discounts;

using System;
using System.Linq;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.DiscountOrder.Extentions
{
    public static class DiscountServiceExtention
    {
        public static async Task<Discount> GetDiscountOrderAsync(this IDiscountService discountService)
        {
            // Settings come from the engine container on each call because a static extension
            // method has no injected services.
            var discountOrderSettings = EngineContext.Current.Resolve<DiscountOrderSettings>();
            var couponCode = Constants.DiscountCouponCode;

            // A blank setting such as "  " leaves the default Constants.DiscountCouponCode in
            // place.
            if (!string.IsNullOrWhiteSpace(discountOrderSettings.CouponCode))
                couponCode = discountOrderSettings.CouponCode;

            var discounts = await discountService.GetAllDiscountsAsync(DiscountType.AssignedToOrderSubTotal, null, Constants.DiscountName);

            // When several discounts match, only the first one is returned and kept in shape.
            var discount = discounts.FirstOrDefault();

            if (discount == null)
            {
                discount = new Discount
                {
                    DiscountType = DiscountType.AssignedToOrderSubTotal,
                    Name = Constants.DiscountName,
                    RequiresCouponCode = true,
                    CouponCode = couponCode,
                    DiscountAmount = 0
                };

                await discountService.InsertDiscountAsync(discount);
            }
            else
            {
                // Each mismatch sets this flag, so at most one update is written, and only when a
                // field differed.
                var discountChanged = false;

                if (string.IsNullOrWhiteSpace(discount.CouponCode) || discount.CouponCode != couponCode)
                {
                    discount.CouponCode = couponCode;
                    discountChanged = true;
                }

                if (discount.DiscountAmount != 0)
                {
                    discount.DiscountAmount = 0;
                    discountChanged = true;
                }

                if (!discount.RequiresCouponCode)
                {
                    discount.RequiresCouponCode = true;
                    discountChanged = true;
                }

                if (discountChanged)
                    await discountService.UpdateDiscountAsync(discount);
            }

            return discount;
        }
    }
}
