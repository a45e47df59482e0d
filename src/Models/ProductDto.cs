using System;

namespace Clients.Ixtano.Models
{
    /// <summary>
    /// Товар/позиция меню; товары с одним ID равны
    /// </summary>
    public class ProductDto
    {
        public ProductDto(ProductItem item)
        {
            Id = item.Id;
            Name = item.Name;
        }

        /// <summary>
        /// ID товара
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Название товара
        /// </summary>
        public string Name { get; }

        public override bool Equals(object? obj)
        {
            return obj is ProductDto other && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
