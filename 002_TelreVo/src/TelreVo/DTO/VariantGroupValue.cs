/*
 * Plain data holders for variant group values and the response wrappers that carry lists of them.
 * VariantGroupValueDTO links each value to its group through variantGroupId, and each of the two
 * wrapper classes extends ApiResponse with one list property. Every property only reads or writes
 * its private backing field, with no checks.
 */
using System;
using System.Collections.Generic;

namespace TelreVo.DTO
{
    /// <summary>
    /// A new instance has zero ids, a null variantValue, both flags false and null timestamps until
    /// a caller assigns them.
    /// </summary>
    public class VariantGroupValueDTO
    {
        int _variantValueID;
        int _variantGroupID;
        string _variantValue;
        bool _isActive;
        bool _isDeleted;
        DateTime? _createdAt;
        DateTime? _updatedAt;

        public VariantGroupValueDTO() { }

        public int variantValueId { get => _variantValueID; set => _variantValueID = value; }
        public int variantGroupId { get => _variantGroupID; set => _variantGroupID = value; }
        public string variantValue { get => _variantValue; set => _variantValue = value; }
        public bool isActive { get => _isActive; set => _isActive = value; }
        public bool isDeleted { get => _isDeleted; set => _isDeleted = value; }
        public DateTime? createdAt { get => _createdAt; set => _createdAt = value; }
        public DateTime? updatedAt { get => _updatedAt; set => _updatedAt = value; }
    }

    public class VariantGroupClass : ApiResponse
    {
        IList<VariantGroupDTO> _variantGroups;
        public IList<VariantGroupDTO> variant_groups { get => _variantGroups; set => _variantGroups = value; }
    }

    public class VariantGroupValuesClass : ApiResponse
    {
        /// <summary>
        /// Null until assigned; the getter returns the same list object the setter received.
        /// </summary>
        IList<VariantGroupValueDTO> _variantGroupValues;
        public IList<VariantGroupValueDTO> variant_group_values { get => _variantGroupValues; set => _variantGroupValues = value; }
    }
}
