using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace Talvitec.Model
{
    /// <summary>
    /// To Get list of product from server 
    /// Hit url URLS.GETPRODUCTLIST
    /// </summary>
    public class ProductListDto : BaseOutputDto
    {
        /// <summary>
        /// Type list of ProductsDto object
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<ProductsDto> ProductsList { get; set; }

        /// <summary>
        /// ProductsList converted to json string and then stored
        /// </summary>
        public string ProductsJsonString { get; set; }

        /// <summary>
        /// Instance constructor of object of ProductListDto class
        /// Initializes ProductsList List.
        /// </summary>
        public ProductListDto()
        {
            // Start empty so callers can add or iterate without checking for null.
            ProductsList = new List<ProductsDto>();
        }
    }
}
