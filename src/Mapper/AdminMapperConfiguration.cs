/*
 * Defines AutoMapper maps in both directions between the plugin's discount-order product and
 * category entities and their admin models. Order returns 0, which places this profile among other
 * ordered mapper profiles.
 */
using AutoMapper;
using MelveVo.Plugin.Misc.DiscountOrder.Domain;
using MelveVo.Plugin.Misc.DiscountOrder.Models;
using Nop.Core.Infrastructure.Mapper;
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.DiscountOrder.Mapper
{
    /// <summary>
    /// Represents AutoMapper configuration for admin area models
    /// </summary>
    public class AdminMapperConfiguration : Profile, IOrderedMapperProfile
    {
        /// <summary>
        /// Entity-to-model maps ignore CustomProperties and Store, so those model members keep
        /// whatever the model itself sets and must be filled by the caller.
        /// </summary>
        public AdminMapperConfiguration()
        {
            //Product models
            CreateMap<DiscountOrderProduct, DiscountOrderProductModel>()
                .ForMember(dest => dest.CustomProperties, mo => mo.Ignore())
                .ForMember(dest => dest.Store, mo => mo.Ignore());
            // Reverse maps rely on AutoMapper's default matching of member names.
            CreateMap<DiscountOrderProductModel, DiscountOrderProduct>();

            //Category models
            CreateMap<DiscountOrderCategory, DiscountOrderCategoryModel>()
                .ForMember(dest => dest.CustomProperties, mo => mo.Ignore())
                .ForMember(dest => dest.Store, mo => mo.Ignore());
            CreateMap<DiscountOrderCategoryModel, DiscountOrderCategory>();
        }

        #region Properties

        /// <summary>
        /// Order of this mapper implementation
        /// </summary>
        public int Order => 0;

        #endregion Properties
    }
}
