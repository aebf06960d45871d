/*
 * Maps the DiscountOrderCategory entity to its own table, keyed on Id, with CategoryId as a
 * column.
 */
using MelveVo.Plugin.Misc.DiscountOrder.Domain;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.DiscountOrder.Data
{
    public class DiscountOrderCategoryMap : NopEntityTypeConfiguration<DiscountOrderCategory>
    {
        public override void Configure(EntityTypeBuilder<DiscountOrderCategory> builder)
        {
            // nameof ties the table name to the class name, so renaming the class renames the
            // table.
            builder.ToTable(nameof(DiscountOrderCategory));
            builder.HasKey(m => m.Id);

            builder.Property(m => m.CategoryId);

            base.Configure(builder);
        }
    }
}
