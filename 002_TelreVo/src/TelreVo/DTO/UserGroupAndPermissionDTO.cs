/*
 * Holds data for POS user groups and their permissions: each DTO describes one row, and its
 * matching class carries a list of them in pos_user_groups or pos_user_group_permission on an
 * ApiResponse.
 */
using System.Collections.Generic;

namespace TelreVo.DTO
{
    #region User Group

    public class UserGroupDTO
    {
        public int posUgId { get; set; }
        public string posUgName { get; set; }
        public bool isActive { get; set; }
        public bool isDeleted { get; set; }
    }

    public class UserGroupClass : ApiResponse
    {
        public IList<UserGroupDTO> pos_user_groups { get; set; }
    }

    #endregion

    #region User Group Permission

    public class UserGroupPermissionDTO
    {
        /// <summary>
        /// These property names are snake_case, unlike the camelCase names used by the other DTOs
        /// here.
        /// </summary>
        public int posug_id { get; set; }
        public int permission_id { get; set; }
    }
    
    public class UserGroupPermissionClass : ApiResponse
    {
        public IList<UserGroupPermissionDTO> pos_user_group_permission { get; set; }
    }

    #endregion
}
