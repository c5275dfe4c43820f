/*
 * Wraps a list of PermissionsDTO as pos_permissions on an ApiResponse-derived type; the list is
 * null until a caller assigns one.
 */
using System.Collections.Generic;

namespace TelreVo.DTO
{
    public class PermissionClass : ApiResponse
    {
        private IList<PermissionsDTO> posPermissions;

        public IList<PermissionsDTO> pos_permissions
        {
            get
            {
                return posPermissions; 
            }

            set
            {
                posPermissions = value;
            }
        }

        public PermissionClass()
        {

        }
    }
}
