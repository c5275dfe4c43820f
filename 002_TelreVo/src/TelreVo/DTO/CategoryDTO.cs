/*
 * Carries one category per CategoryDTO, with parentCategoryId as a plain int, sortOrder held as a
 * short, an image name and URL, and nullable timestamps; CategoryClass adds the category list to
 * the ApiResponse fields.
 */
using System;
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class CategoryDTO
    {
        public int categoryId { get; set; }
        public string categoryName { get; set; }
        public int parentCategoryId { get; set; }
        public short sortOrder { get; set; }
        public string categoryImage { get; set; }
        public string categoryImageUrl { get; set; }
        public bool isActive { get; set; }
        public bool isDeleted { get; set; }
        public DateTime? createdAt { get; set; }
        public DateTime? updatedAt { get; set; }
    }

    public class CategoryClass : ApiResponse
    {
        public IList<CategoryDTO> categories { get; set; }
    }
}
