/*
 * Maps the DiscountOrderProduct entity to its own table, keyed on Id, with ProductId as a column.
 */
using MelveVo.Plugin.Misc.DiscountOrder.Domain;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Nop.Data.Mapping;

namespace MelveVo.Plugin.Misc.DiscountOrder.Data
{
    public class DiscountOrderProductMap : NopEntityTypeConfiguration<DiscountOrderProduct>
    {
        public override void Configure(EntityTypeBuilder<DiscountOrderProduct> builder)
        {
            // nameof ties the table name to the class name, so renaming the class renames the
            // table.
            builder.ToTable(nameof(DiscountOrderProduct));
            builder.HasKey(m => m.Id);

            builder.Property(m => m.ProductId);

            base.Configure(builder);
        }
    }
}
